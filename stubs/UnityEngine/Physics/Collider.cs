// Stand-in for the Unity engine (UnityEngine): Collider and BoxCollider, the 3D colliders the scripts switch
// on and off and read the size of (3D physics itself is not simulated).
namespace UnityEngine
{
    /// <summary>
    /// Base class of the 3D colliders.
    /// </summary>
    public class Collider : Component
    {
        /// <summary>
        /// Whether the collider takes part in collisions and touches.
        /// </summary>
        public bool enabled = true;

        /// <summary>
        /// The world-space box enclosing the collider; empty while it is disabled or inactive.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy)
                {
                    return new Bounds();
                }
                return LocalBounds(transform.localToWorldMatrix);
            }
        }

        internal virtual Bounds LocalBounds(Matrix4x4 toWorld)
        {
            return new Bounds(toWorld.MultiplyPoint3x4(Vector3.zero), Vector3.zero);
        }
    }

    /// <summary>
    /// A box-shaped 3D collider.
    /// </summary>
    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;

        public Vector3 size = Vector3.one;

        internal override Bounds LocalBounds(Matrix4x4 toWorld)
        {
            Bounds b = new Bounds(toWorld.MultiplyPoint3x4(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
                b.Encapsulate(toWorld.MultiplyPoint3x4(corner));
            }
            return b;
        }
    }
}
