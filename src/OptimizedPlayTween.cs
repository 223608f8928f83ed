using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays the specified tweens, waiting for the running ones to finish first.
/// </summary>
[ExecuteInEditMode]
public class OptimizedPlayTween : MonoBehaviour
{
	public AnimationOrTween.Direction playDirection = AnimationOrTween.Direction.Forward;
	public GameObject tweenTarget;
	public int tweenGroup = 0;
	public bool resetOnPlay = false;
	public bool resetIfDisabled = false;
	public AnimationOrTween.DisableCondition disableWhenFinished = AnimationOrTween.DisableCondition.DoNotDisable;
	public bool includeChildren = false;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	[HideInInspector][SerializeField] GameObject eventReceiver;
	[HideInInspector][SerializeField] string callWhenFinished;

	UITweener[] mTweens;
	List<UIPanel> mPanels;
	List<GameObject> mObjects;

	bool mStarted = false;
	/// <summary>
	/// Counts the tweens of tweenGroup started by the last play that have not yet finished.
	/// </summary>
	int mActive = 0;
	bool mActivated = false;


	public static OptimizedPlayTween current;
	
	public bool blockInteraction;
	UICamera cam;
	/// <summary>
	/// Returns the number of animations currently active.
	/// </summary>

	public int ActiveAnimations { get { return mActive; } }

	/// <summary>
	/// Returns whether there are any animations currently active.
	/// </summary>

	public bool IsPlaying { get { return mActive > 0; } }

	/// <summary>
	/// Drops the legacy event receiver if delegates are set and finds the UI camera.
	/// </summary>

	void Awake ()
	{
		if (eventReceiver != null && EventDelegate.IsValid(onFinished))
		{
			eventReceiver = null;
			callWhenFinished = null;
		}
		// Requires Camera.main to carry a UICamera.
		cam = Camera.main.GetComponent<UICamera>();
	}

	/// <summary>
	/// Start is called in the first frame, but after Awake.
	/// </summary>

	void Start ()
	{
		mStarted = true;
		if (tweenTarget == null) tweenTarget = gameObject;
	}
	
	/// <summary>
	/// Update is called once per frame.
	/// </summary>
	
	void Update ()
	{
		// Handle the NGUI-controlled active state
		if (disableWhenFinished != AnimationOrTween.DisableCondition.DoNotDisable && mTweens != null)
		{
			bool allFinished = true;
			bool properDirection = true;
			
			for (int i = 0, imax = mTweens.Length; i < imax; ++i)
			{
				UITweener tw = mTweens[i];
				
				if (tw.tweenGroup != tweenGroup) continue;
				
				if (tw.enabled)
				{
					allFinished = false;
					break;
				}
				
				// The target is turned off only if every group tween stopped in the
				// disableWhenFinished direction.
				if (tw.direction != (AnimationOrTween.Direction)disableWhenFinished)
				{
					properDirection = false;
				}
			}
			
			if (allFinished)
			{
				if (properDirection)
				{
					NGUITools.SetActive(tweenTarget, false);
				}
				// Clearing mTweens makes this check run once per play.
				mTweens = null;
			}
		}
		if (mTweens != null)
		{
			// A tween whose object was deactivated never fires onFinished, so it is counted
			// finished here. The loop runs backwards so RemoveAt is safe.
			for (int i=mObjects.Count-1;i>=0;i--)
			{
				if (!NGUITools.GetActive(mObjects[i]))
				{
					mObjects.RemoveAt(i);
					OnFinished();
				}
			}	
		}
	}

	/// <summary>
	/// Manually activate the tweening process, reversing it if necessary.
	/// </summary>
	public void Play (bool forward)	{
		StartCoroutine(_Play(forward));
	}

	private System.Collections.IEnumerator _Play(bool forward){
		// A new play waits for the running one instead of interrupting it.
		while (mActive > 0) {
			yield return new WaitForEndOfFrame();
		}
		// A mask of 0 blocks all UI events until the tweens finish.
		if (blockInteraction) cam.eventReceiverMask=0;
		mActive = 0;

		GameObject go = (tweenTarget == null) ? gameObject : tweenTarget;
		mTweens = includeChildren ? go.GetComponentsInChildren<UITweener>(true) : go.GetComponents<UITweener>();
		UIPanel[] ps = includeChildren ? go.GetComponentsInChildren<UIPanel>() : go.GetComponents<UIPanel>();
		mPanels = new List<UIPanel>();
		mObjects = new List<GameObject>();
		
		foreach (UIPanel p in ps)
		{
			// Static panels become dynamic while tweening, and are remembered so they can be
			// restored.
			if (p.widgetsAreStatic)
			{
				p.widgetsAreStatic = false;
				mPanels.Add(p);
			}
		}

		if (mTweens.Length > 0)
		{
			if (playDirection == AnimationOrTween.Direction.Reverse) forward = !forward;
			
			for (int i = 0, imax = mTweens.Length; i < imax; ++i)
			{
				UITweener tw = mTweens[i];
				
				if (tw.tweenGroup != tweenGroup) continue;
				
				mObjects.Add(tw.gameObject);
				tw.gameObject.SetActive(true);
				mActive++;
				
				if (playDirection == AnimationOrTween.Direction.Toggle)
				{
					// One-shot, so the handler drops off after firing and repeated plays do not
					// stack it.
					EventDelegate.Add(tw.onFinished, OnFinished, true);
					tw.Toggle();
				}
				else
				{
					if (resetOnPlay || (resetIfDisabled && !tw.enabled))
					{
						// Playing first sets the direction, so ResetToBeginning jumps to the
						// correct end.
						tw.Play(forward);
						tw.ResetToBeginning();
					}
					EventDelegate.Add(tw.onFinished, OnFinished, true);
					tw.Play(forward);
				}
			}
		}
	}

	/// <summary>
	/// Called when a tween finishes; notifies listeners once all of them are done.
	/// </summary>

	void OnFinished ()
	{
		// A finished tween's object is no longer watched, so turning it off later counts nothing.
		if (UITweener.current != null) mObjects.Remove(UITweener.current.gameObject);
		// current stops a listener's nested finish from firing onFinished again.
		if (--mActive == 0 && current == null)
		{
			current = this;
			EventDelegate.Execute(onFinished);

			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
				eventReceiver.SendMessage(callWhenFinished, SendMessageOptions.DontRequireReceiver);

			eventReceiver = null;
			current = null;
			// Restores the mask to layers 9, 10 and 11 only.
			if (blockInteraction) cam.eventReceiverMask = (1 << 9) | (1 << 10) | (1 << 11);
			StartCoroutine(_OnFinished());
		}
	}

	private System.Collections.IEnumerator _OnFinished()
	{
		float t = Time.timeSinceLevelLoad;
		while (Time.timeSinceLevelLoad - t < 0.1f)
		{
			// timeSinceLevelLoad restarts on level load, so the wait restarts instead of stalling.
			if (Time.timeSinceLevelLoad - t < 0f)
				t = Time.timeSinceLevelLoad;
			yield return new WaitForEndOfFrame();
		}
		// Panels go static again only if no new play started during the 0.1 s wait.
		if (mActive == 0)
		{
			foreach (UIPanel p in mPanels)
				p.widgetsAreStatic = true;
		}
	}
}
