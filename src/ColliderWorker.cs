using UnityEngine;

/// <summary>
/// Helpers over colliders.
/// </summary>
public static class ColliderWorker
{
    /// <summary>
    /// The bounds of each collider in its object's own space (centred on the collider's offset), wherever the object
    /// is now: the board shifts them by a ball's cell position.
    /// </summary>
    public static Bounds[] GetBoundsFromColliders(Collider2D[] colliders)
    {
        var bounds = new Bounds[colliders.Length];
        for (int i = 0; i < colliders.Length; i++)
        {
            CircleCollider2D circle = colliders[i] as CircleCollider2D;
            BoxCollider2D box = colliders[i] as BoxCollider2D;
            Vector2 size = circle != null ? new Vector2(circle.radius, circle.radius) * 2f : box != null ? box.size : Vector2.zero;
            bounds[i] = new Bounds(colliders[i].offset, size);
        }
        return bounds;
    }
}
