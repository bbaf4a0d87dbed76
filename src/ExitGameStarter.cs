/// <summary>
/// Map-group confirmation window for quitting. OK quits through InstancesManager.Quit, Cancel
/// closes the window, and the back button acts as Cancel.
/// </summary>
public class ExitGameStarter : IWindowStarter
{
    public string GetGroup()
    {
        return "Map";
    }

    public string GetName()
    {
        return "ExitGame";
    }

    public void SetupModels(ViewController viewController)
    {

    }
}

public class ExitGameView : ViewController
{
    public override void OnBackButton()
    {
        OnCancelClicked();
    }

    public void OnOkClicked()
    {
        InstancesManager.Quit();
    }

    public void OnCancelClicked()
    {
        Close();
    }
}
