// Stand-in for the Unity engine (UnityEngine): renderers, materials, particle systems and text meshes, which
// hold their values and draw nothing; ScriptableObject.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Base of the components that would draw the object.
    /// </summary>
    public class Renderer : Component
    {
        private Material m_Material;
        private bool m_OwnMaterial;

        /// <summary>
        /// The material as assigned, possibly shared with other renderers.
        /// </summary>
        public Material sharedMaterial
        {
            get { return m_Material; }
            set
            {
                m_Material = value;
                m_OwnMaterial = false;
            }
        }

        /// <summary>
        /// The renderer's own material: on first use a copy of the shared one (or a new one) is made.
        /// </summary>
        public Material material
        {
            get
            {
                if (!m_OwnMaterial)
                {
                    m_Material = m_Material != null ? new Material(m_Material) : new Material();
                    m_OwnMaterial = true;
                }
                return m_Material;
            }
            set
            {
                m_Material = value;
                m_OwnMaterial = true;
            }
        }

        public bool enabled { get; set; } = true;
    }

    /// <summary>
    /// A line through a list of points.
    /// </summary>
    public class LineRenderer : Renderer
    {
        private readonly List<Vector3> m_Positions = new List<Vector3>();

        public int positionCount
        {
            get { return m_Positions.Count; }
            set
            {
                while (m_Positions.Count < value)
                    m_Positions.Add(Vector3.zero);
                if (value < m_Positions.Count)
                    m_Positions.RemoveRange(value, m_Positions.Count - value);
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            m_Positions[index] = position;
        }
    }

    /// <summary>
    /// How a surface would be drawn: the main texture's offset and scale.
    /// </summary>
    public class Material : Object
    {
        internal Material()
        {
        }

        /// <summary>
        /// A copy of another material.
        /// </summary>
        public Material(Material source)
        {
            name = source.name;
            mainTextureOffset = source.mainTextureOffset;
            mainTextureScale = source.mainTextureScale;
        }

        public Vector2 mainTextureOffset { get; set; } = Vector2.zero;

        public Vector2 mainTextureScale { get; set; } = Vector2.one;
    }

    /// <summary>
    /// 3D text; holds its text.
    /// </summary>
    public class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    /// <summary>
    /// A particle effect; holds whether it plays.
    /// </summary>
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                ps.isPlaying = true;
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
                ps.isPlaying = false;
        }

        /// <summary>
        /// Removes the live particles: none are simulated here, so there are none to remove.
        /// </summary>
        public void Clear(bool withChildren)
        {
        }

        private ParticleSystem[] Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
    }

    /// <summary>
    /// A data object that lives outside scenes.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)System.Activator.CreateInstance(typeof(T), true);
        }
    }
}
