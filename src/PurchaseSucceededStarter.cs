/// Purchase succeeded window starter
public class PurchaseSucceededStarter : IWindowStarter {
    /// <summary>
    /// Kept from the constructor and copied onto the view in SetupModels.
    /// </summary>
    int amount;
    PurchaseSucceededView.MessageType messType;

    /// <summary>
    /// The type defaults to Bank when it is not given.
    /// </summary>
    public PurchaseSucceededStarter(int purchaseAmount, PurchaseSucceededView.MessageType type = PurchaseSucceededView.MessageType.Bank) {
        amount = purchaseAmount;
        messType = type;
    }

    #region Interface implementation

    public string GetGroup() {
        return "CrystalShop";
    }

    public string GetName() {
        return "PurchaseSucceededWindow";
    }

    /// <summary>
    /// The view must be a PurchaseSucceededView; its Init reads both of these values.
    /// </summary>
    public void SetupModels(ViewController viewController) {
        (viewController as PurchaseSucceededView).PurchasedCount = amount;
        (viewController as PurchaseSucceededView).WindowType = messType;
    }

    #endregion
}
