// Stand-in for the Amazon In-App Purchasing plugin (AmazonIAP, AmazonIAPManager, AmazonItem,
// AmazonReceipt). No store is reached and nothing is ever paid: the item data request fails and
// every purchase raises purchaseFailedEvent. Only a test may make one purchase succeed, by
// calling SimulatePurchaseSuccess first.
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
    private static readonly HashSet<string> testSuccesses = new HashSet<string>();

    public static void initiateItemDataRequest(string[] items)
    {
        if (AmazonIAPManager.itemDataRequestFailedEvent != null)
        {
            AmazonIAPManager.itemDataRequestFailedEvent();
        }
    }

    public static void initiatePurchaseRequest(string sku)
    {
        if (testSuccesses.Remove(sku))
        {
            if (AmazonIAPManager.purchaseSuccessfulEvent != null)
            {
                AmazonIAPManager.purchaseSuccessfulEvent(new AmazonReceipt { sku = sku });
            }
        }
        else if (AmazonIAPManager.purchaseFailedEvent != null)
        {
            AmazonIAPManager.purchaseFailedEvent("FAILED");
        }
    }

    // Stand-in only, for tests: the next purchase of sku succeeds.
    public static void SimulatePurchaseSuccess(string sku)
    {
        testSuccesses.Add(sku);
    }
}
