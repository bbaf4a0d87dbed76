// Stand-in for the Unity engine (UnityEngine): Transform, the parent/child tree with local and world position,
// rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Position, rotation and scale of an object, and its place in the scene tree.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        private Vector3 m_LocalPosition = Vector3.zero;
        private Quaternion m_LocalRotation = Quaternion.identity;
        private Vector3 m_LocalScale = Vector3.one;

        protected Transform()
        {
        }

        #region Local and world pose

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 position
        {
            get { return (object)m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = (object)m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return (object)m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = (object)m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        /// <summary>
        /// The world scale, as the product of the scales up the tree (exact without skew).
        /// </summary>
        public Vector3 lossyScale
        {
            get { return (object)m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { m_LocalRotation = Quaternion.Euler(value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return (object)m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        /// <summary>
        /// A point from this transform's local space to world space.
        /// </summary>
        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, position);
            return (object)m_Parent == null ? p : m_Parent.TransformPoint(p);
        }

        /// <summary>
        /// A point from world space to this transform's local space.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = (object)m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
            p = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return new Vector3(Divide(p.x, m_LocalScale.x), Divide(p.y, m_LocalScale.y), Divide(p.z, m_LocalScale.z));
        }

        private static float Divide(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        #endregion

        #region Tree

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public int childCount
        {
            get { return m_Children.Count; }
        }

        /// <summary>
        /// Moves this transform under another one (null: to the scene root), keeping the world pose when
        /// worldPositionStays, else the local values.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if ((object)parent == m_Parent)
                return;
            for (Transform t = parent; (object)t != null; t = t.m_Parent)
                if ((object)t == this)
                {
                    Debug.LogError("Cannot make a transform a child of itself or of its descendants");
                    return;
                }
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            bool wasActive = m_GameObject.activeInHierarchy;
            if ((object)m_Parent != null)
                m_Parent.m_Children.Remove(this);
            m_Parent = parent;
            if ((object)parent != null)
                parent.m_Children.Add(this);
            if (worldPositionStays)
            {
                m_LocalPosition = (object)parent == null ? worldPosition : parent.InverseTransformPoint(worldPosition);
                m_LocalRotation = (object)parent == null ? worldRotation : Quaternion.Inverse(parent.rotation) * worldRotation;
                Vector3 ps = (object)parent == null ? Vector3.one : parent.lossyScale;
                m_LocalScale = new Vector3(Divide(worldScale.x, ps.x), Divide(worldScale.y, ps.y), Divide(worldScale.z, ps.z));
            }
            EngineHost.OnHierarchyActiveChanged(m_GameObject, wasActive);
        }

        public Transform GetChild(int index)
        {
            // An index outside 0 to childCount - 1 throws the List's ArgumentOutOfRangeException
            // here, where Unity throws a UnityException with a child-out-of-bounds message.
            return m_Children[index];
        }

        /// <summary>
        /// Finds a descendant by a path of child names separated by '/'.
        /// </summary>
        public Transform Find(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.m_Children)
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                if ((object)next == null)
                    return null;
                current = next;
            }
            return current;
        }

        /// <summary>
        /// Enumerates the children (a copy, so the loop may reparent or destroy them).
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            // The copy means children added, moved or destroyed inside the loop do not change
            // which children it visits; Unity's enumerator instead reads the live list by index,
            // so there a child reparented away during the loop shifts the later ones and one of
            // them is skipped.
            return m_Children.ToArray().GetEnumerator();
        }

        #endregion
    }
}
