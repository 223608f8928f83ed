using UnityEngine;
using System;

/// <summary>
/// Button that will give to the player the amount of money in the ascociated product
/// </summary>
public class sc_Button_BuyCredit : MonoBehaviour {

    public int productIndex; //Index in product list of the IAP controller

    public InAppPurchaseManager purchaseManager;        //Reference to the IAP manager

    public AchievementsManager achievementsManager;     //Reference to the achievements manager

    static bool amazonEventsRegistered = false;

    void Start() {
    }

    /// <summary>
    /// On a button click, invoke the IAP manager to buy
    /// </summary>
    void OnClick() {
        // Credit is only added inside the success callback, never up front.
        if (purchaseManager.store == InAppPurchaseManager.Stores.GooglePlayAppStoreCombo) {
            //Invoke the buy with id in operation
            string sku = InAppPurchaseManager.androidSkus[productIndex];
            IAP.purchaseConsumableProduct(sku,
                new System.Action<bool, string>((didSucceed, error) => {
                    Debug.Log("purchasing product " + sku + " result: " + didSucceed);

                    if (!didSucceed) {
                        Debug.Log("purchase error: " + error);
                    }
                    else {
                        //Add the amount in the product id to the credit
                        int amountToAdd = Convert.ToInt32(InAppPurchaseManager.androidSkus[productIndex].Split('_')[1]);
                        // The amount is the number after the first underscore of the SKU, e.g.
                        // "x_5000" adds 5000. A non-numeric part throws. The same total is stored
                        // and sent.
                        int credit = BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000);
                        BetterPrefs.SetInt(AppData.Prefs.Credit_Normal, credit + amountToAdd, true);
                        App42Manager.SendSingleStatToStorage(AppData.Prefs.Credit_Normal, credit + amountToAdd);

                        if (achievementsManager != null) {
                            achievementsManager.UpdateProgressables();
                        }
                    }
                }));
        }
        else if (purchaseManager.store == InAppPurchaseManager.Stores.Amazon) {
            // The flag is static, so handlers are attached once per process and stay bound to the
            // first instance that clicked. Its achievementsManager is the one that gets updated.
            if(!amazonEventsRegistered) {
                AmazonIAPManager.purchaseFailedEvent += purchaseFailedEvent;
                AmazonIAPManager.purchaseSuccessfulEvent += purchaseSuccessfulEvent;
                amazonEventsRegistered = true;
            }
            string amazonSku = InAppPurchaseManager.amazonSkus[productIndex];
            // Credit is added only in purchaseSuccessfulEvent.
            AmazonIAP.initiatePurchaseRequest(amazonSku);
        }
    }

    void purchaseFailedEvent(string reason) {
        Debug.Log("purchaseFailedEvent: " + reason);
    }

    void purchaseSuccessfulEvent(AmazonReceipt receipt) {
        Debug.Log("purchaseSuccessfulEvent: " + receipt);
        //..credit up stuff
        int amountToAdd = Convert.ToInt32(receipt.sku.Split('_')[1]);
        int credit = BetterPrefs.GetInt(AppData.Prefs.Credit_Normal, 10000);
        BetterPrefs.SetInt(AppData.Prefs.Credit_Normal, credit + amountToAdd, true);
        App42Manager.SendSingleStatToStorage(AppData.Prefs.Credit_Normal, credit + amountToAdd);

        if (achievementsManager != null) {
            achievementsManager.UpdateProgressables();
        }
    }
}
