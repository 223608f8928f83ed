// Stand-in for the Unity engine (UnityEngine): rendering, audio, input, screen, camera, colliders, web,
// Android bridge, attributes and enums. Plain holders: they keep what is set, nothing is pressed, drawn,
// played or downloaded, and there is no device and no connection (web requests for the game's own
// services and calls on its push plugin go to their in-process stand-ins).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object
    {
        public Bounds bounds { get; set; }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { }

        public void ReadPixels(Rect source, int destX, int destY) { }

        public byte[] EncodeToPNG() { return new byte[0]; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) { }
    }

    public enum TextureFormat { RGB24 = 3 }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public int sortingOrder { get; set; }
        public Color color { get; set; } = Color.white;

        public Bounds bounds
        {
            get
            {
                Bounds b = ReferenceEquals(sprite, null) ? new Bounds() : sprite.bounds;
                return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, transform.lossyScale));
            }
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; }
        public RenderTexture targetTexture { get; set; }

        public static Camera main
        {
            get
            {
                foreach (GameObject g in EngineLoop.objects)
                {
                    if (g.tag != "MainCamera" || !g.activeInHierarchy) continue;
                    Camera c = g.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        public void Render() { }

        // Orthographic view: the viewport (0..1) spans 2*orthographicSize in height around the camera.
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = orthographicSize * 2f, w = h * pixelWidth / pixelHeight;
            Vector3 p = transform.position;
            return new Vector3(p.x + (v.x - 0.5f) * w, p.y + (v.y - 0.5f) * h, p.z + v.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            float h = orthographicSize * 2f, w = h * pixelWidth / pixelHeight;
            Vector3 p = transform.position;
            return new Vector3(((world.x - p.x) / w + 0.5f) * pixelWidth, ((world.y - p.y) / h + 0.5f) * pixelHeight, world.z - p.z);
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public Bounds bounds { get; set; }
    }

    public class BoxCollider : Collider
    {
    }

    public class Collider2D : Behaviour
    {
        public Bounds bounds { get; set; }
    }

    public class BoxCollider2D : Collider2D
    {
    }

    public static class Input
    {
        public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Unknown; } }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
        public static bool GetKeyDown(KeyCode key) { return false; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static float dpi { get; set; }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class TouchScreenKeyboard
    {
        public static bool visible { get { return false; } }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawIcon(Vector3 center, string name, bool allowScaling) { }
    }

    public static class GUI
    {
        public static void Label(Rect position, string text) { }
    }

    // Layer names: Unity's built-in ones, others numbered from 8 in the order first asked.
    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

        public int value;

        public static implicit operator int(LayerMask m) { return m.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }

        public static int NameToLayer(string name)
        {
            int i = names.IndexOf(name);
            if (i >= 0 || string.IsNullOrEmpty(name) || names.Count >= 32) return i;
            names.Add(name);
            return names.Count - 1;
        }

        public static string LayerToName(int layer) { return layer >= 0 && layer < names.Count ? names[layer] : ""; }
    }

    // No download ever happens: every request is done at once. The game's time service and deck store
    // answer in-process (stubs/WebServices); every other address reports an error.
    public class WWW
    {
        readonly string mError, mText;
        readonly AssetBundle mBundle;

        public WWW(string url) { mError = WebServices.Request(url, out mText, out mBundle); }

        public bool isDone { get { return true; } }
        public string error { get { return mError; } }
        public string text { get { return mText; } }
        public Texture2D texture { get { return null; } }
        public AssetBundle assetBundle { get { return mBundle; } }

        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
    }

    public class AssetBundle : Object
    {
        // What the bundle holds, by name (the deck store's placeholders hold nothing).
        public readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public Object Load(string name) { Object asset; assets.TryGetValue(name, out asset); return asset; }
    }

    // Inert Java bridge: calls do nothing; a call answering an object answers an inert object of the same
    // class, a string "". Calls on the App42 push plugin's objects go to its stand-in (stubs/App42).
    public class AndroidJavaObject : IDisposable
    {
        readonly string className;

        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        T Inert<T>()
        {
            if (typeof(T) == typeof(string)) return (T)(object)"";
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(className);
            return default(T);
        }

        public T GetStatic<T>(string fieldName) { return Inert<T>(); }
        public T CallStatic<T>(string methodName, params object[] args) { return Inert<T>(); }

        public void Call(string methodName, params object[] args)
        {
            if (className == App42PushPlugin.ClassName) App42PushPlugin.Call(methodName, args);
        }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName) { }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public enum SystemLanguage { English = 10, Italian = 21, Portuguese = 28 }

    public enum KeyCode { R = 114, Escape = 27 }
}

namespace UnityEngine.UI
{
    // The game names this namespace in a using directive; it uses none of its types.
    internal static class UINamespace { }
}

namespace UnityEngine.SocialPlatforms
{
    // The game names this namespace in a using directive; it uses none of its types.
    internal static class SocialNamespace { }
}
