// Stand-in for the NGUI UI toolkit: widgets (labels, sprites, textures, atlases), panels, root, anchors, camera.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public void ResetAndUpdateAnchors()
    {
    }
}

public class UIWidget : UIRect
{
    protected Color mColor = Color.white;
    protected int mWidth = 100;
    protected int mHeight = 100;
    public int depth;

    protected void Awake()
    {
    }

    public virtual Color color
    {
        get { return mColor; }
        set { mColor = value; }
    }

    public float alpha
    {
        get { return mColor.a; }
        set { Color c = mColor; c.a = value; color = c; }
    }

    public int width
    {
        get { return mWidth; }
        set { mWidth = value; }
    }

    public int height
    {
        get { return mHeight; }
        set { mHeight = value; }
    }

    public void SetDimensions(int w, int h)
    {
        mWidth = w;
        mHeight = h;
    }

    public virtual void MakePixelPerfect()
    {
    }
}

public class UIAtlas : MonoBehaviour
{
}

public class UISprite : UIWidget
{
    public string spriteName;
    public bool invert;
    float mFill = 1f;

    public float fillAmount
    {
        get { return mFill; }
        set { mFill = Mathf.Clamp01(value); }
    }
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
}

public class UILabel : UIWidget
{
    public int fontSize = 16;
    string mText = "";

    public string text
    {
        get { return mText; }
        set
        {
            string v = value ?? "";
            if (v == mText) return;
            mText = v;
        }
    }

    // No layout here: a tap anywhere on the label lands on its first [url=...] link.
    public string GetUrlAtPosition(Vector3 worldPos)
    {
        int start = mText.IndexOf("[url=");
        if (start < 0) return null;
        start += 5;
        int end = mText.IndexOf(']', start);
        return end < 0 ? null : mText.Substring(start, end - start);
    }
}

public class UIPanel : UIRect
{
    public bool widgetsAreStatic;
    public Vector4 baseClipRegion = new Vector4(0f, 0f, 300f, 200f);

    public float width
    {
        get { return baseClipRegion.z; }
    }

    public Vector3[] GetSides(Transform relativeTo)
    {
        float x = baseClipRegion.x, y = baseClipRegion.y;
        float hw = baseClipRegion.z * 0.5f, hh = baseClipRegion.w * 0.5f;
        Vector3[] sides =
        {
            new Vector3(x - hw, y, 0f),
            new Vector3(x, y + hh, 0f),
            new Vector3(x + hw, y, 0f),
            new Vector3(x, y - hh, 0f),
        };
        if (relativeTo != null)
        {
            for (int i = 0; i < 4; i++)
            {
                sides[i] = relativeTo.InverseTransformPoint(transform.TransformPoint(sides[i]));
            }
        }
        return sides;
    }
}

public class UIRoot : MonoBehaviour
{
}

public class UIAnchor : MonoBehaviour
{
    public enum Side
    {
        BottomLeft,
        Left,
        TopLeft,
        Top,
        TopRight,
        Right,
        BottomRight,
        Bottom,
        Center,
    }

    public GameObject container;
    public Side side = Side.Center;
    public Vector2 relativeOffset;
}

public class UIStretch : MonoBehaviour
{
    public enum Style
    {
        None,
        Horizontal,
        Vertical,
        Both,
        BasedOnHeight,
        FillKeepingRatio,
        FitInternalKeepingRatio,
    }

    public Style style;
    public Vector2 relativeSize = Vector2.one;
}

public class UICamera : MonoBehaviour
{
    public static Vector3 lastWorldPosition;
    public LayerMask eventReceiverMask = -1;
}
