/*
 * Gives a pressed look by shifting every child by offset while the button is held or forced down.
 * Held and forced states are tracked together, so overlapping a real press with ForcePress doesn't
 * stack the offset.
 */
using UnityEngine;

public class PushableButton : BetterMonoBehaviour<PushableButton> {

	public Vector3 offset;

	private Transform[] _transforms;
	/// <summary>
	/// Children are cached on first use, so children added later aren't shifted.
	/// </summary>
	private Transform[] transforms
	{
		get {
			if (_transforms == null) {
				// get children
				_transforms = new Transform[transform.childCount];
				for (int i=0;i<_transforms.Length;i++)
					_transforms[i]=transform.GetChild(i);
			}
			return _transforms;
		}
	}

	private bool forced, held;
	public void ForcePress(bool value)
	{
		// Only a change of forced state acts. While held, just the flag flips and the offset stays
		// in place.
		if (forced!=value) {
			forced = value;
			// A button held down already carries the offset.
			if (forced && !held)
			{
				foreach(var a in transforms)
					a.localPosition += offset;
			}
			else if (!held)
			{
				foreach(var a in transforms)
					a.localPosition -= offset;
			}
		}
	}

	public void OnPress(bool pressed)
	{
		held = pressed;
		// While forced, a press only records held, leaving the forced offset as it is.
		if (!forced) {
			if (pressed)
			{
				foreach(var a in transforms)
					a.localPosition += offset;
			}
			else
			{
				foreach(var a in transforms)
					a.localPosition -= offset;
			}
		}
	}
}
