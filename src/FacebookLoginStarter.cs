/// <summary>
/// Opens the social login prompt (FacebookLoginView).
/// </summary>
public class FacebookLoginStarter : IWindowStarter
{
    public string GetGroup()
    {
        return "Facebook";
    }

    public string GetName()
    {
        return "LoginWindow";
    }

    public void SetupModels(ViewController viewController)
    {
    }
}
