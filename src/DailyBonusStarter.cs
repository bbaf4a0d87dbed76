/// Starter class to show DailyBonusWindow
public class DailyBonusStarter : IWindowStarter {
    #region Interface implementation

    public string GetGroup() {
        return "DailyBonus";
    }

    public string GetName() {
        return "DailyBonusWindow";
    }

    /// <summary>
    /// Hands the global daily bonus model and the player's info to the view; the view created for
    /// this starter must be a DailyBonusView.
    /// </summary>
    public void SetupModels(ViewController viewController) {
        (viewController as DailyBonusView).model = GameController.Instance.DailyBonuses;
        (viewController as DailyBonusView).player = PlayerController.Instance.PlayerInfo;
    }

    #endregion
}
