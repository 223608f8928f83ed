/*
 * Coordinates a horizontal paging scroll view whose pages each hold a vertical scroll view, with
 * drags on this object feeding both. Awake fits the pages and inner clip regions to the outer
 * panel's width, and adds one drag forwarder for the outer view and one per inner view. Each drag
 * picks its axis from its first delta and disables the forwarders for the other axis. OnCenter
 * re-enables only the centred page's inner forwarder and updates the dots.
 */
using UnityEngine;

public class NestedDragManager : MonoBehaviour {

	public UICenterOnChild center;
	public bool forceCellWidth = true;
	public float switchFactor = 8f;

	UIGrid mainGrid;
	public UIScrollView mainScrollview;
	public UIPanel[] scrollviews;
	GameObject[] scrollviewsO;

	UIDragScrollView mainDrag;
	UIDragScrollView[] drags;

	GameObject thisObject;

	// dots
	public Transform dotsMain;      
	GameObject[] dots;
	
	GameObject left;
	GameObject right;
	bool hasDots;

	void Awake()
	{
		thisObject = gameObject;
		Transform myT=transform;

		UIPanel mainP = mainScrollview.GetComponent<UIPanel>();

		// DOTS
		if (dotsMain != null)
		{
			hasDots = true;
			dots = new GameObject[scrollviews.Length];
			left = dotsMain.Find("Left").gameObject;
			right = dotsMain.Find("Right").gameObject;
		}

		mainGrid = center.GetComponent<UIGrid>();

		mainDrag = thisObject.AddComponent<UIDragScrollView>();
		mainDrag.scrollView = mainScrollview;
		
		drags = new UIDragScrollView[scrollviews.Length];
		scrollviewsO = new GameObject[scrollviews.Length];

		// Each page is made as wide as the outer panel, and every grid child with a widget is
		// resized to match.
		if (forceCellWidth)
			mainGrid.cellWidth = mainP.width;

		Transform t1=mainGrid.transform;
		for (int j=0;j<t1.childCount;j++)
		{
			UIWidget w = t1.GetChild(j).GetComponent<UIWidget>();
			if (w != null)
				w.width = (int)mainGrid.cellWidth;
		}

		for (int i=0;i<scrollviews.Length;i++) {
			// A page is the inner panel's grandparent, which is what the centring lands on. Its
			// clip width becomes the outer panel's width, keeping x, y and height.
			scrollviewsO[i] = scrollviews[i].transform.parent.parent.gameObject;
			Vector4 prev = scrollviews[i].baseClipRegion;
			scrollviews[i].baseClipRegion = new Vector4(prev.x, prev.y, mainP.width, prev.w);
			drags[i] = thisObject.AddComponent<UIDragScrollView>();
			drags[i].scrollView=scrollviews[i].GetComponent<UIScrollView>();
			
			if (hasDots)
				dots[i] = dotsMain.Find(i+"").Find("Selected").gameObject;
		}

		// The page-turn threshold is cellWidth / switchFactor; for example, 800 / 8 gives 100.
		center.nextPageThreshold = mainGrid.cellWidth/switchFactor;

		// Each reposition removes and re-adds OnCenter so it is never doubled, arms enableMain,
		// and centres the first page; the Reposition call below triggers this.
		mainGrid.onReposition+=delegate {						
			center.onCenter-=OnCenter;
			center.onCenter+=OnCenter;
			enableMain = true;
			center.CenterOn(scrollviewsO[0].transform);
		};
		mainGrid.Reposition();
	}

	bool setDrag;
	void OnDragStart()
	{
		setDrag = false;
	}

	void OnDrag(Vector2 delta)
	{
		// Only the first delta after OnDragStart decides. A vertical drag stops the outer paging,
		// a horizontal one stops the inner views, and an exact tie disables nothing.
		if (!setDrag) {
			setDrag = true;
			if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) {
				mainDrag.enabled = false;
				center.enabled = false;
			} else if (Mathf.Abs(delta.y) < Mathf.Abs(delta.x)) {
				for (int i=0;i<drags.Length;i++)
					drags[i].enabled = false;
			}
		}
	}

	/// <summary>
	/// Inner forwarders aren't restored here; OnCenter re-enables the centred one.
	/// </summary>
	void OnDragEnd()
	{
		mainDrag.enabled=true;
		center.enabled = true;
	}
	
	void OnCenter(GameObject centeredOn)
	{
		// The first centring after a reposition enables the outer panel.
		if (enableMain) {
			enableMain = false;
			mainScrollview.GetComponent<UIPanel>().enabled = true;
		}
		
		for (int i=0;i<scrollviews.Length;i++)
		{
			// ShouldActivatePanel returns true for every index, so each inner panel stays enabled.
			scrollviews[i].enabled = ShouldActivatePanel(centeredOn, i);
			drags[i].enabled = centeredOn == scrollviewsO[i];
			if (hasDots)
				dots[i].SetActive(centeredOn==scrollviewsO[i]);
		}
		
		if (hasDots)
		{
			// Left hides on the first page and Right on the last.
			left.SetActive(centeredOn != scrollviewsO[0]);
			right.SetActive(centeredOn != scrollviewsO[scrollviewsO.Length-1]);
		}
	}

	bool enableMain;
	private bool ShouldActivatePanel(GameObject centered, int i)
	{
		return true;
	}

	/// <summary>
	/// Centres the page after the current one; on the last page, or with no match, nothing happens.
	/// </summary>
	public void Next()
	{
		for (int i=0;i<scrollviewsO.Length-1;i++)
		{
			if (center.centeredObject == scrollviewsO[i]) {
				center.CenterOn(scrollviewsO[i+1].transform);
			return;
			}
		}
	}
	
	/// <summary>
	/// Centres the page before the current one; on the first page, or with no match, nothing
	/// happens.
	/// </summary>
	public void Previous()
	{
		for (int i=1;i<scrollviewsO.Length;i++)
		{
			if (center.centeredObject == scrollviewsO[i]) {
				center.CenterOn(scrollviewsO[i-1].transform);
			return;
			}
		}
	}
}
