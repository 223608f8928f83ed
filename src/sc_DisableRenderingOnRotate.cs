/*
 * Hides a sprite briefly whenever the manager switches between portrait and landscape. Update
 * spots the mode change, and a coroutine re-enables the renderer at the end of that frame.
 */
using UnityEngine;
using System.Collections;

public class sc_DisableRenderingOnRotate : MonoBehaviour {

	public sc_ScreenResManager screenResManager;
	public SpriteRenderer spriteRenderer;
	private sc_ScreenResManager.ScreenMode lastMode;
	
	void Start () {
		lastMode = screenResManager.currentMode;
	
	}
	
	void Update () {
		if(screenResManager.currentMode != lastMode)
		{
			spriteRenderer.enabled = false;
			StartCoroutine(_DelayedEnable());
			lastMode = screenResManager.currentMode;
		}
	}
	
	IEnumerator _DelayedEnable()
	{
		for(int i=0; i<1; i++)
		{
			yield return new WaitForEndOfFrame();
		}
		spriteRenderer.enabled = true;
	}
	
}
