/*
 * Shows every achievement as a grid element, reading progress, visibility, texts and sprites from
 * AchievementsManager. Elements are indexed by the number in their name, which matches the
 * achievement's enum value. UpdateOrder renames them so that locked ones sort after unlocked ones
 * and repositions the grid. Reset puts every bar in its resting state, and Fill sets the texts and
 * animates each bar up to its stored progress.
 */
using UnityEngine;
using System.Collections;

public class AchievementsUI : MonoBehaviour {

	public Color LockedColor;
	public Color NormalColor;
	public Color CompletedColor;
	public Color PercentColor;

	public UIGrid grid;
	private Transform gridT;

	private Transform[] elements;

	public UIScrollView scrollview;

	void Awake()
	{
		gridT = grid.transform;
		elements = new Transform[gridT.childCount];

		for (int i = 0; i < elements.Length; i++) 
		{
			Transform t = gridT.GetChild(i);
			// The name minus its first character is the index, so "0012" and "1012" both map to
			// element 12; the names must parse and cover 0 to childCount-1 exactly.
			elements[int.Parse(t.name.Substring(1))] = t;
		}
	}

	// Use this for initialization
	void Start () {
		Reset();
	}

	public void UpdateOrder()
	{
		for (int i = 0; i < elements.Length; i++) 
		{
			UpdateName(i);
		}

		// The handler replaces any earlier one, so repeated calls keep one ResetPosition callback
		// on the grid.
		grid.onReposition = delegate {
			scrollview.ResetPosition();
		};

		grid.Reposition();
	}

	void UpdateName(int i)
	{
		AchievementsManager.Achievement a = (AchievementsManager.Achievement)i;

		// Unlocked achievement 7 becomes "0007" and locked becomes "1007", so by name unlocked
		// ones come first, and Substring(1) in Awake still yields 7.
		elements[i].name = AchievementsManager.IsVisible(a) ? i.ToString("0000") : "1" + i.ToString("000");
	}

	public void Fill()
	{
		for (int i = 0; i < elements.Length; i++) 
		{
			float v = AchievementsManager.Progress[(AchievementsManager.Achievement)i];
			
			Transform t;

			string tit = string.Empty;
			string desc = string.Empty;
			string spr = string.Empty;
			string icTxt = string.Empty;

			AchievementsManager.GetAchievementDescription((AchievementsManager.Achievement)i, out tit, out desc);
			spr = AchievementsManager.GetAchievementSpriteName((AchievementsManager.Achievement)i, out icTxt);

			t = elements[i].Find("Description");
			t.gameObject.GetComponent<UILabel>().text = desc;

			t = elements[i].Find("Title");
			t.gameObject.GetComponent<UILabel>().text = tit;

			t = elements[i].Find("Progress");
			
			if(AchievementsManager.IsVisible((AchievementsManager.Achievement)i))
			{
				elements[i].Find("Icon").GetComponent<UISprite>().color = Color.white;
			}
			else
			{
				elements[i].Find("Icon").GetComponent<UISprite>().color = LockedColor;
			}

			elements[i].Find("Icon").GetComponent<UISprite>().spriteName = spr;

			if(elements[i].Find("Icon").Find("icon_text") != null)
			{
				elements[i].Find("Icon").Find("icon_text").GetComponent<UILabel>().text = icTxt;
			}

			// Incomplete bars animate from 0 to their value, and completed ones switch straight to
			// the finished look.
			if(v < 1f)
			{
				StartCoroutine(_Fill(t, v));
			}
			else
			{
				UISprite sp = t.GetComponent<UISprite>();
				UILabel label = t.Find("Percent").GetComponent<UILabel>();

				sp.fillAmount = 1f;
				sp.spriteName = "caricamento_completo";
				label.text = "100%";
				label.color = Color.white;

				elements[i].Find("Back").GetComponent<UISprite>().color = CompletedColor;
			}
		}
	}

	IEnumerator _Fill(Transform t, float value)
	{
		float v = 0f;
		UISprite s = t.GetComponent<UISprite>();
		UILabel label = t.Find("Percent").GetComponent<UILabel>();

		// Fills in about ten frames, so 0.35 gives steps of 0.035. Small values use a floor of
		// 0.01, so 0.05 takes 5 frames, and 0 does not loop at all.
		float step = value / 10f;

		if(step < 0.01)
			step = 0.01f;

		while(v < value)
		{
			if(v + step < value)
			{
				v += step;
			}
			else
			{
				v = value;
			}

			label.text = Mathf.RoundToInt(v*100f).ToString() + "%";
			s.fillAmount = v;

			yield return 0;
		}
	}

	public void Reset()
	{
		for (int i = 0; i < elements.Length; i++) 
		{
			float v = AchievementsManager.Progress[(AchievementsManager.Achievement)i];

			Transform t = elements[i].Find("Progress");

			if(AchievementsManager.IsVisible((AchievementsManager.Achievement)i))
			{
				elements[i].Find("Icon").GetComponent<UISprite>().color = Color.white;
			}
			else
			{
				elements[i].Find("Icon").GetComponent<UISprite>().color = LockedColor;
			}

			UISprite sp = t.GetComponent<UISprite>();
			sp.fillAmount = 0f;
			sp.spriteName = "caricamento";
			UILabel label = t.Find("Percent").GetComponent<UILabel>();
			label.text = "0%";
			label.color = PercentColor;

			elements[i].Find("Back").GetComponent<UISprite>().color = NormalColor;

			// Completed achievements show the full bar already here, so only incomplete ones start
			// empty.
			if(v >= 1f)
			{
				sp.fillAmount = 1f;
				sp.spriteName = "caricamento_completo";
				label.text = "100%";
				label.color = Color.white;

				elements[i].Find("Back").GetComponent<UISprite>().color = CompletedColor;
			}
		}

		scrollview.ResetPosition();
	}
}
