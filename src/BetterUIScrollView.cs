/*
 * Keeps this scroll view in the shared UIScrollView list only while it is enabled. At play time it
 * hides or shows each scroll bar when enabled. When ResetOnDisable is set, it resets the scroll
 * position on the first enable after a disable.
 */
using UnityEngine;

public class BetterUIScrollView : UIScrollView {
	public bool ResetOnDisable;

	void OnDisable() {
		UIScrollView.list.Remove(this);
		if (ResetOnDisable) ForceReset = true;
	}
	bool ForceReset;
	void OnEnable() {
		UIScrollView.list.Add (this);
		
		// Auto-hide the scroll bars
		if (Application.isPlaying)
		{
			if (horizontalScrollBar != null)
			{ 
				EventDelegate.Add(horizontalScrollBar.onChange, OnScrollBar);
				// Each bar starts hidden unless bars are always shown or the content can move
				// along that bar's axis; OnScrollBar is hooked to its changes.
				horizontalScrollBar.alpha = ((showScrollBars == ShowCondition.Always) || shouldMoveHorizontally) ? 1f : 0f;
			}

			if (verticalScrollBar != null)
			{
				EventDelegate.Add(verticalScrollBar.onChange, OnScrollBar);
				verticalScrollBar.alpha = ((showScrollBars == ShowCondition.Always) || shouldMoveVertically) ? 1f : 0f;
			}
		}
		// This runs after the bars are set up, and clearing the flag limits the reset to one
		// enable.
		if (ForceReset) { ForceReset = false; ResetPosition(); }
	}
}
