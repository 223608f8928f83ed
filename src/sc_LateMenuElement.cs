/*
 * Loads a menu element's content into the live main menu once the UI root exists. On the first
 * Update that finds "UI Root", the first child of the portrait panel moves under the main menu
 * nodes. So does the first child of the landscape panel that matches the Landscape node's tag.
 * Their local transforms are restored, then the component disables itself and starts
 * _FinalizeLoad. That coroutine plays one position tween per moved object and blocks UI input.
 * OnAnimationFinished unblocks input and destroys this object once every started tween has ended.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class sc_LateMenuElement : MonoBehaviour
{
		/// <summary>
		/// Shared across all instances: it rises with each tween started and falls as each one
		/// finishes.
		/// </summary>
		public static int ActiveLateAnimations = 0;

		public enum MenuElement
		{
				Statistics, Achievements, Leaderboards, Settings, Info
		}

		public MenuElement menuElement;
	
		public UIPanel portraitPanel;
		public UIPanel landscapePanel_standard;
		public UIPanel landscapePanel_4_3;

		UICamera uiCamera;

		TweenPosition startedAnimation;
		int startedAnimations;

		/// <summary>
		/// Filled in Update before the coroutine reads it, in the same order as the three panels.
		/// </summary>
		List<Transform> objs = new List<Transform> ();

		// Use this for initialization
		void Start ()
		{

		}
	
		// Update is called once per frame
		void Update ()
		{
				// Polls each frame until the UI root exists, since Find returns null before then.
				if (GameObject.Find ("UI Root") != null) {
						bool TEMP = false;

						if (uiCamera == null)
								uiCamera = GameObject.Find ("UI Root").transform.Find ("Camera").GetComponent<UICamera> ();

						if (!TEMP) {
								Debug.Log ("Loading late menu: " + menuElement);
								GameObject uiRoot = GameObject.Find ("UI Root");

								// The children are captured before reparenting. Setting
								// Transform.parent keeps world position, so the loop below
								// restores each original local position, scale and rotation under
								// the new parent.
								objs = new List<Transform> ();

								objs.Add (portraitPanel.transform.GetChild (0));
								objs.Add (landscapePanel_standard.transform.GetChild (0));
								objs.Add (landscapePanel_4_3.transform.GetChild (0));

								List<Vector3> itialLocPos = new List<Vector3> ();

								itialLocPos.Add (portraitPanel.transform.GetChild (0).localPosition);
								itialLocPos.Add (landscapePanel_standard.transform.GetChild (0).localPosition);
								itialLocPos.Add (landscapePanel_4_3.transform.GetChild (0).localPosition);

								portraitPanel.transform.GetChild (0).transform.parent = uiRoot.transform.Find ("UI").Find ("Portrait").Find ("Main Menu").transform;
					
								// Tag 16_9 uses the standard landscape panel and 4_3 the other
								// one; the unused panel is deactivated along with its child. With
								// neither tag, only the portrait child moves.
								if (uiRoot.transform.Find ("UI").Find ("Landscape").CompareTag ("16_9")) {
										landscapePanel_standard.transform.GetChild (0).transform.parent = uiRoot.transform.Find ("UI").Find ("Landscape").Find ("Main Menu").transform;
										landscapePanel_4_3.gameObject.SetActive (false);
								} else if (uiRoot.transform.Find ("UI").Find ("Landscape").CompareTag ("4_3")) {
										landscapePanel_4_3.transform.GetChild (0).transform.parent = uiRoot.transform.Find ("UI").Find ("Landscape").Find ("Main Menu").transform;
										landscapePanel_standard.gameObject.SetActive (false);
								}

								for (int i = 0; i < objs.Count; i++) {
										objs [i].localPosition = itialLocPos [i];
										objs [i].localScale = Vector3.one;
										objs [i].localRotation = Quaternion.identity;
								}
						}

						StartCoroutine (_FinalizeLoad ());

						// Disabling stops Update, so the move happens only once.
						enabled = false;
				}
		}

		IEnumerator _FinalizeLoad ()
		{
				// Waits for nine end-of-frame points before starting the tweens.
				for(int i = 0 ; i < 9 ; i++)
					yield return new WaitForEndOfFrame();

				for (int i = 0; i < objs.Count; i++) {
					

						// A copy left on the hidden panel never plays, so it is not started.
						if (objs [i].gameObject.activeInHierarchy && objs [i].GetComponent<TweenPosition> () != null) {
								// Each element plays the tween in its own group. An object with no
								// tween in that group plays nothing.
								int targetAnimationGroup = 100;
								switch (menuElement) {
								case MenuElement.Achievements:
										targetAnimationGroup = 107;
										break;
								case MenuElement.Info:
										targetAnimationGroup = 109;
										break;
								case MenuElement.Leaderboards:
										targetAnimationGroup = 108;
										break;
								case MenuElement.Settings:
										targetAnimationGroup = 103;
										break;
								case MenuElement.Statistics:
										targetAnimationGroup = 106;
										break;
								}

								TweenPosition[] anims = objs [i].GetComponents<TweenPosition> ();
								foreach (var anim in anims) {
										if(anim.tweenGroup == targetAnimationGroup)
										{
												// Input is blocked while the tweens play and
												// restored when the last one finishes.
												uiCamera.eventReceiverMask = ((LayerMask)0);
												startedAnimation = anim;
												// Registered as one-shot. Only the first tween of
												// the group on each object is played.
												EventDelegate.Add (anim.onFinished, OnAnimationFinished, true);
												anim.Play();
												ActiveLateAnimations++;
												startedAnimations++;
												break;
										}
								}
								
						}
				}
		}

		void OnAnimationFinished ()
		{
				ActiveLateAnimations--;
				// Only the last tween to finish restores the input mask and destroys this object;
				// earlier ones only lower the counts.
				if (--startedAnimations > 0)
						return;
				uiCamera.eventReceiverMask = 3584;
				EventDelegate.Remove (startedAnimation.onFinished, OnAnimationFinished);
				Destroy (this.gameObject);
		}
}
