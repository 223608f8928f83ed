/*
 * Shows and flips a boolean preference using matching button, circle and icon sprites. Refresh is
 * handed to the base class as UpdateMethod and redraws only when the stored value changes. OnClick
 * only writes the inverted value, so the visuals follow on the next Refresh.
 */
using UnityEngine;

public class ToggleButton : BetterMonoBehaviour<ToggleButton>
{

    public string Pref;
    public string circleOnSprite;
    public string circleOffSprite;
    public string iconOnSprite;
    public string iconOffSprite;
    public UISprite circle;
    public UIWidget icon;
    public UIButton button;
    private bool oldValue;

    void Awake()
    {
        if (BetterPrefs.instance != null)
            oldValue = !BetterPrefs.GetBool(Pref, GetPrefDefaults(Pref));
        else
            oldValue = !GetPrefDefaults(Pref);
        UpdateRate = 0.05f;
        UpdateMethod = Refresh;
    }

    public void Refresh()
    {
        if (BetterPrefs.instance == null)
            return;
        if (BetterPrefs.GetBool(Pref, GetPrefDefaults(Pref)) != oldValue)
        {
            oldValue = BetterPrefs.GetBool(Pref, GetPrefDefaults(Pref));
            if (BetterPrefs.GetBool(Pref, GetPrefDefaults(Pref)))
            {
                button.normalSprite = circleOnSprite;
                button.hoverSprite = circleOnSprite;
                button.disabledSprite = circleOnSprite;
                // Only the pressed state gets the "_p" suffix: "circle_on" shows "circle_on_p"
                // while pressed.
                button.pressedSprite = circleOnSprite + "_p";
                circle.spriteName = circleOnSprite;
                // An empty iconOnSprite means the icon is a label that shows ON text; otherwise
                // the icon must be a UISprite for the cast.
                if (iconOnSprite.Equals(string.Empty))
                    icon.GetComponent<UILabel>().text = "ON";
                else 
                    ((UISprite)icon).spriteName = iconOnSprite;
            }
            else
            {
                button.normalSprite = circleOffSprite;
                button.hoverSprite = circleOffSprite;
                button.disabledSprite = circleOffSprite;
                button.pressedSprite = circleOffSprite + "_p";
                circle.spriteName = circleOffSprite;
                if (iconOnSprite.Equals(string.Empty))
                    icon.GetComponent<UILabel>().text = "OFF";
                else
                    ((UISprite)icon).spriteName = iconOffSprite;
            }
        }
    }

    private bool GetPrefDefaults(string Pref)
    {
        // LeftHanded defaults to off; every other preference defaults to on.
        switch (Pref)
        {
            case "LeftHanded":
                return false;
            default:
                return true;
        }
    }

    public void OnClick()
    {
        BetterPrefs.SetBool(Pref, !BetterPrefs.GetBool(Pref, GetPrefDefaults(Pref)), false);
    }
}
