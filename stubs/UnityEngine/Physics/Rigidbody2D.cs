// Stand-in for the Unity engine (UnityEngine): Rigidbody2D, a body Physics2D.Simulate moves, and the 2D physics
// enums the scripts set.
using System;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }

    public enum CollisionDetectionMode2D
    {
        Discrete = 0,
        Continuous = 1
    }

    public enum RigidbodyInterpolation2D
    {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    /// <summary>
    /// A 2D physics body; the colliders on its object and on children without a body of their own move with it.
    /// </summary>
    public class Rigidbody2D : Component
    {
        /// <summary>
        /// A kinematic body moves only by its velocity and MoveRotation; it is not pushed by contacts or gravity.
        /// </summary>
        public bool isKinematic;

        public float mass = 1f;

        public float gravityScale = 1f;

        public float angularDrag = 0.05f;

        /// <summary>
        /// Keeps the body from turning.
        /// </summary>
        public bool freezeRotation;

        public CollisionDetectionMode2D collisionDetectionMode;

        public RigidbodyInterpolation2D interpolation;

        [NonSerialized]
        private Vector2 m_Velocity;

        [NonSerialized]
        private float m_AngularVelocity;

        [NonSerialized]
        internal Vector2 m_Force;

        [NonSerialized]
        internal float? m_MoveRotation;

        /// <summary>
        /// Linear velocity in world units per second.
        /// </summary>
        public Vector2 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        /// <summary>
        /// Turning speed in degrees per second (positive is anticlockwise).
        /// </summary>
        public float angularVelocity
        {
            get { return m_AngularVelocity; }
            set { m_AngularVelocity = value; }
        }

        /// <summary>
        /// An impulse changes the velocity at once; a force is applied over the next step.
        /// </summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (isKinematic)
            {
                return;
            }
            if (mode == ForceMode2D.Impulse)
            {
                m_Velocity += force / mass;
            }
            else
            {
                m_Force += force;
            }
        }

        /// <summary>
        /// Turns the body to the angle (degrees about z, world space) on the next physics step.
        /// </summary>
        public void MoveRotation(float angle)
        {
            m_MoveRotation = angle;
        }

        /// <summary>
        /// One step of motion for a body that is not swept: kinematic bodies, or dynamic ones without circles.
        /// </summary>
        internal void Integrate(float step)
        {
            if (!isKinematic)
            {
                m_Velocity += (Physics2D.gravity * gravityScale + m_Force / mass) * step;
                m_AngularVelocity *= 1f / (1f + step * angularDrag);
            }
            m_Force = Vector2.zero;
            if (m_MoveRotation.HasValue)
            {
                transform.rotation = Quaternion.Euler(0f, 0f, m_MoveRotation.Value);
                m_MoveRotation = null;
            }
            else if (!freezeRotation && m_AngularVelocity != 0f)
            {
                transform.rotation = Quaternion.AngleAxis(m_AngularVelocity * step, Vector3.forward) * transform.rotation;
            }
        }

        /// <summary>
        /// Moves the body's object by delta in world space, keeping its depth.
        /// </summary>
        internal void Translate(Vector2 delta)
        {
            if (delta.x != 0f || delta.y != 0f)
            {
                Vector3 p = transform.position;
                transform.position = new Vector3(p.x + delta.x, p.y + delta.y, p.z);
            }
        }
    }
}
