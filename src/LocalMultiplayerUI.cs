/*
 * Lobby panels for local multiplayer. Each instance joins a shared static list, and ShowMain and
 * ShowHost play a menu tween and then switch every instance between its main and host panel.
 * Redraws are not done on the spot: the manager and these methods set updateUI, and a half-second
 * repeating UpdateUI redraws the device slots from LocalMultiplayerManager.connectedDevices. Slot
 * 0 is shown as the local player, and Play is enabled from two devices on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only the device name is kept; devices are added, matched and removed by name.
/// </summary>
public class MyBluetoothDevice
{
	public string name;

	public MyBluetoothDevice(string name)
	{
		this.name = name;
	}
}

public class LocalMultiplayerUI : MonoBehaviour
{
	public GameObject main;
	public GameObject host;

	public GameObject[] connectedItems;
	UILabel[] connectedLabels;

	public UIButton playButton;

	/// <summary>
	/// Created by the first Awake; Instances[0] stands for the state of every panel in ShowMain,
	/// ShowHost and UpdateUI.
	/// </summary>
	public static List<LocalMultiplayerUI> Instances = null;

	[NonSerialized]
	public bool updateUI;

	void Awake()
	{
		if (LocalMultiplayerUI.Instances == null)
		{
			LocalMultiplayerUI.Instances = new List<LocalMultiplayerUI>();
		}
		LocalMultiplayerUI.Instances.Add(this);

		// Each slot's label is the UILabel on the first child of its item, cached once here.
		connectedLabels = new UILabel[connectedItems.Length];
		for (int i = 0; i < connectedLabels.Length; i++)
		{
			connectedLabels[i] = connectedItems[i].transform.GetChild(0).GetComponent<UILabel>();
		}

		// Polls every half second; UpdateUI redraws only when updateUI has been set.
		InvokeRepeating("UpdateUI", 0.5f, 0.5f);
	}

	/// <summary>
	/// Does nothing if the main panel is already showing. Play is disabled during the switch, and a
	/// host leaving the host panel ends its session.
	/// </summary>
	public static void ShowMain()
	{
		if (!LocalMultiplayerUI.Instances[0].main.activeSelf)
		{
			UIManager.Instance.StartCoroutine(_ShowMain());
		}
	}

	static IEnumerator _ShowMain()
	{
		foreach (LocalMultiplayerUI ui in LocalMultiplayerUI.Instances)
		{
			ui.playButton.isEnabled = false;
		}

		UIElements.MainMenuTween.tweenGroup = 7601;
		UIElements.MainMenuTween.Play(true);
		float t = Time.timeSinceLevelLoad;
		while (Time.timeSinceLevelLoad - t < 0.2f)
		{
			yield return 0;
		}
		if (LocalMultiplayerManager.ImHost)
		{
			LocalMultiplayerManager.End();
		}

		foreach (LocalMultiplayerUI ui in LocalMultiplayerUI.Instances)
		{
			ui.updateUI = true;
		}

		foreach (LocalMultiplayerUI ui in LocalMultiplayerUI.Instances)
		{
			ui.host.SetActive(false);
			ui.main.SetActive(true);
		}
	}

	void OnDestroy()
	{
		LocalMultiplayerUI.Instances.Remove(this);
	}

	/// <summary>
	/// Runs only while the main panel is showing; Play stays disabled until UpdateUI, flagged at
	/// the end of the switch, re-enables it.
	/// </summary>
	public static void ShowHost()
	{
		if (LocalMultiplayerUI.Instances[0].main.activeSelf)
		{
			UIManager.Instance.StartCoroutine(_ShowHost());
		}
	}

	static IEnumerator _ShowHost()
	{
		foreach (LocalMultiplayerUI ui in LocalMultiplayerUI.Instances)
		{
			ui.playButton.isEnabled = false;
		}

		UIElements.MainMenuTween.tweenGroup = 7600;
		UIElements.MainMenuTween.Play(true);
		float t = Time.timeSinceLevelLoad;
		while (Time.timeSinceLevelLoad - t < 0.3f)
		{
			yield return new WaitForEndOfFrame();
		}

		foreach (LocalMultiplayerUI ui in LocalMultiplayerUI.Instances)
		{
			ui.updateUI = true;
		}

		foreach (LocalMultiplayerUI ui in LocalMultiplayerUI.Instances)
		{
			ui.host.SetActive(true);
			ui.main.SetActive(false);
		}
	}

	/// <summary>
	/// Clears the flag first, so each request produces one redraw. For example, with 3 devices and
	/// 4 slots, slots 0 to 2 show "TU" and the two client names, slot 3 is hidden, and Play is
	/// enabled.
	/// </summary>
	void UpdateUI()
	{
		if (updateUI)
		{
			updateUI = false;

			if (LocalMultiplayerUI.Instances[0].host.activeSelf)
			{
				for (int i = 0; i < connectedItems.Length; i++)
				{
					if (i < LocalMultiplayerManager.Instance.connectedDevices.Count)
					{
						connectedItems[i].SetActive(true);
						if (i == 0)
						{
							connectedLabels[i].text = "TU";
						}
						else
						{
							connectedLabels[i].text = LocalMultiplayerManager.Instance.connectedDevices[i].name;
						}
					}
					else
					{
						connectedItems[i].SetActive(false);
					}
				}

				// Play is enabled with at least two devices, meaning the host plus one client.
				playButton.isEnabled = (LocalMultiplayerManager.ConnectedPlayers >= 2);
			}
			else
			{
				// Outside the host panel, every slot is hidden and Play stays disabled.
				for (int i = 0; i < connectedItems.Length; i++)
				{
					connectedItems[i].SetActive(false);
				}

				playButton.isEnabled = false;
			}
		}
	}
}
