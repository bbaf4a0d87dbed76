/// SpecialOffer window starter
public class SpecialOfferStarter : CrystalShopStarter {
    /// <summary>
    /// Passed to the view as showWhenReadyOnIdle, which lets the view show itself later once a new
    /// pack is drawn.
    /// </summary>
    protected bool showWhenReady = false;

    public SpecialOfferStarter(){}
    public SpecialOfferStarter(bool showWhenReady) {
        this.showWhenReady = showWhenReady;
    }
    #region Interface implementation

    /// <summary>
    /// Only the window name changes; the group stays CrystalShop from the base.
    /// </summary>
    public override string GetName() {
        return "SpecialOfferWindow";
    }

    public override void SetupModels(ViewController viewController) {
        (viewController as SpecialOfferView).shop = GameController.Instance.BankProducts;
        (viewController as SpecialOfferView).showWhenReadyOnIdle = showWhenReady;
    }

    #endregion
}
