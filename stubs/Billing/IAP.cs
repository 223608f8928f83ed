// Stand-in for the IAP store plugin (IAP, IAPProduct: Google Play / App Store combo).
// No store is reached and nothing is ever paid: product data answers null (labels and prices
// stay as they are) and every purchase answers failed (cancelled).
// Only a test may make one purchase succeed, by calling SimulatePurchaseSuccess first.
using System;
using System.Collections.Generic;

public class IAPProduct
{
    public string productId;
    public string price;
}

public static class IAP
{
    private static readonly HashSet<string> testSuccesses = new HashSet<string>();

    public static void init(string androidPublicKey)
    {
    }

    public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
    {
        completionHandler(null);
    }

    public static void purchaseConsumableProduct(string productId, Action<bool, string> completionHandler)
    {
        if (testSuccesses.Remove(productId))
        {
            completionHandler(true, null);
        }
        else
        {
            completionHandler(false, "cancelled");
        }
    }

    // Stand-in only, for tests: the next purchase of productId succeeds.
    public static void SimulatePurchaseSuccess(string productId)
    {
        testSuccesses.Add(productId);
    }
}
