/// <summary>
/// Describes a window to open: the prefab's group and name, and the models handed to the new view.
/// </summary>
public interface IWindowStarter
{
    /// <summary>
    /// Group of the window prefab ("Game", "Map", "Common"...).
    /// </summary>
    string GetGroup();

    /// <summary>
    /// Name of the window prefab inside its group.
    /// </summary>
    string GetName();

    /// <summary>
    /// Hands the starter's models to the view; called before the view's Init.
    /// </summary>
    void SetupModels(ViewController viewController);
}
