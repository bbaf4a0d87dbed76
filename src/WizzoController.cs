/*
 * Forwards app lifecycle and store purchase events to a Wizzo tracker through a lazily created
 * singleton. The constructor builds one Wizzo and subscribes to the pause, quit and
 * purchase-completed events, so routing starts on the first access of Instance. Completed
 * purchases become TrackPurchase calls carrying a token read from the receipt JSON. The API region
 * lets other code report actions and purchases directly.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class WizzoController
{
#region singleton implementation
    protected static WizzoController instance = null;

    public static WizzoController Instance
    {
        get
        {
            // The first access creates the instance, and that constructor is what hooks up the
            // event handlers.
            if (instance == null)
            {
                instance = new WizzoController();
            }
            return instance;
        }
    }

#endregion
    protected Wizzo controller;
    
    protected WizzoController()
    {
        controller = new Wizzo(false);
        
       InstancesManager.OnPause += InstancesManager_OnPause;
       InstancesManager.OnQuit += InstancesManager_OnQuit;
       MobileProductsManager.OnPurchaseCompleted += MobileProductsManager_OnPurchaseCompleted;
    }

    
    private void MobileProductsManager_OnPurchaseCompleted(ProductsManager.ProductIdentity prod, string isoCurrencyCode, string transactionID, string receipt, string signature)
    {
        // Stays empty if the receipt fails to parse, has no purchaseToken key, or holds a
        // non-string value there; the purchase is tracked in every case.
        string purchaseToken = string.Empty;
        try
        {
            Debug.Log("WizzoController: Receipt data: " + receipt);
            Dictionary<string,object> receiptData = new Dictionary<string,object>();
            JsonConvert.PopulateObject(receipt, receiptData);
            if (receiptData.ContainsKey("purchaseToken"))
            {
                purchaseToken = receiptData["purchaseToken"] as string;
            }
        }
        catch (Exception e)
        {
            Debug.Log("Failed to parse receipt data to find purchaseToken: " + e.Message);
        }
        
        controller.TrackPurchase(
             prod.info.USDPrice,
            isoCurrencyCode,
            transactionID,
            (prod.Data is CrystalShopModel.Item) ? Wizzo.PURCHASETYPE.ITEM : (prod.Data is PackDescription) ? Wizzo.PURCHASETYPE.PACK : Wizzo.PURCHASETYPE.ITEM,
            prod.ID, 
            purchaseToken
        );
    }
    
    private void InstancesManager_OnPause(bool paused)
    {
        if (paused)
        {
            controller.OnPause();
        }
        else
        {
            controller.OnResume();
        }
    }

    /// <summary>
    /// Quitting is reported to the tracker as a pause.
    /// </summary>
    private void InstancesManager_OnQuit()
    {
        controller.OnPause();
    }

    #region API
    ///This function is used to track action event
    public void TrackAction(Wizzo.ACTION actionType)
    {
        controller.TrackAction(actionType);
    }

    public void TrackPurchase(double dRevenue, string sCurrencyCode, string sReceiptID, Wizzo.PURCHASETYPE purchaseType, string sProductID=null, string sReceiptData=null)
    {
        controller.TrackPurchase(dRevenue, sCurrencyCode, sReceiptID, purchaseType, sProductID, sReceiptData);
    }
    #endregion
}
