/*
 * Holds three tween groups; CardButton restarts the pressed group when a card is pressed.
 */
using UnityEngine;

public class MenuAnimationHelper : BetterMonoBehaviour<MenuAnimationHelper> {

	public UITweener[] PressedTween;
	public UITweener[] EntranceTween;
	public UITweener[] SelectedTween;
}
