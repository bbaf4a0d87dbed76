/// <summary>
/// Opens the achievements window, "Map/AchievementsWindow"; the view reads its data itself.
/// </summary>
public class AchievementsWindowStarter : IWindowStarter
{
    public AchievementsWindowStarter()
    {
    }

    public string GetGroup()
    {
        return "Map";
    }

    public string GetName()
    {
        return "AchievementsWindow";
    }

    public void SetupModels(ViewController viewController)
    {
    }
}
