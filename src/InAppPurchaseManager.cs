/*
 * Looks up store prices for four credit packs, writes them onto the buy buttons of every credit
 * popup, and grants a once-a-day credit bonus checked against a server clock. Start fixes the
 * store backend, initialises it through InitPlugins and then fills prices through UpdateItemInfo.
 * On the Amazon path the refresh waits for itemDataRequestFinishedEvent, which stores the returned
 * items in amazonItems, sets amazonItemsAvailable and calls UpdateItemInfo itself. The daily bonus
 * runs as a separate coroutine started from Start.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;
using System;

public class InAppPurchaseManager : MonoBehaviour
{

    void OnInitSuccess()
    {
        Debug.Log("success");
    }

    void OnInitFailure(string message)
    {
        Debug.Log("failure " + message);
    }

    public enum Stores
    {
        GooglePlayAppStoreCombo,
        Amazon
    }

    private Stores usedStore;
    public Stores store{ get { return usedStore;} }

    /// <summary>
    /// The three id arrays share one order, and each buy button's sc_Button_BuyCredit.productIndex
    /// is an index into them, so reordering one array without the others puts the wrong price on a
    /// button.
    /// </summary>
    public static string[] androidSkus = new string[4] { "bonus_10000", "bonus_25000", "bonus_50000", "bonus_100000" };

    public static string[] iosProductIds = new string[] { "bonus_10000", "bonus_25000", "bonus_50000", "bonus_100000" };

    public static string[] amazonSkus = new string[] { "com.veltevio.SetteEMezzo.bonus_10000", "com.veltevio.SetteEMezzo.bonus_25000", "com.veltevio.SetteEMezzo.bonus_50000", "com.veltevio.SetteEMezzo.bonus_100000" };

    private readonly string key = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

    void Start()
    {
        // usedStore is private and assigned only here, so the store property reports this value
        // and the Amazon branches below run only if this line changes.
        usedStore = Stores.GooglePlayAppStoreCombo;

        Debug.Log("Unity - IAPManager: used store: " + usedStore);
        InitPlugins();

        if (usedStore != Stores.Amazon)
        {
            UpdateItemInfo();
        }

        StartCoroutine(CheckDailyBonus());
        
    }

    void Update()
    {
    }

    /// <summary>
    /// The Amazon events are static, so without removing these handlers they would keep calling
    /// into this component after it is destroyed.
    /// </summary>
    void OnDestroy()
    {
        // unsubscribe from events
        AmazonIAPManager.itemDataRequestFinishedEvent -= this.itemDataRequestFinishedEvent;
        AmazonIAPManager.itemDataRequestFailedEvent -= this.itemDataRequestFailedEvent;
    }

    #region Amazon Item Availability callbacks

    void itemDataRequestFailedEvent()
    {
        Debug.Log("AMAZONIAPTEST - itemDataRequestFailedEvent");
        // With the flag false, UpdateItemInfo leaves the Amazon buy buttons with whatever text and
        // state they already had.
        amazonItemsAvailable = false;
    }


    void itemDataRequestFinishedEvent(List<string> unavailableSkus, List<AmazonItem> availableItems)
    {
        Debug.Log("AMAZONIAPTEST - itemDataRequestFinishedEvent. unavailable skus: " + unavailableSkus.Count + ", avaiable items: " + availableItems.Count);
        amazonItemsAvailable = true;
        amazonItems = new List<AmazonItem>(availableItems);
        UpdateItemInfo();
    }
    #endregion 

    /// <summary>
    /// Each popup must hold Bottom/entry_BuyIn_1 up to entry_BuyIn_N, N being the SKU count, each
    /// with a button_buyIn child carrying UIButton, sc_Button_BuyCredit and a Label child with a
    /// UILabel; Transform.Find returns null for a missing child, so the lookup chain throws, while
    /// null array slots are skipped.
    /// </summary>
    public GameObject[] CreditBuyPopups;




    private void InitPlugins()
    {
        switch (usedStore)
        {
            case Stores.GooglePlayAppStoreCombo:
                IAP.init(key);
                    
                break;
            case Stores.Amazon:
                Debug.Log("AMAZONIAPTEST - Initialising Amazon IAP...");

                AmazonIAPManager.itemDataRequestFinishedEvent += itemDataRequestFinishedEvent;
                AmazonIAPManager.itemDataRequestFailedEvent += itemDataRequestFailedEvent;

                AmazonIAP.initiateItemDataRequest(amazonSkus);
                break;
        }
    }

    private bool amazonItemsAvailable = false;
    List<AmazonItem> amazonItems;
    /// <summary>
    /// For every popup and entry slot, finds the store product whose id matches the SKU at the
    /// button's productIndex and shows its price, or shows n.d. and disables the button when
    /// nothing matches.
    /// </summary>
    private void UpdateItemInfo()
    {
        switch(usedStore)
        {
            case Stores.GooglePlayAppStoreCombo:
                IAP.requestProductData(iosProductIds, androidSkus, (List<IAPProduct> productList) => 
                { 
                    // A null product list leaves every button unchanged; an empty one marks every
                    // button n.d. and disables it.
                    if(productList != null)
                    {
                        for (int i = 0; i < CreditBuyPopups.Length; i++)
                        {
                            for (int j = 0; j < androidSkus.Length; j++)
                            {
                                if (CreditBuyPopups[i] != null && CreditBuyPopups[i].gameObject != null)
                                {
                                    GameObject entry = CreditBuyPopups[i].transform.Find("Bottom").Find("entry_BuyIn_" + (j + 1)).gameObject;
                                    UIButton button = entry.transform.Find("button_buyIn").GetComponent<UIButton>();

                                    bool found = false;
                                    // p starts at -1 and is advanced before each comparison, so
                                    // when the loop ends with found true, p indexes the match;
                                    // with three products and a match at the second, p goes 0, 1
                                    // and stops at 1.
                                    int p = -1;
                                    while (!found && p < productList.Count - 1)
                                    {
                                        p++;
                                        // The SKU comes from the button's productIndex, not from
                                        // the slot number j, and ids are compared ignoring case.
                                        if (string.Equals(productList[p].productId,androidSkus[button.GetComponent<sc_Button_BuyCredit>().productIndex], System.StringComparison.OrdinalIgnoreCase))
                                        {
                                            found = true;
                                        }
                                    }
                                    if (found)
                                    {
                                        button.transform.Find("Label").GetComponent<UILabel>().text = productList[p].price;
                                        button.isEnabled = true;
                                    }
                                    else
                                    {
                                        button.transform.Find("Label").GetComponent<UILabel>().text = "n.d.";
                                        button.isEnabled = false;
                                    }
                                }
                            }
                        }
                    }
                });
                break;
            case Stores.Amazon:
                Debug.Log("AMAZONIAPTEST - available? " + amazonItemsAvailable);
                if(amazonItemsAvailable)
                {
                    Debug.Log("AMAZONIAPTEST - updating info....");

                    // aggiornare prezzi su Amazon
                    for (int i = 0; i < CreditBuyPopups.Length; i++)
                    {
                        for (int j = 0; j < amazonSkus.Length; j++)
                        {
                            if (CreditBuyPopups[i] != null && CreditBuyPopups[i].gameObject != null)
                            {
                                GameObject entry = CreditBuyPopups[i].transform.Find("Bottom").Find("entry_BuyIn_" + (j + 1)).gameObject;
                                UIButton button = entry.transform.Find("button_buyIn").GetComponent<UIButton>();

                                bool found = false;
                                int p = -1;
                                while (!found && p < amazonItems.Count - 1)
                                {
                                    p++;
                                    if (string.Equals(amazonItems[p].sku, amazonSkus[button.GetComponent<sc_Button_BuyCredit>().productIndex], System.StringComparison.OrdinalIgnoreCase))
                                    {
                                        found = true;
                                    }
                                }
                                if (found)
                                {
                                    button.transform.Find("Label").GetComponent<UILabel>().text = amazonItems[p].price;
                                    button.isEnabled = true;
                                }
                                else 
                                {
                                    button.transform.Find("Label").GetComponent<UILabel>().text = "n.d.";
                                    button.isEnabled = false;
                                }
                            }
                        }
                    }
                }
                break;
        }


    }

    private int DAILY_FREE_BONUS_CREDIT = 1000;


    /// <summary>
    /// Fetches the current time from a web endpoint and grants DAILY_FREE_BONUS_CREDIT when at
    /// least one day has passed by both the BetterPrefs record and a separate PlayerPrefs copy,
    /// then resets both. Nothing is granted when the request reports an error or the reply fails to
    /// parse.
    /// </summary>
    IEnumerator CheckDailyBonus()
    {
        WWW w = new WWW("http://veltevio.example/api/current_time.php");
        yield return w;
        DateTime currentTime = DateTime.Now;

        // The request counts as successful when error is null or holds the text null in any
        // casing.
        if (w.error == null || w.error.ToLowerInvariant().Equals("null"))
        {
            // The reply must match yyyy-MM-dd HH:mm:ss exactly; on success it replaces the device
            // time in currentTime.
            if (DateTime.TryParseExact(w.text, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out currentTime))
            {

                // If string is equal to null
                // default value will be set
                // aksing for a specific day
                // as "lastdailybonus"
                string lastBonusString = BetterPrefs.GetString(AppData.Prefs.LastDailyBonus, currentTime.ToString());
                // With no record the default is the server time just fetched, and writing it back
                // makes it the baseline, so the first run gives zero elapsed days and no bonus.
                BetterPrefs.SetString(AppData.Prefs.LastDailyBonus, lastBonusString, true);
                string lastBonusString_local = currentTime.ToString();
                // PlayerPrefs.GetString returns an empty string for a missing key, so the local
                // copy is seeded from the remote record the first time and read back afterwards.
                if( PlayerPrefs.GetString("lastBonusString_local") != null && PlayerPrefs.GetString("lastBonusString_local").Length > 0)
                {
                    lastBonusString_local = PlayerPrefs.GetString("lastBonusString_local");
                }
                else
                {
                    PlayerPrefs.SetString("lastBonusString_local", lastBonusString);
                    lastBonusString_local = lastBonusString;
                }
                Debug.Log("Last bonus string: " + lastBonusString);
                DateTime lastBonus = DateTime.Now;
                DateTime lastBonus_local = DateTime.Now;
                if (lastBonusString != string.Empty)
                {
                    lastBonus = System.Convert.ToDateTime(lastBonusString);
                }
                if (lastBonusString_local != string.Empty)
                {
                    lastBonus_local = System.Convert.ToDateTime(lastBonusString_local);
                }
                // A last bonus 30 hours before the server time gives 1.25 days and passes the
                // check below; 20 hours gives about 0.83 and no bonus.
                double days = (currentTime - lastBonus).TotalDays;
                double days_local = (currentTime - lastBonus_local).TotalDays;
                Debug.Log("Days remote: " + days);
                Debug.Log("Days local: " + days_local);

                // At least 1 day must have passed
                if (days >= 1 && days_local >= 1)
                {

                    int bonusCredit = DAILY_FREE_BONUS_CREDIT;
                    // With no stored credit the balance starts from 10000, so the bonus brings it
                    // to 11000.
                    int currentCredit = BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000);

                    BetterPrefs.SetInt(AppData.Prefs.Credit_Normal, currentCredit + bonusCredit, true);
                    // Both records move to the server time, so the next bonus needs another full
                    // day by either count.
                    BetterPrefs.SetString(AppData.Prefs.LastDailyBonus, currentTime.ToString(), true);
                    PlayerPrefs.SetString("lastBonusString_local", currentTime.ToString());

                    UIManager.ShowToast("Credito bonus: +" + bonusCredit + '€');
                }
            }
            else
            {
                // An unparseable reply logs an error and ends the coroutine without touching any
                // stored value.
                Debug.LogError("Invalid date format");
                yield break;
            }
        }
    }
}
