/*
 * Small extension helpers for Unity vectors, lists, SimpleJSON arrays, plain arrays, transforms
 * and sprites. The lookups are linear scans that stop at the first match. The transform setters
 * each change one axis of a position or Euler rotation. They fill a single shared static vector
 * with the new axis plus the two current axes, then assign it back in one write.
 */
using UnityEngine;
using System.Collections.Generic;
using SimpleJSON;

namespace Daltebex {
	public static class Extensions {
		/// <summary>
		/// Scratch vector shared by every setter below; each setter overwrites all three components
		/// before assigning it, so its starting value of one never reaches a transform.
		/// </summary>
		private static Vector3 __t = Vector3.one;
		/// <summary>
		/// True only when all three components pass Mathf.Approximately, so one differing axis
		/// makes the whole result false.
		/// </summary>
		public static bool Approximately(this Vector3 a , Vector3 b) {
			return Mathf.Approximately(a.x , b.x) && Mathf.Approximately(a.y , b.y) && Mathf.Approximately(a.z , b.z);
		}
		/// <summary>
		/// Uses the list's own Contains equality; on a duplicate the list is left unchanged and
		/// false is returned.
		/// </summary>
		public static bool AddOnce<T>(this List<T> list , T value) {
			if (list.Contains(value))
				return false;
			list.Add(value);
			return true;
		}
		/// <summary>
		/// Stops at the first item equal under SimpleJSON's == operator; an empty array returns
		/// false.
		/// </summary>
		public static bool Contains(this JSONArray jsonArray , JSONNode value) {
			foreach(JSONNode item in jsonArray) {
				if(item == value)
					return true;
			}
			return false;
		}
		/// <summary>
		/// Compares each node's Value string against the given text.
		/// </summary>
		public static bool Contains(this JSONArray jsonArray , string value) {
			foreach(JSONNode item in jsonArray) {
				if(item.Value.Equals(value))
					return true;
			}
			return false;
		}
		/// <summary>
		/// Relies on each element's Equals, scanning in order until the first match.
		/// </summary>
		public static bool Contains<T>(this T[] array , T value) {
			foreach(T item in array) {
				if(item.Equals(value))
					return true;
			}
			return false;
		}
		/// <summary>
		/// Returns the first transform whose name matches exactly and case-sensitively, or null
		/// when none does.
		/// </summary>
		public static Transform FindInArray(this Transform[] array, string name) {
			foreach(Transform t in array) {
				if(t.name.Equals(name))
					return t;
			}
			return null;
		}
		/// <summary>
		/// Changes only world X, for example position (1,2,3) with x 5 becomes (5,2,3).
		/// </summary>
		public static void SetPositionX(this Transform t , float x) {
			__t.x = x;
			__t.y = t.position.y;
			__t.z = t.position.z;
			t.position = __t;
		}
		public static void SetPositionY(this Transform t , float y) {
			__t.x = t.position.x;
			__t.y = y;
			__t.z = t.position.z;
			t.position = __t;
		}
		public static void SetPositionZ(this Transform t , float z) {
			__t.x = t.position.x;
			__t.y = t.position.y;
			__t.z = z;
			t.position = __t;
		}
		public static void SetLocalPositionX(this Transform t , float x) {
			__t.x = x;
			__t.y = t.localPosition.y;
			__t.z = t.localPosition.z;
			t.localPosition = __t;
		}
		public static void SetLocalPositionY(this Transform t , float y) {
			__t.x = t.localPosition.x;
			__t.y = y;
			__t.z = t.localPosition.z;
			t.localPosition = __t;
		}
		public static void SetLocalPositionZ(this Transform t , float z) {
			__t.x = t.localPosition.x;
			__t.y = t.localPosition.y;
			__t.z = z;
			t.localPosition = __t;
		}
		/// <summary>
		/// Rotation setters read the other two axes back from Euler angles, which Unity reports in
		/// the 0 to 360 range, so those axes can differ numerically from the values originally set.
		/// </summary>
		public static void SetRotationX(this Transform t , float x) {
			__t.x = x;
			__t.y = t.eulerAngles.y;
			__t.z = t.eulerAngles.z;
			t.eulerAngles = __t;
		}
		public static void SetRotationY(this Transform t , float y) {
			__t.x = t.eulerAngles.x;
			__t.y = y;
			__t.z = t.eulerAngles.z;
			t.eulerAngles = __t;
		}
		public static void SetRotationZ(this Transform t , float z) {
			__t.x = t.eulerAngles.x;
			__t.y = t.eulerAngles.y;
			__t.z = z;
			t.eulerAngles = __t;
		}
		public static void SetLocalRotationX(this Transform t , float x) {
			__t.x = x;
			__t.y = t.localEulerAngles.y;
			__t.z = t.localEulerAngles.z;
			t.localEulerAngles = __t;
		}
		public static void SetLocalRotationY(this Transform t , float y) {
			__t.x = t.localEulerAngles.x;
			__t.y = y;
			__t.z = t.localEulerAngles.z;
			t.localEulerAngles = __t;
		}
		public static void SetLocalRotationZ(this Transform t , float z) {
			__t.x = t.localEulerAngles.x;
			__t.y = t.localEulerAngles.y;
			__t.z = z;
			t.localEulerAngles = __t;
		}
		/// <summary>
		/// Returns the first sprite with an exactly matching name, or null.
		/// </summary>
		public static Sprite Find(this Sprite[] sprite , string name) {
			foreach(Sprite s in sprite) {
				if(s.name.Equals(name))
					return s;
			}
			return null;
		}
	}
}
