// Stand-in for the Unity engine (UnityEngine): Collider2D with its circle and box shapes, read from the
// transform's world position, rotation and scale each time physics looks at them.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Base class of the 2D colliders.
    /// </summary>
    public class Collider2D : Behaviour
    {
        /// <summary>
        /// The shape's centre relative to the object's origin, in local space.
        /// </summary>
        public Vector2 offset = Vector2.zero;

        /// <summary>
        /// A trigger reports overlaps (OnTriggerEnter2D) and never blocks bodies.
        /// </summary>
        public bool isTrigger;

        /// <summary>
        /// The Rigidbody2D on this object or the nearest parent that has one.
        /// </summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D body = t.GetComponent<Rigidbody2D>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The world-space box enclosing the shape; empty while the collider is disabled or inactive.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                if (!isActiveAndEnabled)
                {
                    return new Bounds();
                }
                Shape2D s = GetShape();
                Vector2 e = s.circle ? new Vector2(s.r, s.r) : new Vector2(Math.Abs(s.ax.x) * s.h.x + Math.Abs(s.ax.y) * s.h.y, Math.Abs(s.ax.y) * s.h.x + Math.Abs(s.ax.x) * s.h.y);
                return new Bounds(new Vector3(s.c.x, s.c.y, transform.position.z), new Vector3(e.x * 2f, e.y * 2f, 0f));
            }
        }

        /// <summary>
        /// Whether the world point lies inside the shape.
        /// </summary>
        public bool OverlapPoint(Vector2 point)
        {
            return isActiveAndEnabled && GetShape().Contains(point);
        }

        internal virtual Shape2D GetShape()
        {
            return new Shape2D { circle = true, c = transform.TransformPoint(offset) };
        }

        /// <summary>
        /// The size of the object's world scale on x and y.
        /// </summary>
        internal Vector2 WorldScale()
        {
            Vector3 s = transform.lossyScale;
            return new Vector2(Math.Abs(s.x), Math.Abs(s.y));
        }
    }

    /// <summary>
    /// A circle-shaped 2D collider.
    /// </summary>
    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Shape2D GetShape()
        {
            Vector2 scale = WorldScale();
            // Unity scales a circle by the larger of the x and y scales.
            return new Shape2D { circle = true, c = transform.TransformPoint(offset), r = radius * Math.Max(scale.x, scale.y) };
        }
    }

    /// <summary>
    /// A box-shaped 2D collider, turned with its transform.
    /// </summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override Shape2D GetShape()
        {
            Vector2 ax = ((Vector2)(transform.rotation * Vector3.right)).normalized;
            if (ax == Vector2.zero)
            {
                ax = Vector2.right;
            }
            return new Shape2D { c = transform.TransformPoint(offset), ax = ax, h = Vector2.Scale(size * 0.5f, WorldScale()) };
        }
    }

    /// <summary>
    /// A collider's shape in world space: a circle (centre c, radius r) or a box (centre c, unit x axis ax, half
    /// size h). The engine's own geometry for sweeps and overlap tests.
    /// </summary>
    internal struct Shape2D
    {
        public bool circle;
        public Vector2 c, ax, h;
        public float r;

        private Vector2 ay => new Vector2(-ax.y, ax.x);

        private Vector2 ToLocal(Vector2 p) => new Vector2(Vector2.Dot(p - c, ax), Vector2.Dot(p - c, ay));

        private Vector2 ToWorldDir(Vector2 d) => ax * d.x + ay * d.y;

        private Vector2 ClampBox(Vector2 p) => new Vector2(Mathf.Clamp(p.x, -h.x, h.x), Mathf.Clamp(p.y, -h.y, h.y));

        public bool Contains(Vector2 p)
        {
            if (circle)
            {
                return (p - c).sqrMagnitude <= r * r;
            }
            Vector2 l = ToLocal(p);
            return Math.Abs(l.x) <= h.x && Math.Abs(l.y) <= h.y;
        }

        /// <summary>
        /// The outward normal (world) and surface point (world) nearest to p, and p's distance from the surface
        /// (negative inside).
        /// </summary>
        public float Nearest(Vector2 p, out Vector2 normal, out Vector2 point)
        {
            if (circle)
            {
                Vector2 d = p - c;
                float m = d.magnitude;
                normal = m > 1E-06f ? d / m : Vector2.up;
                point = c + normal * r;
                return m - r;
            }
            Vector2 l = ToLocal(p);
            Vector2 q = ClampBox(l);
            Vector2 dl = l - q;
            float dist = dl.magnitude;
            if (dist > 1E-06f)
            {
                normal = ToWorldDir(dl / dist);
                point = c + ToWorldDir(q);
                return dist;
            }
            float px = h.x - Math.Abs(l.x), py = h.y - Math.Abs(l.y);
            Vector2 n = px < py ? new Vector2(Mathf.Sign(l.x), 0f) : new Vector2(0f, Mathf.Sign(l.y));
            normal = ToWorldDir(n);
            point = c + ToWorldDir(px < py ? new Vector2(n.x * h.x, l.y) : new Vector2(l.x, n.y * h.y));
            return -Math.Min(px, py);
        }

        /// <summary>
        /// Sweeps a circle of radius rad from o along the unit direction u for up to maxDist. On a hit gives the
        /// travelled distance, the normal at the contact (pointing back at the circle) and the contact point on
        /// this shape. Touching or overlapping shapes the circle moves away from are not hit; a circle already
        /// overlapping by more than the tolerance is hit at 0 when startHits is set.
        /// </summary>
        public bool Sweep(Vector2 o, float rad, Vector2 u, float maxDist, bool startHits, out float dist, out Vector2 normal, out Vector2 point)
        {
            dist = 0f;
            float sep = Nearest(o, out normal, out point) - rad;
            if (sep < -1E-03f && (startHits || Vector2.Dot(u, normal) < 0f))
            {
                return true;
            }
            if (sep < 1E-03f && Vector2.Dot(u, normal) >= 0f)
            {
                return false;
            }
            float t = float.PositiveInfinity;
            if (circle)
            {
                t = RayCircle(o - c, u, r + rad);
            }
            else
            {
                Vector2 lo = ToLocal(o), lu = new Vector2(Vector2.Dot(u, ax), Vector2.Dot(u, ay));
                t = Math.Min(RayBox(lo, lu, new Vector2(h.x + rad, h.y)), RayBox(lo, lu, new Vector2(h.x, h.y + rad)));
                for (int i = 0; i < 4; i++)
                {
                    Vector2 corner = new Vector2((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y);
                    t = Math.Min(t, RayCircle(lo - corner, lu, rad));
                }
            }
            if (float.IsInfinity(t) || t > maxDist)
            {
                return false;
            }
            dist = Math.Max(0f, t);
            Nearest(o + u * dist, out normal, out point);
            return Vector2.Dot(u, normal) < 0f;
        }

        /// <summary>
        /// Where a ray from o (relative to a circle's centre) along u first meets a circle of radius rad.
        /// </summary>
        private static float RayCircle(Vector2 o, Vector2 u, float rad)
        {
            float b = Vector2.Dot(o, u), cc = o.sqrMagnitude - rad * rad;
            float disc = b * b - cc;
            if (rad <= 0f || disc < 0f || (cc > 0f && b > 0f))
            {
                return float.PositiveInfinity;
            }
            return -b - (float)Math.Sqrt(disc);
        }

        /// <summary>
        /// Where a ray from o along u first enters the centred box of half size e.
        /// </summary>
        private static float RayBox(Vector2 o, Vector2 u, Vector2 e)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            for (int i = 0; i < 2; i++)
            {
                float oi = i == 0 ? o.x : o.y, ui = i == 0 ? u.x : u.y, ei = i == 0 ? e.x : e.y;
                if (Math.Abs(ui) < 1E-12f)
                {
                    if (oi < -ei || oi > ei)
                    {
                        return float.PositiveInfinity;
                    }
                    continue;
                }
                float t1 = (-ei - oi) / ui, t2 = (ei - oi) / ui;
                tmin = Math.Max(tmin, Math.Min(t1, t2));
                tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            return tmin <= tmax && tmax >= 0f ? tmin : float.PositiveInfinity;
        }

        /// <summary>
        /// Whether two shapes overlap (separating axes for two boxes).
        /// </summary>
        public bool Overlaps(Shape2D other)
        {
            Vector2 n, p;
            if (other.circle)
            {
                return Nearest(other.c, out n, out p) <= other.r;
            }
            if (circle)
            {
                return other.Nearest(c, out n, out p) <= r;
            }
            Vector2[] axes = { ax, ay, other.ax, other.ay };
            foreach (Vector2 a in axes)
            {
                float ra = h.x * Math.Abs(Vector2.Dot(ax, a)) + h.y * Math.Abs(Vector2.Dot(ay, a));
                float rb = other.h.x * Math.Abs(Vector2.Dot(other.ax, a)) + other.h.y * Math.Abs(Vector2.Dot(other.ay, a));
                if (Math.Abs(Vector2.Dot(other.c - c, a)) > ra + rb)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
