/*
 * Shows a leaderboard in a fixed pool of row objects under Grid and recycles those rows as the
 * list scrolls. GetData asks App42Manager for firstRequestScores entries, FillLeaderboard stores
 * them and fills the player's own row, and a coroutine fills the pool one row per frame. Each
 * row's name holds the zero-padded leaderboard index it shows; SetLayout places rows from those
 * names, and MoveDown or MoveUp renames rows that scrolled away and re-sorts the pool. Update
 * drives a pull-to-extend indicator whose release refetches secondRequestScores entries. Panels in
 * AlsoFill get the same data, flags and spinner state, and Awake (run directly or through GetData)
 * must come before everything else.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Daltebex;

public class LeaderboardPanel : MonoBehaviour {

	/// <summary>
	/// Format that pads row names to nine digits, e.g. 7 becomes "000000007"; names are read back
	/// with int.Parse, so they must stay numeric.
	/// </summary>
	private static readonly string ZEROS="000000000";
	/// <summary>
	/// World-space limits from SetThresholds: once a probe row passes moveUpBase or moveDownBase,
	/// rows are recycled, and the indicator fills between refreshBase and moveDownThreshold.
	/// </summary>
	private float moveUpBase;
	private float moveDownBase;
	private float moveDownThreshold;
	
	/// <summary>
	/// Pool of row transforms, re-sorted by the index in their names after every recycle.
	/// </summary>
	private List<Transform> elements;
	/// <summary>
	/// Becomes true only when a first fetch returns at least firstRequestScores entries, and is
	/// cleared when an extension starts; it gates the pull-to-extend gesture.
	/// </summary>
	private bool canGetMoreElements=false;
	
	public Texture2D DefaultPic;
	
	public Transform me;
	
	public enum Disposition{List,Grid};
	
	public Disposition disposition;
	public Transform Grid;
	public GameObject Spinner;
	public UIScrollView ScrollView;
	[NonSerialized]
	public UIPanel swp;
	public string LeaderboardName=string.Empty;
	
	public UISprite downSprite;
	
	private List<LeaderboardElement> Leaderboard= new List<LeaderboardElement>();
	
	public int firstRequestScores=15;
	public int secondRequestScores=100;
	
	public int gridHeight=100;
	/// <summary>
	/// Rows recycled per move; Awake cuts it to a third of the pool when it is not smaller than the
	/// pool, and raises it to 2 at least, e.g. a pool of 30 with 15 keeps 15, a pool of 12 gives 4.
	/// </summary>
	public int movingElements=15;
	private int availableElements=30;
	public float holdToMove=0.25f;
	[NonSerialized]
	public bool Loading=false,DraggingUp=false,DraggingDown=false,Loaded=false,Updating=false;
	public string apex="??";
	public bool autoFillOnEnable=false;
	/// <summary>
	/// Mirror panels; their pools are indexed with this panel's row indices, so each needs at least
	/// availableElements rows.
	/// </summary>
	public List<LeaderboardPanel> AlsoFill = new List<LeaderboardPanel>();
	
	/// <summary>
	/// Time of the press, or of the last frame the indicator was not full, measured against
	/// holdToMove.
	/// </summary>
	private float startD=0;
	private bool portrait;
	private float refreshBase=0;
	/// <summary>
	/// Armed when the indicator stayed full long enough; the next release then requests the
	/// extension.
	/// </summary>
	private bool extend=true;
	
	/// <summary>
	/// Called once with the entry count of the next result, then cleared.
	/// </summary>
	private System.Action<int> GotDataCallback;
	
	// The picture each row's texture shows now, so a download that finishes after its row moved on is dropped.
	private Dictionary<UITexture,string> picURLs=new Dictionary<UITexture,string>();
	
	private void Awake(){
		// GetData may have run this already on an inactive panel; the engine's own Awake then keeps it.
		if(swp!=null){return;}
		elements= new List<Transform>();
		swp=ScrollView.GetComponent<UIPanel>();
		for(int i=0;i<Grid.childCount;i++){
			Transform child=Grid.GetChild(i);
			// The pool position becomes the first shown index, which SetLayout reads back.
			child.name=i.ToString(ZEROS);
			if(child!=null){
				elements.Add(child);
			}
		}
		
		// Orientation is read once here from the layer; landscape branches elsewhere ask
		// OrientationManager every time.
		portrait=gameObject.layer==OrientationManager.PortraitLayer;
		
		SetLayout();
		// Kept hidden and non-scrolling until data arrives.
		swp.enabled=false;
		Spinner.SetActive(false);
		me.gameObject.SetActive(false);
		Loaded=false;
		availableElements=elements.Count;
		if(movingElements>=availableElements){
			movingElements=availableElements/3;
		}
		if(movingElements<2){
			movingElements=2;
		}
		
		SetThresholds();
	   
	}
	
	private void SetThresholds(){
		// Sides of the scroll panel are taken in the menu window's space and converted to world
		// space, so every limit here compares directly with row world positions.
		Transform window=UIElements.MainMenu[gameObject.layer==OrientationManager.PortraitLayer?0:1].parent;
		Vector3[] sides=swp.GetSides(window);
		
		// Portrait uses y: moveUpBase is the top edge less two thirds of a row, moveDownBase the
		// bottom edge plus two thirds of a row, and the indicator fills over the row and a half
		// above the bottom edge.
		if(portrait){
			moveUpBase=window.TransformPoint(sides[1]).y-window.TransformPoint(0,gridHeight,0).y/1.5f;
			moveDownBase=window.TransformPoint(sides[3]).y;
			moveDownThreshold=moveDownBase+window.TransformPoint(0,gridHeight,0).y*1.5f;
			moveDownBase+=window.TransformPoint(0,gridHeight,0).y/1.5f;
			refreshBase=moveDownBase;
		}else if(OrientationManager.InternalOrientation==DeviceOrientation.LandscapeLeft){
			moveUpBase=window.TransformPoint(sides[1]).x  -  window.TransformPoint(gridHeight,0,0).y/1.5f;
			moveDownBase=window.TransformPoint(sides[3]).x;
			refreshBase=moveDownBase-window.TransformPoint(gridHeight,0,0).y/1.5f;
			moveDownThreshold=refreshBase+window.TransformPoint(gridHeight,0,0).y;
			moveDownBase+=window.TransformPoint(gridHeight,0,0).y/1.5f;
		}else{
			moveUpBase=window.TransformPoint(sides[1]).x  -  window.TransformPoint(gridHeight,0,0).y/1.5f;
			moveDownBase=window.TransformPoint(sides[3]).x;
			refreshBase=moveDownBase-window.TransformPoint(gridHeight,0,0).y/1.5f;
			moveDownThreshold=refreshBase+window.TransformPoint(gridHeight,0,0).y;
			moveDownBase+=window.TransformPoint(gridHeight,0,0).y/1.5f;
		}
	}
	
	/// <summary>
	/// Returns the view to the top: rows are renamed 0..n-1 before SetLayout, which reads those
	/// names, and rows past the end of Leaderboard are hidden.
	/// </summary>
	public void ResetView(){
		if(elements!=null){
			for(int i=0;i<elements.Count;i++){
				if(elements[i]!=null){
					elements[i].name=i.ToString(ZEROS);
				}
			}
			SetLayout();
			ScrollView.ResetPosition();
			for(int i=0;i<elements.Count;i++){
				if(Leaderboard.Count>i){
					SetItem(elements[i],Leaderboard[i],i);
				}else{
					elements[i].gameObject.SetActive(false);
				}
			}
		}
	}
	
	private void OnEnable(){
		// A panel that already loaded only resets, so reopening it does not refetch.
		if(autoFillOnEnable && !Loaded){
			GetData();
		}else{
			ResetView();
		}
	}
	

	/// <summary>
	/// List places row n at y = -n*gridHeight - 0.1; Grid uses two columns at x = ±342 and row
	/// floor(n/2), e.g. index 5 sits at -2*gridHeight - 0.1.
	/// </summary>
	private void SetLayout(){
		
		// Holds the index named by the first active row in the pool, less its place in the pool; if
		// it is odd, the columns swap so that even indices stay in a consistent column after recycling.
		int firstActive=-1;
		
		if(disposition==LeaderboardPanel.Disposition.Grid){
			for(int i=0;i<elements.Count;i++){
				if(elements[i].gameObject.activeSelf){
					// E.g. the first active row at pool place 0 named 7 gives 7, which is odd, so
					// the columns swap.
					firstActive=int.Parse(elements[i].name)-i;
					break;
				}
			}
		}
		
		for(int i=0;i<elements.Count;i++){
			if(disposition==Disposition.List){
				elements[i].SetLocalPositionY(-int.Parse(elements[i].name)*gridHeight-0.1f);
			}else if(disposition==Disposition.Grid){
			
				float offset=((i%2)==0)?-342.0f:342.0f;
				
				
				if(firstActive!=-1 && firstActive%2!=0){
					offset=-offset;
				}
				
				elements[i].localPosition=new Vector3(offset,-Mathf.FloorToInt((float.Parse(elements[i].name)/2))*gridHeight-0.1f,0);
			}
		}
		
		
	}
	
	
	public void GetDataOnce(string leaderboard="",Action<int> callback=null){
		if(!Loaded){
			GetData(leaderboard,callback);
		}
	}
	
	/// <summary>
	/// An empty or null name keeps the current LeaderboardName; only this panel's name is sent, and
	/// a new callback replaces any waiting one.
	/// </summary>
	public void GetData(string leaderboard="",Action<int> callback=null){
		if(swp==null){
			Awake();
		}
		GotDataCallback=callback;
		
		if(leaderboard!=null && !leaderboard.Equals(string.Empty)){
			LeaderboardName=leaderboard;
		}
		
		// Setting Loading stops Update from recycling or extending until _FillLeaderboard
		// finishes.
		Spinner.SetActive(true);
		swp.enabled=false;
		ResetView();
		
		Loading=true;
		canGetMoreElements=false;
		
		foreach(LeaderboardPanel panel in AlsoFill){
			if(panel==null){continue;}
			if(panel.swp==null){
				panel.Awake();
			}
			if(leaderboard!=null && !leaderboard.Equals(string.Empty)){
				panel.LeaderboardName=leaderboard;
			}
			panel.ResetView();
			panel.Loading=true;
			panel.canGetMoreElements=false;
			panel.swp.enabled=false;
			panel.Spinner.SetActive(true);
		}

		App42Manager.GetScores(LeaderboardName,FillLeaderboard,firstRequestScores);		
	}
	
	/// <summary>
	/// Result of the first fetch: the callback gets the count, then the player's entry from
	/// GetMyPosition fills each panel's own row.
	/// </summary>
	public void FillLeaderboard (List<LeaderboardElement> leaderboard){
		Leaderboard=leaderboard;
		if(GotDataCallback!=null){
			GotDataCallback(leaderboard.Count);
			GotDataCallback=null;
		}
		
		var myScore=App42Manager.GetMyPosition(LeaderboardName,Leaderboard);
		
		SetMe(myScore);
		
		foreach(LeaderboardPanel panel in AlsoFill){
			if(panel==null){continue;}
			panel.Leaderboard=leaderboard;
			panel.SetMe(myScore);
		}
		
		
		// GetData cleared the flag, so a full first page (count of at least firstRequestScores)
		// allows extension; a shorter one means the list is complete.
		if(!canGetMoreElements && Leaderboard.Count>=firstRequestScores){
			canGetMoreElements=true;
		}else{
			canGetMoreElements=false;
		}
		
		foreach(LeaderboardPanel panel in AlsoFill){
			if(panel==null){continue;}
			if(!panel.canGetMoreElements && Leaderboard.Count>=panel.firstRequestScores){
				panel.canGetMoreElements=true;
			}else{
				panel.canGetMoreElements=false;
			}
		}
		
		
		
		// Started on UIManager, so it keeps running whatever this panel's own object does.
		UIManager.Instance.StartCoroutine(_FillLeaderboard());
	}
	
	/// <summary>
	/// Fills one row per frame, starting a frame after the call; Loaded is set at once so
	/// GetDataOnce and OnEnable do not start another fetch meanwhile.
	/// </summary>
	private IEnumerator _FillLeaderboard(){
		Loaded=true;
		for(int i=0;i<availableElements;i++){
			yield return 0;
			if(Leaderboard.Count>i){
				SetItem(elements[i],Leaderboard[i],i);
				foreach(LeaderboardPanel panel in AlsoFill){
					if(panel==null){continue;}
					panel.SetItem(panel.elements[i],Leaderboard[i],i);
				}
			}else{
				elements[i].gameObject.SetActive(false);
				foreach(LeaderboardPanel panel in AlsoFill){
					if(panel==null){continue;}
					panel.elements[i].gameObject.SetActive(false);
				}
			}
		}
		Loading=false;
		swp.enabled=true;
		Spinner.SetActive(false);
		foreach(LeaderboardPanel panel in AlsoFill){
			if(panel==null){continue;}
			panel.Loaded=true;
			panel.Loading=false;
			panel.swp.enabled=true;
			panel.Spinner.SetActive(false);
		}
	}
	
	/// <summary>
	/// Turns off the scroll view and its bounds so the pulled list stays put while waiting; mirrors
	/// only lose their panel.
	/// </summary>
	private void RequestExtension(){
		
		canGetMoreElements=false;
		Spinner.SetActive(true);
		ScrollView.enabled=false;
		ScrollView.restrictWithinPanel=false;
		foreach(LeaderboardPanel panel in AlsoFill){
			if(panel==null){continue;}
			panel.canGetMoreElements=false;
			panel.swp.enabled=false;
			panel.Spinner.SetActive(true);
		}
		
		// Fetches the list again from the start with the larger count; the result replaces
		// Leaderboard rather than being appended.
		App42Manager.GetScores(LeaderboardName,ExtendLeaderboard,secondRequestScores);		
	}
	
	/// <summary>
	/// An empty result keeps the old list but still clears the loading state; otherwise MoveDown
	/// recycles rows onto entries past the previous last one, on this panel only.
	/// </summary>
	private void ExtendLeaderboard(List<LeaderboardElement> leaderboard){
		
		if(leaderboard.Count>0){	
			Leaderboard=leaderboard;
			var myScore=App42Manager.GetMyPosition(LeaderboardName,Leaderboard);
		
			SetMe(myScore);
			
			foreach(LeaderboardPanel panel in AlsoFill){
				if(panel==null){continue;}
				panel.Leaderboard=leaderboard;
				panel.SetMe(myScore);
			}
			
			MoveDown();
		}
		
		StartCoroutine(_ExtendLeaderboard());
		
	}
	
	/// <summary>
	/// The scroll view comes back a frame after the panels, and bounds come back only after 0.3
	/// seconds of level time.
	/// </summary>
	private IEnumerator _ExtendLeaderboard(){
		canGetMoreElements=false;
		Loaded=true;
		Loading=false;
		swp.enabled=true;
		Spinner.SetActive(false);
		foreach(LeaderboardPanel panel in AlsoFill){
			if(panel==null){continue;}
			panel.canGetMoreElements=false;
			panel.Loaded=true;
			panel.Loading=false;
			panel.swp.enabled=true;
			panel.Spinner.SetActive(false);
		}
		yield return new WaitForEndOfFrame();
		ScrollView.enabled=true;
		foreach(LeaderboardPanel panel in AlsoFill){
			if(panel==null){continue;}
			panel.ScrollView.enabled=true;
		}
		
		float t=Time.timeSinceLevelLoad;
		while(Time.timeSinceLevelLoad-t<0.3f){
			yield return new WaitForEndOfFrame();
		}
		
		ScrollView.restrictWithinPanel=true;
		
		foreach(LeaderboardPanel panel in AlsoFill){
			if(panel==null){continue;}
			panel.ScrollView.restrictWithinPanel=true;
		}
	}
	
	
	/// <summary>
	/// Fills the fixed row for the player: a score of zero or less shows "-", and the position
	/// shows the id alone when it is "-" or ends with "+", else id plus apex.
	/// </summary>
	public void SetMe(LeaderboardElement el){
		me.gameObject.SetActive(true);
		UILabel name=me.Find("Name").GetComponent<UILabel>();
		if(name!=null){
			name.text="IO";
		}
		
		UILabel score=me.Find("Score").GetComponent<UILabel>();
		if(score!=null){
			score.text=el.score>0?el.score.ToString("N",UIElements.SCORE_FORMAT):"-";
		}
		
		UILabel position=me.Find("Position").GetComponent<UILabel>();
		if(position!=null){
			position.text=(el.id.Equals("-") || el.id.EndsWith("+"))?el.id:el.id+apex;
		}
		
		UITexture pic=me.Find("Pic").GetComponent<UITexture>();
		if(pic!=null){
			// Recorded before loading so SetPic can drop an older download for this texture.
			picURLs[pic]=el.picURL;
			if(el.picURL==null || el.picURL.Equals(string.Empty) || el.picURL.Equals("-")){
				pic.mainTexture=DefaultPic;
			}else{
				// Runs on the UIManager so the picture loads even on an inactive mirror panel.
				UIManager.Instance.StartCoroutine(SetPic(pic,el.picURL,this));
			}
		}
	}
	
	
	/// <summary>
	/// Reads the same axis that SetThresholds uses for this orientation.
	/// </summary>
	private float ElementPosition(Transform element){
		if(portrait){
			return element.position.y;
		}else{
			return element.position.x;
		}
	}
	
	/// <summary>
	/// True when the last pool row is not yet the last entry and the probe row has passed
	/// moveUpBase; the probe is pool place movingElements+2, e.g. 12 for 10 moving rows, or
	/// movingElements in small pools. LandscapeLeft flips the comparison, and other orientations
	/// never move.
	/// </summary>
	private bool HaveToMoveDown{
		get{
			if(portrait){
				if(elements.Count>movingElements+2){
					return int.Parse(elements[availableElements-1].name)<Leaderboard.Count-1 && ElementPosition(elements[movingElements+2])>moveUpBase;
				}else{
					return int.Parse(elements[availableElements-1].name)<Leaderboard.Count-1 && ElementPosition(elements[movingElements])>moveUpBase;	
				}
			}else if(OrientationManager.InternalOrientation==DeviceOrientation.LandscapeLeft){
				if(elements.Count>movingElements+2){
					return int.Parse(elements[availableElements-1].name)<Leaderboard.Count-1 && ElementPosition(elements[movingElements+2])<moveUpBase;
				}else{
					return int.Parse(elements[availableElements-1].name)<Leaderboard.Count-1 && ElementPosition(elements[movingElements])<moveUpBase;	
				}
			}else if(OrientationManager.InternalOrientation==DeviceOrientation.LandscapeRight){
				if(elements.Count>movingElements+2){
					return int.Parse(elements[availableElements-1].name)<Leaderboard.Count-1 && ElementPosition(elements[movingElements+2])>moveUpBase;
				}else{
					return int.Parse(elements[availableElements-1].name)<Leaderboard.Count-1 && ElementPosition(elements[movingElements])>moveUpBase;	
				}
			}else{
				return false;
			}
		}
	}
	
	
	/// <summary>
	/// True when the first pool row is past index 0 and the probe row has passed moveDownBase; the
	/// probe is availableElements-3-movingElements, e.g. 17 for 30 rows moving 10, or two further
	/// when that is negative, e.g. 1 for 4 rows moving 2.
	/// </summary>
	private bool HaveToMoveUp{
		get{
			if(portrait){
				int bottom=availableElements-1-movingElements-2;
				if(elements.Count>bottom && bottom>=0){
					return int.Parse(elements[0].name)>0 && ElementPosition(elements[bottom])<moveDownBase;
				}else{
					return int.Parse(elements[0].name)>0 && ElementPosition(elements[bottom+2])<moveDownBase;
				}
			}else if(OrientationManager.InternalOrientation==DeviceOrientation.LandscapeLeft){
				int bottom=availableElements-1-movingElements-2;
				if(elements.Count>bottom && bottom>=0){
					return int.Parse(elements[0].name)>0 && ElementPosition(elements[bottom])>moveDownBase;
				}else{
					return int.Parse(elements[0].name)>0 && ElementPosition(elements[bottom+2])>moveDownBase;
				}
			}else if(OrientationManager.InternalOrientation==DeviceOrientation.LandscapeRight){
				int bottom=availableElements-1-movingElements-2;
				if(elements.Count>bottom && bottom>=0){
					return int.Parse(elements[0].name)>0 && ElementPosition(elements[bottom])<moveDownBase;
				}else{
					return int.Parse(elements[0].name)>0 && ElementPosition(elements[bottom+2])<moveDownBase;
				}
			}else{
				return false;
			}
			

		}
	}
	
	/// <summary>
	/// Takes hidden rows first, then the topmost pool rows until movingElements are gathered, and
	/// numbers them from one past the highest shown index; e.g. rows showing 0..29 with 10 moving
	/// turn rows 0..9 into 30..39. A row that finds no entry is hidden and keeps its old name.
	/// </summary>
	private void MoveDown(){
		Updating=true;
		int max=int.MinValue;
		
		List<Transform> available=new List<Transform>();
		
		for(int i=availableElements-1;i>=0;i--){
			if(!elements[i].gameObject.activeSelf){
				available.AddOnce(elements[i]);
			}else{
				int val=int.Parse(elements[i].name);
				if(val>max){
					max=val;
				}
			}
		}
		
		for(int i=0;i<availableElements &&  available.Count<movingElements;i++){
			available.AddOnce(elements[i]);
		}
		
		
		max++;
		
		for(int i=0;i<available.Count;i++){
			if(Leaderboard.Count>max){
				available[i].name=max.ToString(ZEROS);
				SetItem(available[i],Leaderboard[max],max);
			}else{
				available[i].gameObject.SetActive(false);
			}
			max++;
			
		}
		
		// Re-sorting restores the pool order that the probes and SetLayout rely on.
		elements=elements.OrderBy(x=>int.Parse(x.name)).ToList();
		SetLayout();
		Updating=false;
	}
	
	/// <summary>
	/// Mirror of MoveDown: takes hidden rows, then the bottom pool rows, and numbers them downward
	/// from one below the lowest shown index; e.g. rows showing 30..59 with 10 moving turn rows
	/// 59..50 into 29..20, and negative indices hide the row.
	/// </summary>
	private void MoveUp(){
		Updating=true;
		int min=int.MaxValue;
		
		List<Transform> available=new List<Transform>();
		
		for(int i=availableElements-1;i>=0;i--){
			if(!elements[i].gameObject.activeSelf){
				available.Add(elements[i]);
			}else{
				int val=int.Parse(elements[i].name);
				if(val<min){
					min=val;
				}
			}
		}
			
		for(int i=availableElements-1;i>=0 &&  available.Count<movingElements;i--){
			available.AddOnce(elements[i]);
		}
		
		min--;

		for(int i=0;i<available.Count;i++){
			if(min>=0){
				available[i].name=min.ToString(ZEROS);
				SetItem(available[i],Leaderboard[min],min);
			}else{
				available[i].gameObject.SetActive(false);
			}
			min--;
		}
			
		elements=elements.OrderBy(x=>int.Parse(x.name)).ToList();
		SetLayout();
		Updating=false;
	}
	
	
	private void Update(){
		if(Updating || Loading || Leaderboard==null || Leaderboard.Count==0){return;}
		
		// Recomputed every frame.
		SetThresholds();
		
		if(canGetMoreElements){
			// Finds the last active row and the index it shows; the indicator fills only once that
			// row is the last entry.
			int maxPos=0,actual=0;
			for(int i=availableElements-1;i>=0;i--){
				if(elements[i].gameObject.activeSelf){
					maxPos=i;
					actual=int.Parse(elements[i].name);
					break;
				}
			}
			
			if(actual==Leaderboard.Count-1){
				if(portrait){
					// Fraction of the way from refreshBase to moveDownThreshold, e.g. base 100,
					// threshold 200 and a row at 150 give 0.5; the landscape branches flip signs
					// so the pull direction matches.
					downSprite.fillAmount=Mathf.Clamp01((ElementPosition(elements[maxPos])-refreshBase)/(moveDownThreshold-refreshBase));
					
				}else if(OrientationManager.InternalOrientation==DeviceOrientation.LandscapeLeft){
					downSprite.fillAmount=Mathf.Clamp01((-ElementPosition(elements[maxPos])+refreshBase)/(moveDownThreshold-refreshBase));
					
				}else if(OrientationManager.InternalOrientation==DeviceOrientation.LandscapeRight){
					downSprite.fillAmount=Mathf.Clamp01((ElementPosition(elements[maxPos])-refreshBase)/(-moveDownThreshold+refreshBase));
					
				}else{
					downSprite.fillAmount=0;
				}
				
				
			}else{
				downSprite.fillAmount=0;
			}
			
			
			
			// A press starts timing; holding with the indicator full for more than holdToMove
			// drops the bounds and arms the extension, and any frame with it below full restarts
			// the timer.
			if(Input.GetMouseButtonDown(0)){
				startD=Time.timeSinceLevelLoad;
				extend=false;
			}else if(Input.GetMouseButton(0)){
				
				if(downSprite.fillAmount==1 && Time.timeSinceLevelLoad-startD>holdToMove){
					ScrollView.restrictWithinPanel=false;
					extend=true;
				}else if(downSprite.fillAmount<1){
					startD=Time.timeSinceLevelLoad;
					ScrollView.restrictWithinPanel=true;
					extend=false;
				}else{
					ScrollView.restrictWithinPanel=true;
					extend=false;
				}
				
			}else if(Input.GetMouseButtonUp(0)){
				startD=Time.timeSinceLevelLoad;
				
				if(extend){
					extend=false;
					RequestExtension();
				}else{
					ScrollView.restrictWithinPanel=true;
				}
			}
		}else{
			downSprite.fillAmount=0;
		}
		
		
		
		// Down takes priority, and at most one recycle happens per frame.
		if(HaveToMoveDown && DraggingDown){
			MoveDown();
		}else if(HaveToMoveUp && DraggingUp){
			MoveUp();
		}
	}
	
	/// <summary>
	/// Activates a row and fills it from one entry; the player's own entry, matched by id against
	/// MyUsername, shows "IO" instead of a name.
	/// </summary>
	private void SetItem(Transform t,LeaderboardElement data,int position){
		t.gameObject.SetActive(true);
		UILabel name=t.Find("Name").GetComponent<UILabel>();
		if(name!=null){
			if(data.id.Equals(App42Manager.MyUsername)){
				name.text="IO";
			}else{
				name.text=data.name;
			}
			
		}
		
		UILabel score=t.Find("Score").GetComponent<UILabel>();
		if(score!=null){
			score.text=data.score>0?data.score.ToString("N",UIElements.SCORE_FORMAT):"-";
		}
		// The two named leaderboards get a euro sign after the score, including after "-".
		if(LeaderboardName==AppData.Leaderboards.LEADERBOARD_SINGLE ||
					LeaderboardName==AppData.Leaderboards.LEADERBOARD_MULTI){
			score.text+='€';
		}
			
		
		UILabel pos=t.Find("Position").GetComponent<UILabel>();
		if(pos!=null){
			if(position>=0){
				// Positions are one-based, e.g. index 0 shows "1" plus apex; a negative index
				// shows "-".
				pos.text=(position+1).ToString()+apex;
			}else{
				pos.text="-";
			}
		}
		
		UITexture pic=t.Find("Pic").GetComponent<UITexture>();
		if(pic!=null){
			picURLs[pic]=data.picURL;
			if(data.picURL==null || data.picURL.Equals(string.Empty) || data.picURL.Equals("-")){
				pic.mainTexture=DefaultPic;
			}else{
				
				UIManager.Instance.StartCoroutine(SetPic(pic,data.picURL,this));
			}
		}
	}

	
	/// <summary>
	/// Loads a remote image. On any error or missing texture it falls back to DefaultPic. An error
	/// string of "null" in any case counts as success. A row given another entry meanwhile keeps it.
	/// </summary>
	private static IEnumerator SetPic(UITexture texture,string picURL,LeaderboardPanel instance){
		// Empty, "-" or null URLs, or a missing texture, get DefaultPic without a download.
		if(picURL!=null && !picURL.Equals(string.Empty) && texture!=null && !picURL.Equals("-")){
			WWW w=new WWW(picURL);
			yield return w;
			// picURLs is updated by SetItem and SetMe before they start a download, so a mismatch
			// means the row now shows another entry.
			if(instance.picURLs[texture]!=picURL){yield break;}
			if(w.error==null||w.error.ToLowerInvariant().Equals("null")){
				if(w.texture!=null){
					texture.mainTexture=w.texture;	
				}else{
					texture.mainTexture=instance.DefaultPic;	
				}
			}else{
				texture.mainTexture=instance.DefaultPic;
			}
		}else{
			texture.mainTexture=instance.DefaultPic;
		}
	}
	
}
