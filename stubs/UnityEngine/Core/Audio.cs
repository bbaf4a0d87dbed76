// Stand-in for the Unity engine (UnityEngine): AudioClip, a sound that only knows its length; nothing is heard.
namespace UnityEngine
{
    /// <summary>
    /// A sound: samples at a frequency; only its length is kept.
    /// </summary>
    public sealed class AudioClip : Object
    {
        private int m_Samples, m_Frequency;

        /// <summary>
        /// Length in seconds.
        /// </summary>
        public float length
        {
            get { return m_Frequency > 0 ? m_Samples / (float)m_Frequency : 0f; }
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, m_Samples = lengthSamples, m_Frequency = frequency };
        }
    }
}
