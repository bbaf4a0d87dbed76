/// <summary>
/// Opens the "+5 shots" notice of the pre-level extra steps,
/// "Game/AddStepsNotification".
/// </summary>
public class AddStepsNotificationStarter : IWindowStarter
{
    public AddStepsNotificationStarter()
    {
    }

    public string GetGroup()
    {
        return "Game";
    }

    public string GetName()
    {
        return "AddStepsNotification";
    }

    public void SetupModels(ViewController viewController)
    {
    }
}
