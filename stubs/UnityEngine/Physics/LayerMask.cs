// Stand-in for the Unity engine (UnityEngine): LayerMask and the project's layer names (Unity's built-in ones
// plus those the scripts ask for).
namespace UnityEngine
{
    /// <summary>
    /// A set of layers as a bit mask.
    /// </summary>
    public struct LayerMask
    {
        /// <summary>
        /// The layer names by number: Unity's built-in layers, then the game's from 8 up.
        /// </summary>
        private static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Phys1", "GroundBouncer", "EditorCell", "Grass"
        };

        private int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;

        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        /// <summary>
        /// The layer's number, or -1 for an unknown name.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            return System.Array.IndexOf(names, layerName);
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < names.Length ? names[layer] : "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
