/*
 * Gives each child of the grid an equal share of this widget's width; for example, width 600 with
 * 4 children gives cells 150 wide. Children are counted once in Awake, and the grid is laid out
 * again on every orientation change.
 */
using UnityEngine;

public class GridToWidth : UIWidget {

	private int numberOfElements;
	UIGrid grid;
	
	[ContextMenu("Execute")]
	// Use this for initialization
	new void Awake () {
		base.Awake();
		grid = GetComponent<UIGrid>();
		numberOfElements = grid.GetChildList().Count;
		Refresh();

		OrientationManager.OnOrientationChange += OnOrientationChange;
	}

	void OnOrientationChange(ScreenHelper.ScreenOrientation o){
		Refresh();
	}
	
	
	public void Refresh()
	{
		if (grid == null || numberOfElements == 0)
			return;
		grid.cellWidth = width/(float)numberOfElements;
		grid.Reposition();
	}
}
