// Stand-in for the Unity engine (UnityEngine): Physics2D, the 2D physics world: stepping the bodies with swept
// circles, elastic contacts, collision and trigger messages, and the casts and point queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The 2D physics world. All layers collide with each other; casts and queries also hit triggers.
    /// </summary>
    public static class Physics2D
    {
        public const int AllLayers = -1;

        /// <summary>
        /// Every layer but "Ignore Raycast".
        /// </summary>
        public const int DefaultRaycastLayers = -5;

        private const float Skin = 1E-03f;

        private static Vector2 s_Gravity = new Vector2(0f, -9.81f);

        /// <summary>
        /// Trigger pairs overlapping after the last step, each stored once (first collider is the trigger).
        /// </summary>
        private static HashSet<(Collider2D, Collider2D)> s_TriggerPairs = new HashSet<(Collider2D, Collider2D)>(new PairComparer());

        /// <summary>
        /// Acceleration applied to every dynamic body, times its gravityScale.
        /// </summary>
        public static Vector2 gravity
        {
            get { return s_Gravity; }
            set { s_Gravity = value; }
        }

        /// <summary>
        /// Advances the world by step seconds: kinematic bodies move and turn, then each dynamic body's circles
        /// are swept along its motion; at the first blocking contact the body stops there and its velocity is
        /// reflected (a dynamic partner takes its share, as in an elastic hit of the two masses). Afterwards
        /// OnCollisionEnter2D goes to both sides and OnTriggerEnter2D to both sides of each new trigger overlap.
        /// </summary>
        public static bool Simulate(float step)
        {
            List<Collider2D> colliders = ActiveColliders(AllLayers);
            Dictionary<Collider2D, Rigidbody2D> bodyOf = new Dictionary<Collider2D, Rigidbody2D>(ReferenceEqualityComparer.Instance);
            foreach (Collider2D c in colliders)
            {
                bodyOf[c] = c.attachedRigidbody;
            }
            Rigidbody2D[] bodies = Object.FindObjectsOfType<Rigidbody2D>();
            foreach (Rigidbody2D body in bodies)
            {
                if (body.isKinematic)
                {
                    body.Integrate(step);
                    body.Translate(body.velocity * step);
                }
            }
            List<Collision2D> contacts = new List<Collision2D>();
            foreach (Rigidbody2D body in bodies)
            {
                if (!body.isKinematic && body != null)
                {
                    body.Integrate(step);
                    MoveBody(body, step, colliders, bodyOf, contacts);
                }
            }
            List<(Collider2D, Collider2D)> entered = FindNewTriggerPairs(colliders, bodyOf);
            foreach (Collision2D c in contacts)
            {
                SendToBoth(c.m_OtherCollider, "OnCollisionEnter2D", c, bodyOf);
                Collision2D seenByOther = new Collision2D { m_Collider = c.m_OtherCollider, m_OtherCollider = c.m_Collider, m_RelativeVelocity = -c.m_RelativeVelocity };
                SendToBoth(c.m_Collider, "OnCollisionEnter2D", seenByOther, bodyOf);
            }
            foreach ((Collider2D trigger, Collider2D other) in entered)
            {
                SendToBoth(trigger, "OnTriggerEnter2D", other, bodyOf);
                SendToBoth(other, "OnTriggerEnter2D", trigger, bodyOf);
            }
            return true;
        }

        /// <summary>
        /// Moves a dynamic body by its velocity, stopping at the first blocking collider its circles meet.
        /// </summary>
        private static void MoveBody(Rigidbody2D body, float step, List<Collider2D> colliders, Dictionary<Collider2D, Rigidbody2D> bodyOf, List<Collision2D> contacts)
        {
            Vector2 d = body.velocity * step;
            float best = d.magnitude;
            if (best <= 0f)
            {
                return;
            }
            Vector2 u = d / best, normal = Vector2.zero;
            Collider2D self = null, hit = null;
            foreach (Collider2D own in colliders)
            {
                if (own.isTrigger || !(own is CircleCollider2D) || !ReferenceEquals(bodyOf[own], body))
                {
                    continue;
                }
                Shape2D s = own.GetShape();
                foreach (Collider2D other in colliders)
                {
                    Rigidbody2D otherBody = bodyOf[other];
                    if (other.isTrigger || ReferenceEquals(otherBody, body))
                    {
                        continue;
                    }
                    // Two dynamic bodies that already overlap (a fresh copy of a body) pass until they part.
                    Shape2D os = other.GetShape();
                    float dist;
                    Vector2 n, p;
                    if (otherBody != null && !otherBody.isKinematic && os.Nearest(s.c, out n, out p) < s.r)
                    {
                        continue;
                    }
                    if (os.Sweep(s.c, s.r, u, best, false, out dist, out n, out p) && (hit == null || dist < best))
                    {
                        best = dist;
                        self = own;
                        hit = other;
                        normal = n;
                    }
                }
            }
            if (hit == null)
            {
                body.Translate(d);
                return;
            }
            body.Translate(u * Math.Max(0f, best - Skin));
            Rigidbody2D ob = bodyOf[hit];
            Vector2 vb = ob != null ? ob.velocity : Vector2.zero;
            Vector2 rel = body.velocity - vb;
            float vn = Vector2.Dot(rel, normal);
            if (vn < 0f)
            {
                if (ob != null && !ob.isKinematic)
                {
                    float j = -2f * vn / (1f / body.mass + 1f / ob.mass);
                    body.velocity += normal * (j / body.mass);
                    ob.velocity -= normal * (j / ob.mass);
                }
                else
                {
                    body.velocity -= 2f * vn * normal;
                }
            }
            contacts.Add(new Collision2D { m_Collider = hit, m_OtherCollider = self, m_RelativeVelocity = -rel });
        }

        /// <summary>
        /// Records which triggers overlap which colliders now (pairs where at least one side has a body and the
        /// two are not on the same body) and gives the pairs that did not overlap after the last step.
        /// </summary>
        private static List<(Collider2D, Collider2D)> FindNewTriggerPairs(List<Collider2D> colliders, Dictionary<Collider2D, Rigidbody2D> bodyOf)
        {
            HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>(new PairComparer());
            List<(Collider2D, Collider2D)> entered = new List<(Collider2D, Collider2D)>();
            Shape2D[] shapes = null;
            for (int i = 0; i < colliders.Count; i++)
            {
                Collider2D t = colliders[i];
                if (!t.isTrigger)
                {
                    continue;
                }
                if (shapes == null)
                {
                    shapes = colliders.ConvertAll(c => c.GetShape()).ToArray();
                }
                for (int k = 0; k < colliders.Count; k++)
                {
                    Collider2D o = colliders[k];
                    Rigidbody2D bt = bodyOf[t], bo = bodyOf[o];
                    if (k == i || (o.isTrigger && k < i) || (bt == null && bo == null) || ReferenceEquals(bt, bo) || !shapes[i].Overlaps(shapes[k]))
                    {
                        continue;
                    }
                    now.Add((t, o));
                    if (!s_TriggerPairs.Contains((t, o)) && !s_TriggerPairs.Contains((o, t)))
                    {
                        entered.Add((t, o));
                    }
                }
            }
            s_TriggerPairs = now;
            return entered;
        }

        /// <summary>
        /// Sends the message to the collider's object and, when different, to its body's object.
        /// </summary>
        private static void SendToBoth(Collider2D collider, string message, object arg, Dictionary<Collider2D, Rigidbody2D> bodyOf)
        {
            if (collider == null)
            {
                return;
            }
            GameObject go = collider.gameObject;
            Messages.Send(go, message, arg);
            Rigidbody2D body;
            if (bodyOf.TryGetValue(collider, out body) && body != null && !ReferenceEquals(body.gameObject, go))
            {
                Messages.Send(body.gameObject, message, arg);
            }
        }

        /// <summary>
        /// The enabled colliders of active objects on the mask's layers, in creation order.
        /// </summary>
        private static List<Collider2D> ActiveColliders(int layerMask)
        {
            List<Collider2D> list = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                int layer = c.gameObject.layer;
                if (c.enabled && layer >= 0 && layer < 32 && (layerMask & (1 << layer)) != 0)
                {
                    list.Add(c);
                }
            }
            return list;
        }

        #region Queries

        /// <summary>
        /// Sweeps a circle from origin along direction and gives the first collider it touches (distance 0 for
        /// one it starts inside), or an empty hit.
        /// </summary>
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 u = direction.normalized;
            RaycastHit2D best = new RaycastHit2D();
            foreach (Collider2D c in ActiveColliders(layerMask))
            {
                float d;
                Vector2 n, p;
                if (c.GetShape().Sweep(origin, radius, u, distance, true, out d, out n, out p) && (best.collider == null || d < best.distance))
                {
                    best = new RaycastHit2D { collider = c, point = p, normal = n, distance = d, fraction = distance > 0f ? d / distance : 0f, centroid = origin + u * d };
                }
            }
            return best;
        }

        /// <summary>
        /// Casts a ray (a circle of radius 0) and gives the first collider it meets, or an empty hit.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return CircleCast(origin, 0f, direction, distance, layerMask);
        }

        /// <summary>
        /// The first collider on the mask's layers that contains the point, or null.
        /// </summary>
        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            foreach (Collider2D c in ActiveColliders(layerMask))
            {
                if (c.GetShape().Contains(point))
                {
                    return c;
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Compares collider pairs by reference (a destroyed collider equals null and every other destroyed one).
        /// </summary>
        private sealed class PairComparer : IEqualityComparer<(Collider2D, Collider2D)>
        {
            public bool Equals((Collider2D, Collider2D) a, (Collider2D, Collider2D) b)
            {
                return ReferenceEquals(a.Item1, b.Item1) && ReferenceEquals(a.Item2, b.Item2);
            }

            public int GetHashCode((Collider2D, Collider2D) p)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Item1) * 31 + System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Item2);
            }
        }
    }
}
