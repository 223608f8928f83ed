using UnityEngine;
using BelbeRio.DataTypes;

/// <summary>
/// On click, sends the message named by methodName to the UIManager instance, if one exists.
/// </summary>
public class sc_button_CallUIManagerMethod : MonoBehaviour
{
		public string methodName;

		// Use this for initialization
		void Start ()
		{
		}

		void OnClick ()
		{
				if (UIManager.Instance != null)
						UIManager.Instance.SendMessage (methodName);
		}
}
