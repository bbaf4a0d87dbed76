/// <summary>
/// Window starter for the fake top list in the "Facebook" group; it keeps the level id given at
/// construction and writes it into the FakeTopListView's LevelID during model setup.
/// </summary>
public class FakeTopListStarter : IWindowStarter
{
    private int levelID;

    public FakeTopListStarter(int levID)
    {
        levelID = levID;
    }

    #region IWindowStarter implementation

    public string GetGroup()
    {
        return "Facebook";
    }

    public string GetName()
    {
        return "FakeTopList";
    }

    public void SetupModels(ViewController viewController)
    {
        FakeTopListView topView = viewController as FakeTopListView;

        topView.LevelID = levelID;
    }

    #endregion
}
