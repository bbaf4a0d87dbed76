// Stand-in for the Unity engine (UnityEngine): Rect, an axis-aligned rectangle given by position and size.
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// A 2D rectangle defined by its minimum corner, width and height.
    /// </summary>
    public struct Rect
    {
        private float m_XMin;

        private float m_YMin;

        private float m_Width;

        private float m_Height;

        public Rect(float x, float y, float width, float height)
        {
            m_XMin = x;
            m_YMin = y;
            m_Width = width;
            m_Height = height;
        }

        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y)
        {
        }

        public float x { get { return m_XMin; } set { m_XMin = value; } }

        public float y { get { return m_YMin; } set { m_YMin = value; } }

        public float width { get { return m_Width; } set { m_Width = value; } }

        public float height { get { return m_Height; } set { m_Height = value; } }

        public Vector2 position { get { return new Vector2(m_XMin, m_YMin); } set { m_XMin = value.x; m_YMin = value.y; } }

        public Vector2 size { get { return new Vector2(m_Width, m_Height); } set { m_Width = value.x; m_Height = value.y; } }

        public Vector2 center => new Vector2(m_XMin + m_Width / 2f, m_YMin + m_Height / 2f);

        public float xMin => m_XMin;

        public float yMin => m_YMin;

        public float xMax => m_XMin + m_Width;

        public float yMax => m_YMin + m_Height;

        public Vector2 min => new Vector2(xMin, yMin);

        public Vector2 max => new Vector2(xMax, yMax);

        /// <summary>
        /// True when the point lies inside, the minimum edges included and the maximum ones not.
        /// </summary>
        public bool Contains(Vector2 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height);
        }
    }
}
