using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds the scene layers of the current scene; a layer the scene lacks is made on first use (an
/// object with the layer, gone with the scene, seen by the main camera for the scene's own layer and
/// by a new orthographic camera for the others).
/// </summary>
public class SceneLayersManager
{
    private readonly List<SceneLayer> layers = new List<SceneLayer>();

    /// <summary>
    /// The scene's own layer.
    /// </summary>
    public SceneLayer SceneLayer
    {
        get { return GetLayer(global::SceneLayer.LayerType.Scene); }
    }

    internal void Register(SceneLayer layer)
    {
        layers.Add(layer);
    }

    /// <summary>
    /// The layer of the type, or null when the scene has none.
    /// </summary>
    public SceneLayer FindLayer(SceneLayer.LayerType type)
    {
        layers.RemoveAll(l => l == null);
        return layers.Find(l => l.type == type);
    }

    public SceneLayer GetLayer(SceneLayer.LayerType type)
    {
        SceneLayer layer = FindLayer(type);
        if (layer != null)
            return layer;
        var go = new GameObject("SceneLayer " + type);
        Camera cam = type == global::SceneLayer.LayerType.Scene ? Camera.main : null;
        if (cam == null)
        {
            cam = go.AddComponent<Camera>();
            cam.orthographic = true;
        }
        layer = go.AddComponent<SceneLayer>();
        layer.type = type;
        layer.mainCamera = cam;
        return layer;
    }
}
