/*
 * On Start replaces the sibling UILabel's text with the localized string for stringID, keeping the
 * existing text when the lookup returns empty, then removes itself.
 */
using UnityEngine;

public class sc_LabelLocalizer : MonoBehaviour {

    public string stringID;
    
	// Use this for initialization
	void Start ()
    {
        UILabel l = GetComponent<UILabel>();

        if (l != null)
        {
            string locString = LocalizationManager.getString(stringID);
            if (locString != null && locString.Length > 0)
            {
                l.text = locString;
            }
        }
        Destroy(this);
	}	
}
