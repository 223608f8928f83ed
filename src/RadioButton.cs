/*
 * Shows several mutually exclusive choices stored as one integer preference, and writes the
 * clicked choice back. Awake caches optional "Face" children and hands Refresh to the base class
 * as UpdateMethod with UpdateRate 0.05. Refresh redraws only when the stored value differs from
 * the last one it drew. OnClickRadio only stores the new value, and for the orientation preference
 * it also logs the change and may apply screen rotation. The widgets therefore change on a later
 * Refresh, not inside the click handler.
 */
using UnityEngine;
using System;
using Daltebex;

public class RadioButton : BetterMonoBehaviour<RadioButton>
{
    public string Pref;
    public int def;
    public UISprite[] circles;
    public UIButton[] buttons;
    /// <summary>
    /// Set in Awake by looking at circles[0] alone, so Face children are treated as present on all
    /// circles or on none.
    /// </summary>
    private bool hasFaces;
    private Transform[] faces;
    /// <summary>
    /// -1 matches no choice index, so the first Refresh after Awake always redraws every entry.
    /// </summary>
    private int oldValue = -1;

    private void Awake()
    {
        oldValue = -1;
        UpdateRate = 0.05f;
        if (circles[0].transform.Find("Face") != null)
        {
            hasFaces = true;

            faces = new Transform[circles.Length];
            for(int i = 0; i < circles.Length; i++)
            {
                faces[i] = circles[i].transform.Find("Face");
            }
        }
        else
        {
            hasFaces = false;
        }

        UpdateMethod = Refresh;
    }

    public void Refresh()
    {

        if (BetterPrefs.instance == null)
            return;
        // Compares the stored choice (def when unset) to the last drawn value; when they are
        // equal, Refresh returns without touching any widget.
        if (BetterPrefs.GetInt(Pref,def) != oldValue)
        {
            oldValue = BetterPrefs.GetInt(Pref,def);
            for (int i = 0; i < circles.Length; i++)
            {
                // buttons, circles and faces are parallel arrays indexed by choice, so buttons
                // needs at least circles.Length entries.
                if(i == oldValue)
                {
                    // The suffix check keeps the name stable: normalSprite "dot" becomes "dot_p",
                    // and a second pass leaves "dot_p" as it is instead of making "dot_p_p".
                    string on = buttons[i].normalSprite.EndsWith("_p") ? buttons[i].normalSprite : buttons[i].normalSprite + "_p";
                    buttons[i].normalSprite = on;
                    buttons[i].hoverSprite = on;
                    buttons[i].pressedSprite = on;
                    buttons[i].disabledSprite = on;
                    circles[i].spriteName = on;
                    circles[i].transform.localScale = new Vector3(0.9f, 0.9f, 1f);
                    if(hasFaces)
                    {
                        faces[i].localScale = Vector3.one * 1.1f;
                        faces[i].SetLocalPositionX(120);
                    }
                    if (buttons[i].GetComponent<PushableButton>() != null)
                        buttons[i].GetComponent<PushableButton>().ForcePress(true);
                }
                else
                {
                    // Strips a trailing "_p" to get the base name, so "dot_p" becomes "dot", and
                    // only the pressed state gets "dot_p" back.
                    string off = buttons[i].normalSprite.EndsWith("_p") ? buttons[i].normalSprite.Substring(0, buttons[i].normalSprite.Length - 2) : buttons[i].normalSprite;
                    buttons[i].normalSprite = off;
                    buttons[i].hoverSprite = off;
                    buttons[i].pressedSprite = off + "_p";
                    buttons[i].disabledSprite = off;
                    circles[i].spriteName = off;
                    circles[i].transform.localScale = Vector3.one;
                    if (hasFaces)
                    {
                        faces[i].localScale = new Vector3(0.5f, 0.5f, 1f);
                        faces[i].SetLocalPositionX(107);
                    }
                    if (buttons[i].GetComponent<PushableButton>() != null)
                        buttons[i].GetComponent<PushableButton>().ForcePress(false);
                }
            }
        }
    }

    public void OnClickRadio(string value)
    {
        int val = -1;
        int.TryParse(value, out val);
        if (val >= 0)
        {
            if(Pref.Equals(AppData.Prefs.Orientation))
            {
                // Reads the old value with a default of 2 to build a label such as "Portrait ->
                // Landscape", where 0 is Portrait, 1 is Landscape and anything else is Auto.
                int oldOrientation = BetterPrefs.GetInt(Pref, 2);
                string oldOriString = oldOrientation == 0 ? "Portrait" : oldOrientation == 1 ? "Landscape" : "Auto";
                string newOriString = val == 0 ? "Portrait" : val == 1 ? "Landscape" : "Auto";
                string str = oldOriString + " -> " + newOriString;
                if (GoogleAnalyticsV3.instance != null)
                    GoogleAnalyticsV3.instance.LogEvent("Settings", "Orientation", str, val);
                // Rotation settings are applied here only when the scene has no object named
                // "Orientation Manager".
                bool enabled = GameObject.Find("Orientation Manager") == null;
                if (enabled)
                {
                    switch (val)
                    {
                        // Every case keeps AutoRotation and limits the allowed orientations: 0
                        // allows portrait only, 1 allows both landscape sides, and 2 allows all
                        // three.
                        case 0:
                            Screen.orientation = ScreenOrientation.AutoRotation;
                            Screen.autorotateToPortrait = true;
                            Screen.autorotateToLandscapeLeft = false;
                            Screen.autorotateToLandscapeRight = false;
                            break;
                        case 1:
                            Screen.orientation = ScreenOrientation.AutoRotation;
                            Screen.autorotateToPortrait = false;
                            Screen.autorotateToLandscapeLeft = true;
                            Screen.autorotateToLandscapeRight = true;
                            break;
                        case 2:
                            Screen.orientation = ScreenOrientation.AutoRotation;
                            Screen.autorotateToPortrait = true;
                            Screen.autorotateToLandscapeLeft = true;
                            Screen.autorotateToLandscapeRight = true;
                            break;

                    }
                }

            }
            // Stored for any non-negative parse result, for every preference and not only
            // orientation.
            BetterPrefs.SetInt(Pref, val, false);
        }
    }
}
