/*
 * Drives a carousel for picking the table background, shared between the main menu and the table
 * page through the static selectedTableName. Start waits about 0.1 s, centers on the saved table
 * and only then hooks Selected. Selected restyles every tableBackground sprite, recenters the
 * linked carousels and, outside a loaded game, saves the choice. Once a game is loaded, Update
 * keeps snapping the carousel back to selectedTableName while the pointer is released. Child names
 * "0" to "3" map to the four table sprite names through the two static converters.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class TableSelection : MonoBehaviour {

    /// <summary>
    /// Shared by all instances; an empty value means it has not yet been read from preferences,
    /// with "table_green" as the fallback.
    /// </summary>
    public static string selectedTableName = string.Empty;

    public UICenterOnChild centerOnChild;
    public List<UICenterOnChild> centersOnChild;
    public UISprite[] tableBackground;
    private Transform myT;
    private ScreenHelper.ScreenOrientation myOrientation;
    private Page myPage;
    private bool firstUpdate = true;
    public bool overrideOrientationManagement = false;
    private ScreenHelper.ScreenOrientation lastOrientation;
    private int updateCount = 0;

    private void Awake()
    {
        this.myT = transform;
        // Orientation comes from the object's layer unless the object is on the UI layer; in that
        // case the great-grandparent's name decides.
        if (gameObject.layer != LayerMask.NameToLayer("UI"))
            myOrientation = OrientationManager.GetOrientationFromLayer(gameObject.layer).Equals(UIElements.Portrait) ? ScreenHelper.ScreenOrientation.Portrait : ScreenHelper.ScreenOrientation.Landscape;
        else if(transform.parent.parent.parent.name.Contains("landscape"))
            myOrientation = ScreenHelper.ScreenOrientation.Landscape;
        else
            myOrientation = ScreenHelper.ScreenOrientation.Portrait;
        myPage = gameObject.tag.Equals("MainMenu") ? Page.MainMenu : Page.Table;
        if (selectedTableName == string.Empty)
            selectedTableName = BetterPrefs.GetString(AppData.Prefs.Table, "table_green");
    }

    void OnEnable()
    {
        if (selectedTableName == string.Empty)
            selectedTableName = BetterPrefs.GetString(AppData.Prefs.Table, "table_green");
        updateCount = 0;
    }

    void OnDisable()
    {
        updateCount = 0;
    }

    IEnumerator Start()
    {
        // Detached first so the startup centering below cannot reach Selected.
        centerOnChild.onCenter -= Selected;
        float t = Time.timeSinceLevelLoad;
        while (Time.timeSinceLevelLoad - t < 0.1f && !overrideOrientationManagement)
        {
            yield return new WaitForEndOfFrame();
        }

        // Runs once: the first finished centering clears onFinished and only then subscribes
        // Selected, so the startup CenterOn is not recorded as a user choice.
        centerOnChild.onFinished += () =>
        {
            centerOnChild.onFinished = null;
            centerOnChild.onCenter += Selected;
        };
        if(!UIManager.gameLoaded)
            centerOnChild.CenterOn(myT.Find(TransformNameFromTable(BetterPrefs.GetString(AppData.Prefs.Table, "table_green"))));
        // Children "0" to "3" must exist and each must have a sprite as its first child, or these
        // lookups throw.
        transform.FindChild("0").GetChild(0).GetComponent<UISprite>().color = ColorDictionary.TABLE_COLOR_GREEN;
        transform.FindChild("1").GetChild(0).GetComponent<UISprite>().color = ColorDictionary.TABLE_COLOR_BLUE;
        transform.FindChild("2").GetChild(0).GetComponent<UISprite>().color = ColorDictionary.TABLE_COLOR_PURPLE;
        transform.FindChild("3").GetChild(0).GetComponent<UISprite>().color = ColorDictionary.TABLE_COLOR_RED;
    }

    public void CenterOnSelectedInOptions()
    {
        centerOnChild.CenterOn(myT.Find(TransformNameFromTable(selectedTableName)));
    }

    private void Update()
    {
        // While a game is loaded and mouse button 0 is not held, recentering every frame pulls the
        // carousel back to the stored selection.
        if(UIManager.gameLoaded && !Input.GetMouseButton(0))
        {
            CenterOnSelectedInOptions();
        }
        firstUpdate = false;
        // Counted since the last enable; Selected records a choice only after more than ten
        // updates, so centering right after enabling is not saved.
        updateCount++;
    }

	private void Selected(GameObject obj)
    {
        // && binds tighter than ||, so this reads as (matching orientation and matching page) or a
        // loaded game.
        if(OrientationManager.CurrentOrientation == myOrientation && UIManager.CurrentPage == myPage || UIManager.gameLoaded)
        {
            int value = -1;
            int.TryParse(obj.name, out value);
            if (value >= 0)
            {
                for (int i = 0; i < tableBackground.Length; i++)
                {
                    tableBackground[i].spriteName = TableFromTransformName(obj.name);
                }

                foreach (var centerChild in centersOnChild)
                {
                    if (centerChild != null)
                        centerChild.CenterOn(centerChild.transform.Find(obj.name));
                }

                if (!UIManager.gameLoaded)
                {
                    if (updateCount > 10)
                    {
                        BetterPrefs.SetString(AppData.Prefs.Table, TableFromTransformName(obj.name), true);
                        selectedTableName = TableFromTransformName(obj.name);
                        if (GoogleAnalyticsV3.instance != null)
                            GoogleAnalyticsV3.instance.LogEvent("Settings", "Table", TableFromTransformName(obj.name), 0);
                    }
                }
                else
                {
                    // In a loaded game the choice is kept only in memory; it is not written to
                    // preferences or logged.
                    if (updateCount > 10)
                        selectedTableName = TableFromTransformName(obj.name);
                }
            }
        }
    }

    /// <summary>
    /// Unknown names fall back to "0", and the two converters mirror each other: "table_red" gives
    /// "3", and "3" gives "table_red".
    /// </summary>
    public static string TransformNameFromTable(string table)
    {
        switch(table)
        {
            case "table_green":
                return "0";
            case "table_blue":
                return "1";
            case "table_purple":
                return "2";
            case "table_red":
                return "3";
            default:
                return "0";
        }
    }

    public static string TableFromTransformName(string transformName)
    {
        switch (transformName)
        {
            case "0":
                return "table_green";
            case "1":
                return "table_blue";
            case "2":
                return "table_purple";
            case "3":
                return "table_red";
            default:
                return "table_green";
        }
    }

}
