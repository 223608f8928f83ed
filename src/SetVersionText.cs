/*
 * Replaces the $VERSIONE$ placeholder in the attached label with the current app version.
 */
using UnityEngine;

public class SetVersionText : MonoBehaviour {

    void Start()
    {
        UILabel label = GetComponent<UILabel>();
        label.text = label.text.Replace("$VERSIONE$", AppVersion.GetCurrentVersion());
    }

}
