/*
 * Keeps an object at a fixed fraction of the camera view when the resolution changes. Start
 * records the object's position as a fraction of the manager's working rect, with 0 at the left
 * and top edges. FixPosition maps that fraction back into the current camera's world extents; it
 * runs from Update (only on the first frame when runOnlyOnce is set) and from the manager's
 * OnResChange event. Snap replaces the stored fraction with one of nine screen points, shifted so
 * the object's chosen pivot lands on that point.
 */
using UnityEngine;

public class sc_Anchor : MonoBehaviour {
	public sc_ScreenResManager screenResManager;
	public enum Pivot {TopLeft,Top,TopRight,Left,Center,Right,BottomLeft,Bottom,BottomRight};
	public Pivot snapTo = Pivot.Center;
	public Pivot pivot = Pivot.Center;
	/// <summary>
	/// Fraction of the view, with x measured from the left and y from the top.
	/// </summary>
	private Vector2 originalScreenPos;
	
	public bool runOnlyOnce = true;
	
	/// <summary>
	/// Relies on the manager's rect from its Awake, where x = -w/2 and y = h/2. With w=10, h=6 and
	/// position (2.5, 1.5), X=(2.5+5)/10=0.75 and Y=(3-1.5)/6=0.25.
	/// </summary>
	void Start ()
	{
		//get your starting point in relative coordinate system
		float positionX =  (transform.position.x - screenResManager.rect.x) / screenResManager.rect.width;
		float positionY =  -(transform.position.y - screenResManager.rect.y) / screenResManager.rect.height;
		
		originalScreenPos = new Vector2(positionX,positionY);
		
		
	}
	
	void Update ()
	{
		
		FixPosition();
		
		if(runOnlyOnce)
		{
			enabled = false;
		}
		
	}
	
	void FixPosition()
	{
		
        Vector3 camMin = Camera.main.ViewportToWorldPoint(new Vector3(0, 0, Camera.main.transform.position.z));
        Vector3 camMax = Camera.main.ViewportToWorldPoint(new Vector3(1, 1, Camera.main.transform.position.z));
		
		float width = camMax.x - camMin.x;
		float height = camMax.y - camMin.y;
		
		// The y term runs downward from camMax.y because the stored y grows toward the bottom.
		// With y 0.25 and a view from -4 to 4, the result is 0.25*(-8)+4 = 2.
		transform.position = new Vector3(
			originalScreenPos.x * (camMax.x - camMin.x)  + camMin.x,
			originalScreenPos.y * (camMin.y - camMax.y)  + camMax.y, 
			transform.position.z);
		
	}
	
	public void Snap(Pivot toScreenSnapPoint)
	{
		
		Vector2 snappedPoint = Vector2.zero;
		// Screen points use the same top-left origin as the stored fraction, so Bottom is y 1 and
		// Right is x 1.
		switch(toScreenSnapPoint)
		{
			case Pivot.TopLeft: 
				snappedPoint = new Vector2(0,0);
				break;
			case Pivot.Top: 
				snappedPoint = new Vector2(0.5f,0);
				break;
			case Pivot.TopRight: 
				snappedPoint = new Vector2(1,0);
				break;
			case Pivot.Left: 
				snappedPoint = new Vector2(0f,0.5f);
				break;
			case Pivot.Center: 
				snappedPoint = new Vector2(0.5f,0.5f);
				break;
			case Pivot.Right: 
				snappedPoint = new Vector2(1,0.5f);
				break;
			case Pivot.BottomLeft: 
				snappedPoint = new Vector2(0,1f);
				break;
			case Pivot.Bottom: 
				snappedPoint = new Vector2(0.5f,1f);
				break;
			case Pivot.BottomRight: 
				snappedPoint = new Vector2(1,1);
				break;            
			default:
			break;
		}
		
		
		Bounds b;
		
		Rect rect = new Rect(
				-screenResManager.GetScreenSize().x*0.5f,
				screenResManager.GetScreenSize().y*0.5f,
				screenResManager.GetScreenSize().x,
				screenResManager.GetScreenSize().y);
				
		
		
		//if object has 'bounds', get the offset
		if(HasBounds(out b))
		{
		
		// Shifts the point by half the object's size, in view fractions, toward the screen
		// interior. For example, pivot TopLeft with 2x1 bounds on a 10x6 rect adds (0.1, 0.083),
		// so the object's top-left corner, not its centre, sits on the snap point.
		switch(pivot)
		{
			case Pivot.TopLeft: snappedPoint += new Vector2(0.5f * b.size.x/rect.width ,0.5f * b.size.y/rect.height);
			break;
			case Pivot.Top: snappedPoint += new Vector2(0f * b.size.x/rect.width ,0.5f * b.size.y/rect.height);
			break;
			case Pivot.TopRight:snappedPoint += new Vector2(-0.5f * b.size.x/rect.width ,0.5f * b.size.y/rect.height);
			break;
			case Pivot.Left: snappedPoint += new Vector2(0.5f * b.size.x/rect.width ,0f * b.size.y/rect.height);
			break;
			case Pivot.Center: snappedPoint += new Vector2(0f * b.size.x/rect.width ,0f * b.size.y/rect.height);
			break;
			case Pivot.Right: snappedPoint += new Vector2(-0.5f * b.size.x/rect.width ,0f * b.size.y/rect.height);
			break;
			case Pivot.BottomLeft: snappedPoint += new Vector2(0.5f * b.size.x/rect.width ,-0.5f * b.size.y/rect.height);
			break;
			case Pivot.Bottom: snappedPoint += new Vector2(0f * b.size.x/rect.width ,-0.5f * b.size.y/rect.height);
			break;
			case Pivot.BottomRight: snappedPoint += new Vector2(-0.5f * b.size.x/rect.width ,-0.5f * b.size.y/rect.height);
			break;            
			default:
			break;
		}
		
		}
		
		// Outside play mode the position is written straight from the working rect, where yMin is
		// the top edge. In play mode the fraction is stored so that later resolution changes keep
		// it.
		if (!Application.isPlaying) {
			transform.position = new Vector3(snappedPoint.x*rect.width + rect.xMin,-snappedPoint.y*rect.height + rect.yMin, transform.position.z);
		} else {
			originalScreenPos = snappedPoint;
			FixPosition();
		}
		
	}
	
	/// <summary>
	/// Prefers the SpriteRenderer's bounds over the Collider2D's. With neither, it returns false
	/// and an empty Bounds, so Snap adds no offset.
	/// </summary>
	public bool HasBounds(out Bounds bounds)
	{
		if(GetComponent<Collider2D>() != null || GetComponent<SpriteRenderer>() != null)
		{
			if(GetComponent<SpriteRenderer>() != null)
				bounds = GetComponent<SpriteRenderer>().bounds;    
			else
				bounds = GetComponent<Collider2D>().bounds;
			return true;
		}
		bounds = new Bounds();
		return false;
	}
	
	public bool HasBounds()
	{
		Bounds b;
		return HasBounds(out b);
	}
	
	void OnEnable()
	{
		// Subscribing and unsubscribing in pairs keeps a disabled anchor from being moved by
		// resolution events, except one that runs only once: it turns itself off after the first
		// frame and follows resolution events until it is destroyed.
		screenResManager.OnResChange += FixPosition;
	}
	
	void OnDisable()
	{
		if(!runOnlyOnce)
			screenResManager.OnResChange -= FixPosition;
	}
	
	void OnDestroy()
	{
		screenResManager.OnResChange -= FixPosition;
	}
	
	void OnDrawGizmosSelected () {
		if(screenResManager != null)
		{
		
		Vector2 screenSnapPoint = Vector2.zero;
		
		Rect rect = new Rect(
				-screenResManager.GetScreenSize().x*0.5f,
				screenResManager.GetScreenSize().y*0.5f,
				screenResManager.GetScreenSize().x,
				screenResManager.GetScreenSize().y);
				
		float positionX =  (transform.position.x - rect.x) / rect.width;
		float positionY =  -(transform.position.y - rect.y) / rect.height;
		
		screenSnapPoint = new Vector2(positionX,positionY);
		} 
	}
}
