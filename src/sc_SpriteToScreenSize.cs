/*
 * Scales a sprite so it fills the camera view. In play mode, or with runInEditor, it resizes on
 * enable, on every Update while enabled, and on each OnResChange.
 */
using UnityEngine;

[ExecuteInEditMode]
public class sc_SpriteToScreenSize : MonoBehaviour {
	
	public bool runInEditor;
	public bool rotateInLandscape;
	
	public sc_ScreenResManager screenResManager;
	
	public bool runOnlyOnce = true;
	
	void OnEnable()
	{
		if(Application.isPlaying || runInEditor)
		{
			Resize();
		}
		
		screenResManager.OnResChange += Resize;
	}
	
	void OnDisable()
	{
		screenResManager.OnResChange -= Resize;	
	}
	
	// A run-once sprite turns itself off inside OnEnable before subscribing, so it stays
	// subscribed until it is destroyed.
	void OnDestroy()
	{
		screenResManager.OnResChange -= Resize;
	}
	
	void Start () 
	{
		
	}
	
	public void Resize()
	{
		SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
		if(spriteRenderer==null) return;
		transform.localScale = new Vector3(1,1,1);
		// cameraHeight takes the sprite's x size and cameraWidth its y size, each at scale 1 after
		// the reset above.
		float cameraHeight = spriteRenderer.sprite.bounds.size.x;
		float cameraWidth = spriteRenderer.sprite.bounds.size.y;
		
		
		float worldScreenHeight = Camera.main.orthographicSize * 2f;
		// An orthographic size of 5 on a 1920x1080 screen gives a view 10 high and about 17.78
		// wide, so a 4x2 sprite scales to (4.44, 5).
		float worldScreenWidth = worldScreenHeight / Screen.height * Screen.width;
		
		//change this to alter the x and y
		Vector3 tempScaleVector = transform.localScale;
		tempScaleVector.x = (worldScreenWidth / cameraHeight);
		transform.localScale = tempScaleVector;
		
		tempScaleVector = transform.localScale;
		tempScaleVector.y = (worldScreenHeight / cameraWidth) ;
		transform.localScale = tempScaleVector;
		
		// In play mode, a run-once sprite stops per-frame resizing after the first resize.
		if(runOnlyOnce && Application.isPlaying)
		{
			enabled = false;
		}
		
		// In landscape with rotateInLandscape, the sprite turns 90 degrees about z; otherwise its
		// rotation is reset.
		if(rotateInLandscape && screenResManager.currentMode == sc_ScreenResManager.ScreenMode.Landscape)
		{
			gameObject.transform.rotation = Quaternion.Euler(0,0,90);
		}
		else
		{
			gameObject.transform.rotation = Quaternion.Euler(0,0,0);
		}
	}
	
	void Update () {
		if (Application.isPlaying || runInEditor) 
		{
			Resize();
		}
	}
}
