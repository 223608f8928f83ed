/*
 * On click, opens the link at the last touch position in the assigned label, if it has a non-empty
 * one.
 */
using UnityEngine;

public class ClickedURL : MonoBehaviour {
	public UILabel lbl;

	void OnClick()
	{
		if (lbl == null)
			return;

		string url = lbl.GetUrlAtPosition(UICamera.lastWorldPosition);
		
		if (url != null && !url.Equals(string.Empty))
			Application.OpenURL(url);
	}
}
