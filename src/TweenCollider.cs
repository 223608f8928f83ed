/*
 * Enables the attached collider whenever the tween factor is above zero, and disables it at zero.
 */
using UnityEngine;

public class TweenCollider : UITweener
{
    private Collider component;

	void Awake ()
	{
        component = GetComponent<Collider>();
	}

	protected override void OnUpdate (float factor, bool isFinished)
	{
        if(component != null)
            component.enabled = factor > 0;
	}
}
