/// <summary>
/// Opens the window of a locked level with its model, progress record and unlock timer. The
/// parameterless form only names the window (for lookups).
/// </summary>
public class UnlockLevelsStarter : IWindowStarter
{
    private GameLevelModel model;
    private LevelInfo info;
    private Timer timer;

    public UnlockLevelsStarter()
    {
    }

    public UnlockLevelsStarter(GameLevelModel model, LevelInfo info, Timer timer)
    {
        this.model = model;
        this.info = info;
        this.timer = timer;
    }

    public string GetGroup()
    {
        return "Map";
    }

    public string GetName()
    {
        return "UnlockLevelsWindow";
    }

    public void SetupModels(ViewController viewController)
    {
        UnlockLevelsView view = viewController as UnlockLevelsView;
        view.model = model;
        view.modelInfo = info;
        view.timer = timer;
        view.playerInfo = PlayerController.Instance.PlayerInfo;
    }
}
