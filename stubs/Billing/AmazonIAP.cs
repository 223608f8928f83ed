// Stand-in for the Amazon In-App Purchasing plugin (AmazonIAP, AmazonIAPManager, AmazonItem,
// AmazonReceipt). No store is reached and nothing is ever paid: the item data request fails and
// every purchase raises purchaseFailedEvent.
using System;
using System.Collections.Generic;

public class AmazonItem
{
    public string sku;
    public string price;
}

public class AmazonReceipt
{
    public string sku;

    public override string ToString()
    {
        return "AmazonReceipt sku: " + sku;
    }
}

public static class AmazonIAPManager
{
    public static Action<List<string>, List<AmazonItem>> itemDataRequestFinishedEvent;
    public static Action itemDataRequestFailedEvent;
    public static Action<string> purchaseFailedEvent;
    public static Action<AmazonReceipt> purchaseSuccessfulEvent;
}

public static class AmazonIAP
{
    public static void initiateItemDataRequest(string[] items)
    {
        if (AmazonIAPManager.itemDataRequestFailedEvent != null)
        {
            AmazonIAPManager.itemDataRequestFailedEvent();
        }
    }

    public static void initiatePurchaseRequest(string sku)
    {
        if (AmazonIAPManager.purchaseFailedEvent != null)
        {
            AmazonIAPManager.purchaseFailedEvent("FAILED");
        }
    }
}
