/// <summary>
/// Window starter for the "TopList" window in the "Facebook" group. It stores the level id, whether
/// to show position movement and whether to force sharing off. SetupModels copies these into the
/// TopListView, together with the social manager's current user as Player.
/// </summary>
public class TopListStarter : IWindowStarter
{
    private int levelID;
    private bool completeMode;
    private bool forceDisableSharing;

    public TopListStarter(int levID, bool showPositionMovement, bool disableShare)
    {
        levelID = levID;
        completeMode = showPositionMovement;
        forceDisableSharing = disableShare;
    }

    #region IWindowStarter implementation

    public string GetGroup()
    {
        return "Facebook";
    }

    public string GetName()
    {
        return "TopList";
    }

    public void SetupModels(ViewController viewController)
    {
        TopListView topView = viewController as TopListView;
        topView.LevelID = levelID;
        topView.ShowPositionMovement = completeMode;
        topView.ForceShareDisabling = forceDisableSharing;
        topView.Player = InstancesManager.SocialManager.Me;
    }

    #endregion
}
