using UnityEngine;

/// <summary>
/// Object layer helpers.
/// </summary>
public static class LayerHelper
{
    /// <summary>
    /// Puts the object and all its children into the layer.
    /// </summary>
    public static void SetLayerRecursive(GameObject go, int layer)
    {
        go.layer = layer;
        foreach (Transform child in go.transform)
            SetLayerRecursive(child.gameObject, layer);
    }
}
