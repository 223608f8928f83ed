/*
 * Handles presses on a menu card. Pressing restarts the card's pressed tweens from zero, and
 * releasing reports the card's sub-page to the UI manager. A card named Bluetooth shows info
 * instead while Bluetooth is disabled.
 */
using UnityEngine;

public class CardButton : BetterMonoBehaviour<CardButton> {

	private MenuAnimationHelper helper;

	void Awake()
	{
		helper = GetComponent<MenuAnimationHelper>();
	}

	void OnPress(bool pressed)
	{
		if (UIManager.BLUETOOTH_IS_ENABLED || name != "Bluetooth") {
			if (pressed) {
				foreach(var a in helper.PressedTween)
				{
					a.tweenFactor = 0f;
					a.PlayForward();
				}
			} else {
				BetterMonoBehaviour<UIManager>.Instance.SelectedElement(UIManager.TransformfromSubPage(UIManager.SubPageFromTransform(transform)));
			}
		} else {
			BetterMonoBehaviour<UIManager>.Instance.Info();
		}
	}
}
