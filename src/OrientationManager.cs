/*
 * Keeps the NGUI layout in step with the device's orientation by switching between a portrait set
 * and a landscape set of panels. Awake keeps only the landscape panels that fit the screen's
 * aspect ratio, sizes both containers around the banner, and schedules a first switch to portrait.
 * After EnableRotation sets canChange, CheckOrientationChange, given to the base class as its
 * update method, applies the saved preference and starts OrientationChanged when the orientation
 * differs. That coroutine swaps camera culling and rotation, resizes the active container,
 * re-anchors panels over several frames and raises OnOrientationChange. ChangingOrientation and
 * coroutineRunning stop a second switch from starting while one is under way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Daltebex;
using UnityEngine;

/// <summary>
/// Handles all orientation switch related logic
/// </summary>
public class OrientationManager : BetterMonoBehaviour<OrientationManager>
{
    /// <summary>
    /// Signature for OnOrientationChange listeners; they receive the orientation just applied,
    /// after the banner has been shown again.
    /// </summary>
    public delegate void OrientationChangedEvent(ScreenHelper.ScreenOrientation Orientation);

    /// <summary>
    /// Raised once at the end of each completed switch, with CurrentOrientation as the argument; it
    /// is not raised when OrientationChanged finds the orientation unchanged.
    /// </summary>
    public static event OrientationChangedEvent OnOrientationChange;

    /// <summary>
    /// The orientation the UI is laid out for. Awake sets it to Unsupported, so the first call to
    /// OrientationChanged with Portrait counts as a change.
    /// </summary>
    public static ScreenHelper.ScreenOrientation CurrentOrientation;

    public static bool GoToLandscapeOnStart = false;
    /// <summary>
    /// True while OrientationChanged rebuilds the layout; CheckOrientationChange does nothing while
    /// it is set, so the autorotation flags cleared at the start of a switch stay cleared until it
    /// ends.
    /// </summary>
    public static bool ChangingOrientation = false;

    /// <summary>
    /// Update re-anchors every landscape panel on each frame while this is above zero and
    /// decrements it each time; starting from 3, that covers three frames.
    /// </summary>
    public static int refreshLandscapeContainersCounter = 3;

    public UIWidget PortraitContainer;
    public UIWidget LandscapeContainer;

    /// <summary>
    /// Screen category returned by the Android plugin in Awake; GetBannerHeight compares it with
    /// "xlarge".
    /// </summary>
    public static string DeviceSize = string.Empty;

    /// <summary>
    /// Last device reading that triggered a switch. ChangedOrientation compares
    /// Input.deviceOrientation against it, and the landscape branch takes the rotation sign from
    /// it.
    /// </summary>
    public static DeviceOrientation InternalOrientation = DeviceOrientation.Portrait;
    /// <summary>
    /// Z rotation in degrees for landscape panels and the camera: 90 for LandscapeLeft, -90 for any
    /// other reading once a landscape switch runs.
    /// </summary>
    public static float LandscapeRotation = 90;

    /// <summary>
    /// Stays false until EnableRotation runs, and CheckOrientationChange does nothing until then.
    /// </summary>
    private bool canChange = false;

    private Camera MainCamera;

    /// <summary>
    /// Layer indices resolved by name in Awake; the camera's culling mask combines Common with
    /// either the portrait or the landscape layer.
    /// </summary>
    public static int CommonLayer, PortraitLayer, LandscapeLayer;

    public UIPanel[] Portraits;
    /// <summary>
    /// A List because Awake removes and destroys the panels that do not match the screen's aspect
    /// ratio.
    /// </summary>
    public List<UIPanel> Landscapes;

    private UISprite LandscapeHeader;

    private bool checkedLandscape;
    private bool checkedPortrait;

    /// <summary>
    /// Pixel sizes measured during the last portrait and landscape switches, (-1, -1) until
    /// measured. While both are unmeasured they compare as swapped, which selects the first sizing
    /// branch. As statics they keep their values across scene loads.
    /// </summary>
    private static Vector2 PortraitSize = new Vector2(-1, -1);
    private static Vector2 LandscapeSize = new Vector2(-1, -1);
    void Awake()
    {
        // Asks the Android plugin for the screen category of the current activity; GetBannerHeight
        // uses it to choose the banner height.
        AndroidJavaClass _pluginClass = new AndroidJavaClass("com.VelteVio.Screen.ScreenSize");
        AndroidJavaClass _plugin = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject _activity = _plugin.GetStatic<AndroidJavaObject>("currentActivity");
        OrientationManager.DeviceSize = _pluginClass.CallStatic<string>("GetScreenCategory", _activity);

        CurrentOrientation = ScreenHelper.ScreenOrientation.Unsupported;
        LandscapeRotation = 90f;

        // Stored in ScreenHelper, where it stays until it is reassigned or ScreenHelper.Reset
        // clears it.
        ScreenHelper.AspectRatio = (float)Screen.width / Screen.height;
        // Rounding to two decimals lets a 1024x768 or 768x1024 screen match 4:3, because 1.3333
        // rounds to 1.33 and 0.75 stays 0.75.
        float aspectRatio = (float)Math.Round(ScreenHelper.AspectRatio, 2);

        // Walks the list backwards so RemoveAt does not shift indices still to be visited. On a
        // 4:3 screen the panels tagged 4_3 are kept and rotated; on any other screen the panels
        // tagged 16_9 are. Common panels are kept on both without rotation, and every other panel
        // is removed and destroyed.
        for (int i = Landscapes.Count - 1; i >= 0; i--)
        {
            UIPanel landscape = Landscapes[i];

            if (Mathf.Approximately(aspectRatio, (float)Math.Round(4f / 3f, 2)) || Mathf.Approximately(aspectRatio, (float)Math.Round(3f / 4f, 2)))
            {
                if (landscape.tag.Equals("4_3"))
                {
                    landscape.transform.SetRotationZ(OrientationManager.LandscapeRotation);
                }
                else if (!landscape.tag.Equals("Common"))
                {
                    Landscapes.RemoveAt(i);
                    Destroy(landscape.gameObject);
                }
            }
            else
            {
                if (landscape.tag.Equals("16_9"))
                {
                    landscape.transform.SetRotationZ(OrientationManager.LandscapeRotation);
                }
                else if (!landscape.tag.Equals("Common"))
                {
                    Landscapes.RemoveAt(i);
                    Destroy(landscape.gameObject);
                }
            }
        }
        // Calls UIElements.Reset only after four end-of-frame waits.
        StartCoroutine(Reset());
        // Header sprite under the landscape Main Menu; the landscape branch of OrientationChanged
        // sets its width from the landscape container's width.
        LandscapeHeader = UIElements.UIRoot.Find("UI").Find(UIElements.Landscape).Find("Main Menu").Find("Header").GetComponent<UISprite>();

        // Banner pixels over Screen.height give the share of the screen the banner covers, scaled
        // to the virtual height. A 104 px banner on a 1920 px screen takes about 69 of 1280,
        // leaving 1210.
        PortraitContainer.SetDimensions((int)ScreenHelper.ScreenWidth, (int)(ScreenHelper.ScreenHeight - ((ScreenHelper.GetBannerHeight(ScreenHelper.ScreenOrientation.Portrait) / Screen.height) * ScreenHelper.ScreenHeight)));
        // Each branch sets height to the landscape banner's share of the virtual height. The
        // branches choose the width from the sizes recorded by earlier switches, in the same way
        // as OrientationChanged does.
        float height;

        if (PortraitSize.x == LandscapeSize.y && PortraitSize.y == LandscapeSize.x)
        {
            height = (ScreenHelper.GetBannerHeight(ScreenHelper.ScreenOrientation.Landscape) / Screen.height) * ScreenHelper.ScreenHeight;
            LandscapeContainer.SetDimensions(Mathf.RoundToInt(ScreenHelper.ScreenHeight / ScreenHelper.AspectRatio), (int)(ScreenHelper.ScreenHeight - height));
        }
        else if (PortraitSize.x == LandscapeSize.y)
        {
            height = (ScreenHelper.GetBannerHeight(ScreenHelper.ScreenOrientation.Landscape) / Screen.height) * ScreenHelper.ScreenHeight;
            LandscapeContainer.SetDimensions(Mathf.RoundToInt(ScreenHelper.ScreenHeight / ScreenHelper.AspectRatio - Mathf.Abs(LandscapeSize.x - PortraitSize.y)/2), (int)(ScreenHelper.ScreenHeight - height));
        }
        else
        {
            height = (ScreenHelper.GetBannerHeight(ScreenHelper.ScreenOrientation.Landscape) / Screen.height) * ScreenHelper.ScreenHeight;
            LandscapeContainer.SetDimensions(Mathf.RoundToInt(ScreenHelper.ScreenHeight / ScreenHelper.AspectRatio), (int)(ScreenHelper.ScreenHeight - height));
        }


        // Sets the size the container keeps after Awake, whichever branch ran. From a 1080x1920
        // portrait start AspectRatio is 0.5625, so the width is 1280 / 0.5625 = 2275.6, rounded to
        // 2276, which is the long side in virtual units.
        LandscapeContainer.SetDimensions(Mathf.RoundToInt(ScreenHelper.ScreenHeight / ScreenHelper.AspectRatio), (int)(ScreenHelper.ScreenHeight - height));
        // Re-anchors every child panel so that it picks up the new container size.
        foreach(UIPanel panel in OrientationManager.Instance.Landscapes)
        {
            foreach (UIPanel child in panel.GetComponentsInChildren<UIPanel>())
            {
                child.ResetAndUpdateAnchors();
            }
        }

        MainCamera = Camera.main;

        // CheckOrientationChange is handed to the base class as UpdateMethod with UpdateRate
        // 0.005. It acts only once canChange is true.
        UpdateRate = 0.005f;
        UpdateMethod = CheckOrientationChange;

        ChangingOrientation = false;

        CommonLayer = LayerMask.NameToLayer("Common");
        PortraitLayer = LayerMask.NameToLayer(UIElements.Portrait);
        LandscapeLayer = LayerMask.NameToLayer(UIElements.Landscape);

        DebugEnabled = false;

        // First forces the portrait layout after a short wait; it does not depend on canChange.
        StartCoroutine(First());

        // EnableRotation is scheduled with a delay argument of 1 and opens rotation after the
        // startup switch has been started.
        Invoke(EnableRotation, 1);
    }

    private IEnumerator Reset()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        UIElements.Reset();
    }

    /// <summary>
    /// Waits 0.1 s of level time. If timeSinceLevelLoad drops below the start time, as after a
    /// level load, the start is moved so that the wait is measured again from there.
    /// </summary>
    IEnumerator First()
    {
        float t = Time.timeSinceLevelLoad;
        while (Time.timeSinceLevelLoad - t < 0.1f)
        {
            if (Time.timeSinceLevelLoad - t < 0)
            {
                t = Time.timeSinceLevelLoad;
            }
            yield return 0;
        }

        // Requests portrait and runs the first switch. CurrentOrientation is still Unsupported
        // here, so the switch is not skipped as unchanged.
        UIElements.Reset();

        Screen.orientation = ScreenOrientation.Portrait;
        StartCoroutine(OrientationChanged(ScreenHelper.ScreenOrientation.Portrait));
    }

    /// <summary>
    /// Preference 2, the default when unset, means follow the device, so all three autorotation
    /// targets are enabled. Preferences 0 and 1 are handled by CheckOrientationChange, which
    /// setting canChange lets run.
    /// </summary>
    private void EnableRotation()
    {
        if (BetterPrefs.GetInt(AppData.Prefs.Orientation, 2) == 2)
        {
            Screen.orientation = ScreenOrientation.AutoRotation;
            Screen.autorotateToPortrait = true;
            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = true;
        }
        canChange = true;
    }

    public static string GetOrientationFromLayer(int layer)
    {
        return LayerMask.LayerToName(layer);
    }

    public static int GetLayerFromOrientation(string orientation)
    {
        return LayerMask.NameToLayer(orientation);
    }

    /// <summary>
    /// Any value other than Portrait, Unsupported included, maps to the landscape layer.
    /// </summary>
    public static int GetLayerFromOrientation(ScreenHelper.ScreenOrientation orientation)
    {
        return LayerMask.NameToLayer(orientation == ScreenHelper.ScreenOrientation.Portrait ? UIElements.Portrait : UIElements.Landscape);
    }

    private void Update()
    {
        if (refreshLandscapeContainersCounter > 0)
        {
            foreach (UIPanel panel in OrientationManager.Instance.Landscapes)
            {
                foreach (UIPanel child in panel.GetComponentsInChildren<UIPanel>())
                {
                    child.ResetAndUpdateAnchors();
                }
            }

            refreshLandscapeContainersCounter--;
        }

    }

    /// <summary>
    /// Face-up, face-down, upside-down and unknown readings count as unsupported.
    /// </summary>
    public static bool IsSupported(DeviceOrientation o)
    {
        return o == DeviceOrientation.Portrait || o == DeviceOrientation.LandscapeLeft || o == DeviceOrientation.LandscapeRight;
    }

    /// <summary>
    /// Reapplies the autorotation flags for the saved preference on every call: 0 allows portrait
    /// only, 1 allows landscape only and 2 allows all three. It is skipped during a switch because
    /// OrientationChanged clears these flags for the length of the switch.
    /// </summary>
    private void CheckOrientationChange()
    {

        if (!ChangingOrientation && canChange)
        {
            if (BetterPrefs.GetInt(AppData.Prefs.Orientation, 2) == 0)
            {
                Screen.orientation = ScreenOrientation.AutoRotation;
                Screen.autorotateToPortrait = true;
                Screen.autorotateToLandscapeLeft = false;
                Screen.autorotateToLandscapeRight = false;
            }
            else if (BetterPrefs.GetInt(AppData.Prefs.Orientation, 2) == 1)
            {
                Screen.orientation = ScreenOrientation.AutoRotation;
                Screen.autorotateToPortrait = false;
                Screen.autorotateToLandscapeLeft = true;
                Screen.autorotateToLandscapeRight = true;
            }
            else if (BetterPrefs.GetInt(AppData.Prefs.Orientation, 2) == 2)
            {
                Screen.orientation = ScreenOrientation.AutoRotation;
                Screen.autorotateToPortrait = true;
                Screen.autorotateToLandscapeLeft = true;
                Screen.autorotateToLandscapeRight = true;
            }

            // The target comes from ScreenHelper.CurrentOrientation, which is fixed by preference
            // 0 or 1 and otherwise set by whether the screen is taller than it is wide. The device
            // reading is recorded before the coroutine starts, and no second coroutine starts
            // while one is running.
            if (ChangedOrientation() && ScreenHelper.CurrentOrientation != ScreenHelper.ScreenOrientation.Unsupported)
            {
                InternalOrientation = Input.deviceOrientation;
                if (!coroutineRunning)
                    StartCoroutine(OrientationChanged(ScreenHelper.CurrentOrientation));
            }
        }
    }

    /// <summary>
    /// With preference 0 a change is reported only when the device newly reads Portrait; with 1
    /// only when it newly reads either landscape side. For example, under 1 with Portrait recorded,
    /// a LandscapeLeft reading gives true, and the caller then records LandscapeLeft, so the next
    /// call gives false. Any other preference compares the orientation from the screen's shape with
    /// CurrentOrientation.
    /// </summary>
    private bool ChangedOrientation()
    {
        if (BetterPrefs.GetInt(AppData.Prefs.Orientation, 2) == 0)
        {
            return (InternalOrientation != Input.deviceOrientation && Input.deviceOrientation == DeviceOrientation.Portrait);
        }
        else if (BetterPrefs.GetInt(AppData.Prefs.Orientation, 2) == 1)
        {
            return (InternalOrientation != Input.deviceOrientation && (Input.deviceOrientation == DeviceOrientation.LandscapeLeft || Input.deviceOrientation == DeviceOrientation.LandscapeRight));
        }
        
        return !(ScreenHelper.CurrentOrientation == CurrentOrientation);
    }

    private bool coroutineRunning = false;

    /// <summary>
    /// coroutineRunning stays set for the whole run, including runs where the guard skips the body
    /// because a switch is already under way or the orientation is unchanged.
    /// </summary>
    IEnumerator OrientationChanged(ScreenHelper.ScreenOrientation newOrientation)
    {
        coroutineRunning = true;

        if (!ChangingOrientation && CurrentOrientation != newOrientation)
        {
            // Locks autorotation while the layout is rebuilt; CheckOrientationChange restores the
            // flags once ChangingOrientation is cleared.
            ChangingOrientation = true;
            Screen.autorotateToPortrait = false;
            Screen.autorotateToLandscapeLeft = false;
            Screen.autorotateToLandscapeRight = false;
            CurrentOrientation = newOrientation;
            // The banner stays hidden until ShowBanner at the end of the switch.
            UIManager.HideBanners(OrientationManager.CurrentOrientation);
            if (newOrientation == ScreenHelper.ScreenOrientation.Portrait)
            {
                MainCamera.transform.rotation = Quaternion.identity;
                // The camera renders only Common and the portrait layer, which hides the landscape
                // panels.
                MainCamera.cullingMask = (1 << OrientationManager.CommonLayer) | (1 << OrientationManager.PortraitLayer);

                // Screen size and aspect ratio are read only after two end-of-frame waits. In
                // portrait the aspect ratio is width over height.
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                PortraitSize = new Vector2(Screen.width, Screen.height);

                ScreenHelper.AspectRatio = (float)Screen.width / Screen.height;

                float height = (ScreenHelper.GetBannerHeight(OrientationManager.CurrentOrientation) / Screen.height) * ScreenHelper.ScreenHeight;
                PortraitContainer.SetDimensions((int)ScreenHelper.ScreenWidth, (int)(ScreenHelper.ScreenHeight - height));

                yield return new WaitForEndOfFrame();

                // Panels are re-anchored first, and their widgets one frame later.
                foreach (UIPanel panel in Portraits)
                {
                    foreach (UIPanel child in panel.GetComponentsInChildren<UIPanel>())
                    {
                        child.ResetAndUpdateAnchors();
                    }
                }

                yield return new WaitForEndOfFrame();

                foreach (UIPanel panel in Portraits)
                {
                    foreach (UIWidget child in panel.GetComponentsInChildren<UIWidget>())
                    {
                        child.ResetAndUpdateAnchors();
                    }
                }
            }
            else
            {
                MainCamera.cullingMask = (1 << OrientationManager.CommonLayer) | (1 << OrientationManager.LandscapeLayer);
                // LandscapeLeft turns the panels and the camera by 90 degrees; any other recorded
                // reading, LandscapeRight included, turns them by -90.
                OrientationManager.LandscapeRotation = InternalOrientation == DeviceOrientation.LandscapeLeft ? 90 : -90;

                foreach (UIPanel panel in Landscapes)
                {
                    panel.transform.SetRotationZ(OrientationManager.LandscapeRotation);
                }

                MainCamera.transform.rotation = Quaternion.Euler(0, 0, OrientationManager.LandscapeRotation);

                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();

                // Height over width here, so a 1920x1080 landscape screen gives 0.5625, the same
                // ratio as a 1080x1920 portrait screen, and ScreenHeight / AspectRatio is again
                // the long side, 2276.
                ScreenHelper.AspectRatio = (float)Screen.height / Screen.width;

                LandscapeSize = new Vector2(Screen.width, Screen.height);

                float height = 0;
                // The second branch covers a landscape height equal to the portrait width but a
                // landscape width different from the portrait height. Portrait 1080x1794 with
                // landscape 1920x1080 gives 1280 / 0.5625 = 2275.6, minus |1920 - 1794| / 2 = 63,
                // which is 2212.6, rounded to 2213.
                if (PortraitSize.x == LandscapeSize.y && PortraitSize.y == LandscapeSize.x)
                {
                    height = (ScreenHelper.GetBannerHeight(OrientationManager.CurrentOrientation) / Screen.height) * ScreenHelper.ScreenHeight;
                    LandscapeContainer.SetDimensions(Mathf.RoundToInt(ScreenHelper.ScreenHeight / ScreenHelper.AspectRatio), (int)(ScreenHelper.ScreenHeight - height));
                }
                else if (PortraitSize.x == LandscapeSize.y)
                {
                    height = (ScreenHelper.GetBannerHeight(OrientationManager.CurrentOrientation) / Screen.height) * ScreenHelper.ScreenHeight;
                    LandscapeContainer.SetDimensions(Mathf.RoundToInt(ScreenHelper.ScreenHeight / ScreenHelper.AspectRatio - Mathf.Abs(LandscapeSize.x - PortraitSize.y) / 2), (int)(ScreenHelper.ScreenHeight - height));
                }
                else
                {
                    height = (ScreenHelper.GetBannerHeight(OrientationManager.CurrentOrientation) / Screen.height) * ScreenHelper.ScreenHeight;
                    LandscapeContainer.SetDimensions(Mathf.RoundToInt(ScreenHelper.ScreenHeight / ScreenHelper.AspectRatio), (int)(ScreenHelper.ScreenHeight - height));
                }

                yield return new WaitForEndOfFrame();
                // For a 2276-wide container this gives 2276 / 1.7 + 10 = 1348.8, truncated to
                // 1348.
                LandscapeHeader.width = (int)((float)LandscapeContainer.width / 1.7f + 10f);
                foreach (UIPanel panel in Landscapes)
                {
                    foreach (UIPanel child in panel.GetComponentsInChildren<UIPanel>())
                    {
                        child.ResetAndUpdateAnchors();
                    }
                }

                yield return new WaitForEndOfFrame();

                foreach (UIPanel panel in Landscapes)
                {
                    foreach (UIWidget child in panel.GetComponentsInChildren<UIWidget>())
                    {
                        child.ResetAndUpdateAnchors();
                    }
                }
            }

            // Four more frame waits pass before the banner returns and listeners hear of the
            // change.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            UIManager.ShowBanner(OrientationManager.CurrentOrientation);

            if (OnOrientationChange != null)
            {
                OnOrientationChange(OrientationManager.CurrentOrientation);
            }

            // Cleared last, so CheckOrientationChange resumes only after the listeners have run.
            ChangingOrientation = false;
        }

        // Cleared outside the guard, so a skipped run still lets later switches start.
        coroutineRunning = false;

    }
}
