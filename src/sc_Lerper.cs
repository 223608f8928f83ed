/*
 * Moves, rotates and scales an object toward a target transform plus offset, optionally after a
 * delay. Go records the starting pose and resets progress. Update counts the delay down, then
 * advances progress from 0 to 1 while interpolating position, z rotation and scale. Along the way
 * it fires a one-shot callback at a set progress, and at 1 it snaps to the final pose and disables
 * itself. Re-enabling with a target restarts the move from the current pose.
 */
using UnityEngine;

public class sc_Lerper : MonoBehaviour {
	
	public enum ProgressMode {ConstantTime,ConstantSpeed};
	public ProgressMode progressMode;
	
	public enum LerpMode {StartToFinish,CurrentToFinish};
	public LerpMode lerpMode;
	
	public delegate void AnimationEvent();
	
	private Vector3 targetPos;
	public Transform targetTransform;
	public Vector3 offset;
	private Vector3 startingPos;
	
	public float targetRotation;
	private Quaternion startingRot;
	private Vector3 startingScale;
	public float targetScale = 1;
	
	private float delayCounter;
	public float speed;
	
	private float progress_;
	public float progress {get {return progress_;}}
	
	public AnimationEvent animationEvent;
	public float animationEventPercentage;
	
	// Use this for initialization
	void Start () {
		
	}
	
	/// <summary>
	/// Restarts toward the existing target with no delay, keeping the current speed.
	/// </summary>
	void OnEnable(){
		if(targetTransform != null)
		{
			Go(targetTransform,offset,0,speed);
		}
	}
	
	// Update is called once per frame
	void Update () {
		
		// A move advances only once delayCounter is exactly 0; the else branch clamps it there.
		if(delayCounter == 0 && targetTransform != null)
		{
			// The target is read every frame, so a moving target is followed.
			targetPos = targetTransform.position + offset;
			
			// ConstantTime finishes in 1/speed seconds, so speed 2 takes 0.5 s. ConstantSpeed
			// divides by the start-to-target distance, so speed 10 over 5 units also takes 0.5 s.
			if(progressMode == ProgressMode.ConstantTime)
				progress_ += Time.deltaTime * speed;
			else
				progress_ += Time.deltaTime * speed/(targetPos - startingPos).magnitude;
			
			
			
			// CurrentToFinish lerps from the already moved position using the growing progress, so
			// it closes faster than linear and slows near the end.
			if(lerpMode == LerpMode.StartToFinish)
				transform.position = Vector3.Lerp(startingPos,targetPos,progress_);
			else
				transform.position = Vector3.Lerp(transform.position,targetPos,progress_); 

			transform.rotation = Quaternion.Lerp(startingRot, Quaternion.Euler(0, 0, targetRotation), progress_);
			transform.localScale = Vector3.Lerp(startingScale, Vector3.one * targetScale , progress_);
			
			
			
				
			// Clearing the delegate makes the callback fire at most once per assignment.
			if(progress_ >= animationEventPercentage && animationEvent != null)
			{
				animationEvent();
				animationEvent = null;
			}
				
			
			// Snapping to exact values lets Finished compare positions for equality.
			if(progress_ >= 1)
			{
				transform.position = targetPos;
				transform.rotation = Quaternion.Euler(0, 0, targetRotation);
				transform.localScale = Vector3.one * targetScale;
				enabled = false;
				
			}
		}
		else
		{
			delayCounter -= Time.deltaTime;
			if(delayCounter <= 0)
			{
				delayCounter = 0;
			}
			
		}
	}
	
	public void Go(Transform targetPos, Vector3 offset,float delay, float speed)
	{
		// Returns without re-enabling when already at the target, so no animation or callback
		// runs; the target is kept and the move counts as finished.
		if(transform.position == targetPos.position + offset)
		{
			targetTransform = targetPos;
			this.offset = offset;
			progress_ = 1;
			return;
		}
		
		startingPos = transform.position;
		startingRot = transform.rotation;
		startingScale = transform.localScale;
		enabled  = true;
		targetTransform = targetPos;
		this.offset = offset;
		this.targetPos.z = startingPos.z;
		this.delayCounter = delay;
		this.speed = speed;
		
		progress_ = 0;
		
	}
	
	public bool Finished()
	{
		if(progress_ >= 1 && transform.position == targetTransform.position + offset )
		{
			return true;
		}
		
		return false;
	}
	
	void OnDrawGizmosSelected()
	{
		Vector2 bounds = Vector2.zero;
		if(GetComponent<Collider2D>() != null)
		{
			bounds = new Vector2(GetComponent<Collider2D>().bounds.size.x,GetComponent<Collider2D>().bounds.size.y);
		}
		else if( GetComponent<BoxCollider>() != null )
		{
			bounds = new Vector2( GetComponent<BoxCollider>().bounds.size.x, GetComponent<BoxCollider>().bounds.size.y );
		}
		Matrix4x4 temp = Gizmos.matrix;
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
		
		if(targetTransform != null)
		{
		for(int i=0; i<10; i++)
		{
		
		Quaternion f = Quaternion.Euler(0,0,targetRotation);
		Matrix4x4 startingMatrix = Matrix4x4.TRS(Vector3.Lerp(transform.position,targetTransform.position + offset, i * 0.1f),
		Quaternion.Lerp( transform.rotation, f, i* 0.1f),Vector3.one);
		
		Gizmos.matrix = startingMatrix;
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(Vector3.zero,new Vector3(bounds.x,bounds.y,1));
		}
		
		if(targetTransform != null)
		{
			Quaternion f = Quaternion.Euler(0,0,targetRotation);
			Matrix4x4 startingMatrix = Matrix4x4.TRS(targetTransform.position + offset,f,Vector3.one);
			
			Gizmos.matrix = startingMatrix;
			Gizmos.color = Color.magenta;
			Gizmos.DrawWireCube(Vector3.zero,new Vector3(bounds.x,bounds.y,1));
		}
		
		}

		Gizmos.matrix = temp;
	}
}
