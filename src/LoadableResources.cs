using UnityEngine;

/// <summary>
/// Paths of resources loaded by name, and their loading.
/// </summary>
public static class LoadableResources
{
    /// <summary>
    /// Folder of the game scene's backgrounds; a level's Background name is added to it.
    /// </summary>
    public static string GameBackgrounds = "Backgrounds/";

    /// <summary>
    /// Template of a reward drop on the map.
    /// </summary>
    public static string DropTemplate = "Drops/DropTemplate";

    /// <summary>
    /// The resource at the path as a T, or null.
    /// </summary>
    public static T Load<T>(string path) where T : Object
    {
        return Resources.Load(path) as T;
    }
}
