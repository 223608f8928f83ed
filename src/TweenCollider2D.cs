/*
 * Enables the attached 2D collider while the tween factor is above zero; a missing collider is
 * ignored.
 */
using UnityEngine;

public class TweenCollider2D : UITweener
{
    private Collider2D component;

	void Awake ()
	{
        component = GetComponent<Collider2D>();
	}

	protected override void OnUpdate (float factor, bool isFinished)
	{
        if(component != null)
            component.enabled = factor > 0;
	}
}
