/// <summary>
/// Opens the message that the level behind a blocker is open now.
/// </summary>
public class UnlockCompleteStarter : IWindowStarter
{
    public string GetGroup()
    {
        return "Map";
    }

    public string GetName()
    {
        return "UnlockCompleteWindow";
    }

    public void SetupModels(ViewController viewController)
    {
        (viewController as UnlockCompleteView).levelNumber = PlayerController.Instance.PlayerInfo.MaxLevelNumber;
    }
}
