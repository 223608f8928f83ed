/*
 * Tracks the camera's pixel size and broadcasts resolution changes. Awake stores the starting size
 * and builds the working rect from workingScreenAspectRatio and the orthographic size. When Update
 * sees a size change, it recomputes portrait or landscape mode and the scale relative to the
 * starting size. For the next few frames it re-enables the listed UIAnchor and UIStretch
 * components and raises OnResChange. It also sets the culling mask for the current mode.
 */
using UnityEngine;

public class sc_ScreenResManager : MonoBehaviour {

	private const float FIXED_REFRESH_INTERVAL = 1000.5f;
	public Vector2 workingScreenAspectRatio;
	
	private Rect rect_;
	
	private ScreenMode currentMode_;
	private Vector2 scaleFactor_;
	
	public UIAnchor[] anchors;
	public UIStretch[] stretchers;
	
	private float lastWidth, lastHeight;
	private float originalWidth,originalHeight;
	private bool firstRun;
	
	private bool signal_ChangedScreenRes_;
	
	private float timer_fixedRefresh;
	
	int updateCount_;
	
	public enum ScreenMode {Portrait,Landscape};
	
	public delegate void OnScreenResChange();
	public event OnScreenResChange OnResChange;
	
	public Rect rect
	{
		get{return rect_;}
	}
	
	public ScreenMode currentMode 
	{
		get {return currentMode_;}
	}
	
	
	public Vector2 scaleFactor
	{
		get{return scaleFactor_;}
	}
	
	public bool signal_ChangedScreenRes
	{
		get{return signal_ChangedScreenRes_;}
	}

	public int updateCount
	{
		get{return updateCount_;}
	}	
	
    void Awake ()
    {
		lastHeight = Camera.main.pixelHeight;
		lastWidth = Camera.main.pixelWidth;
		
        originalHeight = lastHeight;
		originalWidth = lastWidth;
		
		if(lastWidth > lastHeight ) currentMode_ = ScreenMode.Landscape;
		else currentMode_ = ScreenMode.Portrait;
		
		firstRun = true;

		// Centred on the origin, with x at the left edge and y at the top edge; it is not rebuilt
		// later.
		rect_ = new Rect(
				-GetScreenSize().x*0.5f,
				GetScreenSize().y*0.5f,
				GetScreenSize().x,
				GetScreenSize().y);
		
    }
	
	void Update ()
	{
		if(Camera.main.pixelWidth != lastWidth || Camera.main.pixelHeight != lastHeight || firstRun)
		{
			
			if(Camera.main.pixelWidth > Camera.main.pixelHeight ) currentMode_ = ScreenMode.Landscape;
			else currentMode_ = ScreenMode.Portrait;
			
			firstRun = false;
			updateCount_ = 0;
			
			// For example, starting at 1080x1920 and now at 2160x1920 gives (2, 1).
			scaleFactor_ = 
			new Vector2( Camera.main.pixelWidth / originalWidth, Camera.main.pixelHeight/originalHeight );
		}
		
		lastHeight = Camera.main.pixelHeight;
		lastWidth = Camera.main.pixelWidth;
		
		timer_fixedRefresh += Time.deltaTime;
		
		// Periodically resets the count, so the refresh sequence repeats even without a size
		// change.
		if( timer_fixedRefresh >= FIXED_REFRESH_INTERVAL )
		{
			timer_fixedRefresh = 0;
			updateCount_ = 0;
		}
		
		// Counts 0 to 4 give five frames of anchor enabling; counts 0 to 2 give three frames of
		// stretcher enabling and OnResChange calls.
		if(updateCount_ <= 4)
		{
			foreach(UIAnchor anchor in anchors)
			{
				anchor.enabled = true;
				
			}
			if(updateCount_ <= 2)
			{
				foreach(UIStretch stretcher in stretchers)
				{
					stretcher.enabled = true;
				}	
				
				if(OnResChange!=null)
				{
					OnResChange();
				}
				
				signal_ChangedScreenRes_ = true;
			}
			
			updateCount_++;
		}
		else
		{
			signal_ChangedScreenRes_= false;
		}
		// The Default and Table layers always render; the Landscape or Portrait layer renders only
		// in its own mode.
		if(currentMode_ == ScreenMode.Landscape ) Camera.main.cullingMask = 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Table") | 1 << LayerMask.NameToLayer("Landscape");
		else Camera.main.cullingMask = 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Table") | 1 << LayerMask.NameToLayer("Portrait");
		firstRun = false;
	}
	
	public Vector2 GetScreenSize()
	{
		// Height is twice the orthographic size and width follows the working ratio, so size 5
		// with 16:9 gives (17.78, 10).
		return new Vector2(
			workingScreenAspectRatio.x * Camera.main.orthographicSize*2 / workingScreenAspectRatio.y,
			Camera.main.orthographicSize*2);
	}
	
	public Vector2 GetRelativePosition(Vector3 worldPosition)
	{
		float positionX =  (worldPosition.x - rect.x) / rect.width;
		// Uses the same top-left origin as sc_Anchor. With a rect of x -8.89, y 5, width 17.78 and
		// height 10, the point (0, 5) maps to (0.5, 0).
		float positionY =  (rect.y - worldPosition.y) / rect.height;
		
		return new Vector2(positionX,positionY);
	}
	
	void OnDrawGizmos()
	{
		
		Gizmos.color = Color.blue ;
		
		// Edit mode draws the working area plus a faint box with width and height swapped; play
		// mode draws the camera's actual view.
		if(!Application.isPlaying)
		{
		Vector2 aspectRatio = GetScreenSize();
			
		Gizmos.DrawWireCube(Camera.main.transform.position, new Vector3(aspectRatio.x,aspectRatio.y,0));
		Gizmos.color = new Color(0f,0f,1f,0.1f);
		Gizmos.DrawWireCube(Camera.main.transform.position, new Vector3(aspectRatio.y,aspectRatio.x,0));
				
		}
		else
		{
			Gizmos.color = Color.green ;
			float height = (Camera.main.ViewportToWorldPoint(new Vector3(0,1,Camera.main.transform.position.z)) - Camera.main.ViewportToWorldPoint(new Vector3(0,0,Camera.main.transform.position.z))).magnitude;
			float ratio = (float)Camera.main.pixelWidth/Camera.main.pixelHeight;
			
			float width = height*ratio;
			
			Gizmos.DrawWireCube(Camera.main.transform.position, new Vector3(width,height,0));
			
		}
	}
	
	public void ClearDelegates()
	{
		OnResChange = null;
	}
	
	
}
