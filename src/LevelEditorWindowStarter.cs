/// <summary>
/// Window starter for LevelEditorInterface in the LevelEditor group; it sets up no models.
/// </summary>
public class LevelEditorWindowStarter : IWindowStarter
{
    public string GetGroup()
    {
        return "LevelEditor";
    }

    public string GetName()
    {
        return "LevelEditorInterface";
    }

    public void SetupModels(ViewController viewController)
    {
    }
}
