/// Crystal Shop window starter
public class CrystalShopStarter : IWindowStarter {
    #region Interface implementation

    public string GetGroup() {
        return "CrystalShop";
    }

    /// <summary>
    /// This is virtual, together with SetupModels, so SpecialOfferStarter can open a different
    /// window while still returning the CrystalShop group.
    /// </summary>
    public virtual string GetName() {
        return "CrystalShopWindow";
    }

    public virtual void SetupModels(ViewController viewController) {
        (viewController as CrystalShopView).shop = GameController.Instance.BankProducts;
    }

    #endregion
}
