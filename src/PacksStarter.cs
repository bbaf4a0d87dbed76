/// Pack window starter
public class PacksStarter : IWindowStarter {
    #region Interface implementation

    public string GetGroup() {
        return "Shop";
    }

    public string GetName() {
        return "PacksView";
    }

    /// <summary>
    /// The packs window needs no models, so nothing is set here.
    /// </summary>
    public void SetupModels(ViewController viewController) {
    }

    #endregion
}
