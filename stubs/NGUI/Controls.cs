// Stand-in for the NGUI UI toolkit: buttons, inputs, progress bars and sliders, scroll views, grids, center-on-child.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
    public GameObject tweenTarget;
    public Color disabledColor = Color.grey;

    protected UISprite TargetSprite
    {
        get { return (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UISprite>(); }
    }
}

public class UIButton : UIButtonColor
{
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();
    public string hoverSprite;
    public string pressedSprite;
    public string disabledSprite;
    string mNormalSprite;
    bool mEnabled = true;

    public string normalSprite
    {
        get
        {
            if (mNormalSprite == null)
            {
                UISprite s = TargetSprite;
                if (s != null) mNormalSprite = s.spriteName;
            }
            return mNormalSprite;
        }
        set
        {
            mNormalSprite = value;
            ShowSprite();
        }
    }

    public bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider c = GetComponent<Collider>();
            if (c != null) return c.enabled;
            Collider2D c2 = GetComponent<Collider2D>();
            if (c2 != null) return c2.enabled;
            return mEnabled;
        }
        set
        {
            if (mNormalSprite == null) mNormalSprite = normalSprite;
            mEnabled = value;
            Collider c = GetComponent<Collider>();
            if (c != null) c.enabled = value;
            Collider2D c2 = GetComponent<Collider2D>();
            if (c2 != null) c2.enabled = value;
            ShowSprite();
        }
    }

    void ShowSprite()
    {
        UISprite s = TargetSprite;
        if (s == null) return;
        string name = isEnabled || string.IsNullOrEmpty(disabledSprite) ? mNormalSprite : disabledSprite;
        if (name != null) s.spriteName = name;
    }

    void OnClick()
    {
        if (!isEnabled) return;
        UIButton prev = current;
        current = this;
        EventDelegate.Execute(onClick);
        current = prev;
    }
}

public class UIInput : MonoBehaviour
{
    public static UIInput current;

    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public bool isSelected;
    string mValue = "";

    public string value
    {
        get { return mValue; }
        set
        {
            string v = value ?? "";
            if (v == mValue) return;
            mValue = v;
            UIInput prev = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = prev;
        }
    }

    public void Submit()
    {
        UIInput prev = current;
        current = this;
        EventDelegate.Execute(onSubmit);
        current = prev;
    }
}

public class UIProgressBar : MonoBehaviour
{
    public static UIProgressBar current;

    public List<EventDelegate> onChange = new List<EventDelegate>();
    float mValue = 1f;
    float mAlpha = 1f;

    public float value
    {
        get { return mValue; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (v == mValue) return;
            mValue = v;
            UIProgressBar prev = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = prev;
        }
    }

    public float alpha
    {
        get { return mAlpha; }
        set { mAlpha = value; }
    }
}

public class UISlider : UIProgressBar
{
}

public class UIScrollView : MonoBehaviour
{
    public enum ShowCondition
    {
        Always,
        OnlyIfNeeded,
        WhenDragging,
    }

    public static List<UIScrollView> list = new List<UIScrollView>();

    public bool restrictWithinPanel = true;
    public ShowCondition showScrollBars = ShowCondition.OnlyIfNeeded;
    public UIProgressBar horizontalScrollBar;
    public UIProgressBar verticalScrollBar;
    public bool shouldMoveHorizontally;
    public bool shouldMoveVertically;

    public void ResetPosition()
    {
    }

    public void OnScrollBar()
    {
    }
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
}

public class UIGrid : MonoBehaviour
{
    public delegate void OnReposition();

    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public enum Sorting
    {
        None,
        Alphabetic,
    }

    public OnReposition onReposition;
    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public float cellWidth = 200f;
    public float cellHeight = 200f;

    public List<Transform> GetChildList()
    {
        List<Transform> children = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            children.Add(transform.GetChild(i));
        }
        if (sorting == Sorting.Alphabetic) children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        return children;
    }

    // Lays the children out in one row or column, in GetChildList order.
    public void Reposition()
    {
        List<Transform> children = GetChildList();
        for (int i = 0; i < children.Count; i++)
        {
            children[i].localPosition = arrangement == Arrangement.Horizontal ? new Vector3(i * cellWidth, 0f, 0f) : new Vector3(0f, -i * cellHeight, 0f);
        }
        if (onReposition != null) onReposition();
    }
}

public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnCenterCallback(GameObject centeredObject);
    public delegate void OnFinished();

    public OnCenterCallback onCenter;
    public OnFinished onFinished;
    public float nextPageThreshold;
    GameObject mCentered;

    public GameObject centeredObject
    {
        get { return mCentered; }
    }

    public void CenterOn(Transform target)
    {
        mCentered = target != null ? target.gameObject : null;
        if (onCenter != null) onCenter(mCentered);
        if (onFinished != null) onFinished();
    }
}
