using System.Collections.Generic;
using Newtonsoft.Json.Linq;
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
        T resource = Resources.Load(path) as T;
        if (resource == null && typeof(T) == typeof(GameObject))
        {
            resource = LoadPrefab(path) as T;
        }
        return resource;
    }

    private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
    private static Transform prefabsRoot;

    /// <summary>
    /// A prefab in its plainest working form, built once from its spec in Resources/Prefabs.json (by path,
    /// or "Folder/*" for every prefab of a folder) and kept under an inactive root; null when not listed.
    /// </summary>
    private static GameObject LoadPrefab(string path)
    {
        GameObject prefab;
        if (prefabs.TryGetValue(path, out prefab) && prefab != null)
        {
            return prefab;
        }
        var list = Resources.Load("Prefabs") as TextAsset;
        JObject specs = list != null ? JObject.Parse(list.text) : new JObject();
        int slash = path.LastIndexOf('/');
        JObject spec = (specs[path] ?? specs[path.Substring(0, slash + 1) + "*"]) as JObject;
        if (spec == null)
        {
            return null;
        }
        if (prefabsRoot == null)
        {
            var root = new GameObject("Prefabs");
            root.SetActive(false);
            Object.DontDestroyOnLoad(root);
            prefabsRoot = root.transform;
        }
        prefab = PrefabBuilder.BuildNode(spec, path.Substring(slash + 1), prefabsRoot);
        prefabs[path] = prefab;
        return prefab;
    }
}
