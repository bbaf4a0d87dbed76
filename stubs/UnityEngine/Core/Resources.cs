// Stand-in for the Unity engine (UnityEngine): Resources, TextAsset and WWW, answered from files in the output
// folder (Resources/ and web/HOST/PATH) instead of asset bundles and the network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Loads assets from the Resources folder beside the program.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// The file at path (without extension) under Resources/ as a TextAsset; .json, .txt and .bytes are
        /// preferred; null when there is none.
        /// </summary>
        public static Object Load(string path)
        {
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir))
                return null;
            string file = null;
            foreach (string ext in new[] { ".json", ".txt", ".bytes" })
                if (File.Exists(full + ext))
                {
                    file = full + ext;
                    break;
                }
            if (file == null)
            {
                string[] others = Directory.GetFiles(dir, Path.GetFileName(full) + ".*");
                if (others.Length == 0)
                    return null;
                Array.Sort(others, StringComparer.Ordinal);
                file = others[0];
            }
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(full) };
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path) as T;
        }
    }

    /// <summary>
    /// A text or binary file asset.
    /// </summary>
    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public byte[] bytes
        {
            get { return m_Bytes; }
        }

        /// <summary>
        /// The bytes read as UTF-8 (without a byte order mark).
        /// </summary>
        public string text
        {
            get { return new UTF8Encoding(false).GetString(m_Bytes).TrimStart('\uFEFF'); }
        }
    }

    /// <summary>
    /// A web request, answered at once from web/HOST/PATH beside the program; never the network. A post's body is
    /// logged as UTF-8 text.
    /// </summary>
    public class WWW : IDisposable
    {
        private readonly byte[] m_Bytes;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            string file = null;
            if (postData != null)
                Debug.Log("[WWW] post " + url + ": " + new UTF8Encoding(false).GetString(postData));
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && !uri.IsFile)
                file = Path.Combine(AppContext.BaseDirectory, "web", uri.Host, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
            if (file != null && File.Exists(file))
                m_Bytes = File.ReadAllBytes(file);
            else
                error = "404 Not Found";
        }

        /// <summary>
        /// Null on success, else the failure.
        /// </summary>
        public string error { get; private set; }

        public byte[] bytes
        {
            get { return m_Bytes ?? new byte[0]; }
        }

        public string text
        {
            get { return new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF'); }
        }

        /// <summary>
        /// The answer read as a PNG image; an 8x8 texture when it is none.
        /// </summary>
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(8, 8);
                t.LoadImage(bytes);
                return t;
            }
        }

        public void Dispose()
        {
        }
    }
}
