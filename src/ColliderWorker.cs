using UnityEngine;

/// <summary>
/// Helpers over colliders.
/// </summary>
public static class ColliderWorker
{
    /// <summary>
    /// The world bounds of each collider.
    /// </summary>
    public static Bounds[] GetBoundsFromColliders(Collider2D[] colliders)
    {
        var bounds = new Bounds[colliders.Length];
        for (int i = 0; i < colliders.Length; i++)
            bounds[i] = colliders[i].bounds;
        return bounds;
    }
}
