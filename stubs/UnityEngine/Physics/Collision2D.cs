// Stand-in for the Unity engine (UnityEngine): Collision2D, what OnCollisionEnter2D receives, and RaycastHit2D,
// what the casts return.
namespace UnityEngine
{
    /// <summary>
    /// A contact between two colliders, seen from one of them.
    /// </summary>
    public class Collision2D
    {
        internal Collider2D m_Collider, m_OtherCollider;
        internal Vector2 m_RelativeVelocity;

        /// <summary>
        /// The other object's collider.
        /// </summary>
        public Collider2D collider => m_Collider;

        /// <summary>
        /// This object's collider.
        /// </summary>
        public Collider2D otherCollider => m_OtherCollider;

        public GameObject gameObject => m_Collider != null ? m_Collider.gameObject : null;

        public Rigidbody2D rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;

        /// <summary>
        /// The other body's velocity relative to this one at the contact.
        /// </summary>
        public Vector2 relativeVelocity => m_RelativeVelocity;
    }

    /// <summary>
    /// What a cast hit; converts to false when it hit nothing.
    /// </summary>
    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }

        /// <summary>
        /// Where the cast shape touched the collider's surface.
        /// </summary>
        public Vector2 point { get; set; }

        /// <summary>
        /// The surface normal at the point, pointing back at the cast.
        /// </summary>
        public Vector2 normal { get; set; }

        /// <summary>
        /// How far the cast travelled before the hit.
        /// </summary>
        public float distance { get; set; }

        /// <summary>
        /// The distance as a share of the cast's length.
        /// </summary>
        public float fraction { get; set; }

        /// <summary>
        /// The cast shape's centre at the hit.
        /// </summary>
        public Vector2 centroid { get; set; }

        public Transform transform => collider != null ? collider.transform : null;

        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }
}
