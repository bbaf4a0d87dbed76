// Stand-in for the Wizzo tracking SDK (vendor unknown, global namespace): every call is written to the console as one line.
using System.Globalization;
using UnityEngine;

/// <summary>
/// Tracks actions and purchases; the stand-in logs each call as `[Wizzo] ...`.
/// </summary>
public class Wizzo
{
    public enum ACTION
    {
        LEVEL_PASSED,
        HIGH_SCORE
    }

    public enum PURCHASETYPE
    {
        ITEM,
        PACK
    }

    public Wizzo(bool flag)
    {
        Log("created (" + flag + ")");
    }

    public void OnPause()
    {
        Log("pause");
    }

    public void OnResume()
    {
        Log("resume");
    }

    public void TrackAction(ACTION action)
    {
        Log("action: " + action);
    }

    public void TrackPurchase(double revenue, string currencyCode, string receiptID, PURCHASETYPE purchaseType, string productID, string receiptData)
    {
        Log("purchase: " + purchaseType + " " + productID + " " + revenue.ToString(CultureInfo.InvariantCulture) + " " + currencyCode
            + " receipt=" + receiptID + " data=" + receiptData);
    }

    private void Log(string text)
    {
        Debug.Log("[Wizzo] " + text);
    }
}
