/*
 * Maps each drag's vertical delta to the panel's two flags: above 0.2 sets DraggingDown, below
 * -0.2 sets DraggingUp, and anything between clears both.
 */
using UnityEngine;

public class AdaptiveScrollviewDrag : MonoBehaviour {

	
	public LeaderboardPanel panel;

	void OnDrag( Vector2 delta ){
		
		if (delta.y > 0.2f) {
			panel.DraggingUp=false;
			panel.DraggingDown=true;
		} else if (delta.y < -0.2f) {
			panel.DraggingDown = false;
			panel.DraggingUp = true;
		} else {
			panel.DraggingDown=false;
			panel.DraggingUp=false;
		}
	}

}
