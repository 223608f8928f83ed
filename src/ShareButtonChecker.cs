/*
 * Every 0.1 seconds, enables the button only while at least one of three sharing preferences is
 * on, and tints its label white or the button's disabled color.
 */
using UnityEngine;

public class ShareButtonChecker : MonoBehaviour {

    private UIButton b;
    private UILabel l;

    void Awake()
    {
        b = GetComponent<UIButton>();
        l = transform.Find("Label").GetComponent<UILabel>();
        InvokeRepeating("Check", 0.1f, 0.1f);
    }

    private void Check()
    {
        b.isEnabled = BetterPrefs.GetBool("ShareFB", false) || BetterPrefs.GetBool("ShareTwitter", false) || BetterPrefs.GetBool("ShareGplus", false);
        l.color = b.isEnabled ? Color.white : b.disabledColor;
    }
}
