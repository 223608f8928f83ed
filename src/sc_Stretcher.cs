/*
 * Keeps an object's size a fixed fraction of the camera view. Start records the object's bounds
 * corners as fractions of the manager's working rect and subscribes FixScale to OnResChange.
 * FixScale maps those fractions onto the current camera view. It then multiplies the original
 * local scale by the ratio of the mapped span to the original bounds, times a per-mode factor.
 * Update also runs FixScale, only on the first frame when runOnlyOnce is set.
 */
using UnityEngine;

public class sc_Stretcher : MonoBehaviour {
	public sc_ScreenResManager screenResManager;
	
	public enum SizeReference {Height,Width,Both};
	[System.NonSerialized]
	private Rect originalCorners;
	
	                     
	private Bounds originalBounds;
	private Vector3 originalScale;
	
	private Vector2 originalBoundsRatio;
	
	public SizeReference basedOn;
	
	public Vector2 scaleFactor_landscape = new Vector2(1,1);
	public Vector2 scaleFactor_portrait = new Vector2(1,1);
	
	float originalAspectRatio;
	
	public bool runOnlyOnce = true;
	
	void Start ()
	{
		//get your starting bounds
		
		if (!HasBounds(out originalBounds))
            Debug.LogWarning("WARNING: Object doesn't have bounds! (No spriterenderer or collider2D found)");
		
		// These are the top-left corner (min x, max y) and the bottom-right corner, as fractions
		// with 0 at the left and top.
		Vector2 minBound = screenResManager.GetRelativePosition(new Vector3(
				originalBounds.center.x - originalBounds.extents.x,
				originalBounds.center.y + originalBounds.extents.y,
				originalBounds.center.z - originalBounds.extents.z));
		Vector2 maxBound = screenResManager.GetRelativePosition(new Vector3(
				originalBounds.center.x + originalBounds.extents.x,
				originalBounds.center.y - originalBounds.extents.y,
				originalBounds.center.z + originalBounds.extents.z));
		
		originalCorners = new Rect(minBound.x, minBound.y, 
			maxBound.x - minBound.x, maxBound.y - minBound.y);
		
		
		originalScale = transform.localScale;
		// Zero-height bounds make this ratio infinite or NaN.
		originalAspectRatio = originalBounds.size.x / originalBounds.size.y;
		
		screenResManager.OnResChange += FixScale;
		
	}
	
	void Update ()
	{
		FixScale();
		
		if(runOnlyOnce)
		{
			enabled = false;
		}
		
	}
	
	public void FixScale()
	{
		//avoid exceptions on the first couple of frames:
		if(Camera.main ==null) 
		{
			
			return;
		
		}
		
		// Viewport y counts from the bottom while the stored fractions count from the top; the
		// mirrored corners still span the same width and height.
		Vector3 camMin = Camera.main.ViewportToWorldPoint(new Vector3(originalCorners.xMin, originalCorners.yMin, Camera.main.transform.position.z));
        Vector3 camMax = Camera.main.ViewportToWorldPoint(new Vector3(originalCorners.xMax, originalCorners.yMax, Camera.main.transform.position.z));
		
		float width = camMax.x - camMin.x;
		float height = camMax.y - camMin.y;
		
		Vector2 defScLandscape = scaleFactor_landscape;
		if(screenResManager.currentMode == sc_ScreenResManager.ScreenMode.Portrait)
			defScLandscape = scaleFactor_portrait;
		
		// For example, bounds 2 wide that covered 0.2 of the rect map to 2.4 world units in a
		// wider view, giving scaleX 1.2 times the mode factor.
		float scaleX = (width/originalBounds.size.x) * defScLandscape.x;
		float scaleY = (height/originalBounds.size.y) * defScLandscape.y;
		
		
		switch(basedOn)
		{
			// Width mode applies the width ratio to both axes, keeping the aspect.
			case SizeReference.Width:
			transform.localScale = new Vector3(
				originalScale.x * scaleX,
				originalScale.y * scaleX,
				transform.localScale.z);
			break;
			// Height mode keeps the original aspect by scaling X by the same factor as Y.
			case SizeReference.Height:
			transform.localScale = new Vector3(
				originalScale.x * scaleY,
				originalScale.y * scaleY,
				transform.localScale.z);
			break;
			// Both mode scales each axis independently, so the aspect follows the screen.
			case SizeReference.Both: 
			transform.localScale = new Vector3(
				originalScale.x * scaleX,
				originalScale.y * scaleY,
				transform.localScale.z);
			break;
			default: break;
		}
		
	}
	
	void OnDestroy()
	{
		screenResManager.OnResChange -= FixScale;
	}
	
	/// <summary>
	/// Checks SpriteRenderer first, then Collider2D. With neither, it returns false and an empty
	/// Bounds, which Start still converts.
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
}
