// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering): Texture, Texture2D with a real pixel
// array and PNG encoding, RenderTexture (nothing is drawn into it: its pixels stay clear).
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum TextureDimension
    {
        None = 0,
        Tex2D = 2
    }
}

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        ARGB32 = 5
    }

    /// <summary>
    /// Base class of textures: a size in pixels and a row-major pixel array, bottom row first.
    /// </summary>
    public class Texture : Object
    {
        internal int m_Width, m_Height;
        internal Color32[] m_Pixels = new Color32[0];

        public virtual int width
        {
            get { return m_Width; }
            set { throw new NotSupportedException("Texture width can't be set"); }
        }

        public virtual int height
        {
            get { return m_Height; }
            set { throw new NotSupportedException("Texture height can't be set"); }
        }

        public virtual TextureDimension dimension { get; set; } = TextureDimension.Tex2D;

        internal void Resize(int w, int h)
        {
            m_Width = w;
            m_Height = h;
            m_Pixels = new Color32[Math.Max(0, w) * Math.Max(0, h)];
        }
    }

    /// <summary>
    /// A texture whose pixels the scripts read and write.
    /// </summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        /// <summary>
        /// format and mipChain are ignored: every texture holds one Color32 per pixel and no mip
        /// levels, unlike Unity, which allocates the requested format and mip chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            Resize(width, height);
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])m_Pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            // Only an array of exactly width*height is accepted, so a longer one throws here,
            // whereas Unity, as the message says, takes any array of at least that size.
            if (colors == null || colors.Length != m_Pixels.Length)
                throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, m_Pixels, colors.Length);
        }

        /// <summary>
        /// Copies the source rectangle of the active render texture (the screen when none: nothing is drawn
        /// there, so clear pixels) to (destX, destY).
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture from = RenderTexture.active;
            int sw = from != null ? from.m_Width : Screen.width, sh = from != null ? from.m_Height : Screen.height;
            int sx = (int)source.x, sy = (int)source.y;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int tx = destX + x, ty = destY + y, fx = sx + x, fy = sy + y;
                    if (tx < 0 || ty < 0 || tx >= m_Width || ty >= m_Height || fx < 0 || fy < 0 || fx >= sw || fy >= sh)
                        continue;
                    m_Pixels[ty * m_Width + tx] = from != null ? from.m_Pixels[fy * sw + fx] : new Color32(0, 0, 0, 0);
                }
        }

        /// <summary>
        /// Uploads the pixels to the graphics card; here the pixel array is the texture, so nothing is left to do.
        /// </summary>
        public void Apply()
        {
        }

        /// <summary>
        /// The PNG is always 8-bit RGBA, even for a texture created as RGB24, because the format is
        /// not kept; Unity writes no alpha channel for an RGB24 texture.
        /// </summary>
        public byte[] EncodeToPNG()
        {
            return Png.Encode(m_Pixels, m_Width, m_Height);
        }

        /// <summary>
        /// No JPEG encoder here: the image is encoded losslessly as PNG, which LoadImage reads back.
        /// </summary>
        public byte[] EncodeToJPG(int quality)
        {
            // quality has no effect here.
            return Png.Encode(m_Pixels, m_Width, m_Height);
        }

        /// <summary>
        /// Loads a PNG (8 bits a channel, grey/RGB with or without alpha); the texture takes its size.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            Color32[] pixels = Png.Decode(data, out int w, out int h);
            // JPEG data fails here and leaves the texture as it was, as does a PNG with a palette,
            // 16-bit channels or interlacing; Unity's LoadImage reads JPEG as well.
            if (pixels == null)
                return false;
            m_Width = w;
            m_Height = h;
            m_Pixels = pixels;
            return true;
        }
    }

    /// <summary>
    /// A texture cameras render into; nothing is drawn, so its pixels stay clear.
    /// </summary>
    public class RenderTexture : Texture
    {
        /// <summary>
        /// depth is ignored because this stub keeps no depth buffer, unlike Unity, where it sets
        /// the depth buffer's bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            Resize(width, height);
        }

        /// <summary>
        /// The render texture ReadPixels reads from; null is the screen.
        /// </summary>
        public static RenderTexture active { get; set; }

        public override int width
        {
            get { return m_Width; }
            set { Resize(value, m_Height); }
        }

        public override int height
        {
            get { return m_Height; }
            set { Resize(m_Width, value); }
        }

        public bool isPowerOfTwo { get; set; }

        public void DiscardContents()
        {
            Array.Clear(m_Pixels, 0, m_Pixels.Length);
        }

        public void DiscardContents(bool discardColor, bool discardDepth)
        {
            if (discardColor)
                DiscardContents();
        }
    }

    /// <summary>
    /// PNG files: RGBA written without filtering; read with every filter type.
    /// </summary>
    internal static class Png
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static uint[] s_Crc;

        internal static byte[] Encode(Color32[] pixels, int w, int h)
        {
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + w * 4];
                for (int y = h - 1; y >= 0; y--)
                {
                    for (int x = 0; x < w; x++)
                    {
                        Color32 c = pixels[y * w + x];
                        row[1 + x * 4] = c.r;
                        row[2 + x * 4] = c.g;
                        row[3 + x * 4] = c.b;
                        row[4 + x * 4] = c.a;
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(Signature, 0, Signature.Length);
            byte[] header = new byte[13];
            WriteInt(header, 0, w);
            WriteInt(header, 4, h);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        internal static Color32[] Decode(byte[] data, out int w, out int h)
        {
            w = h = 0;
            if (data == null || data.Length < 8 || !data.AsSpan(0, 8).SequenceEqual(Signature))
                return null;
            int channels = 0;
            MemoryStream idat = new MemoryStream();
            for (int pos = 8; pos + 8 <= data.Length;)
            {
                int length = ReadInt(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                if (length < 0 || pos + 12 + length > data.Length)
                    return null;
                if (type == "IHDR")
                {
                    w = ReadInt(data, pos + 8);
                    h = ReadInt(data, pos + 12);
                    int[] byColorType = { 1, 0, 3, 0, 2, 0, 4 };
                    int colorType = data[pos + 17];
                    channels = colorType < byColorType.Length ? byColorType[colorType] : 0;
                    if (data[pos + 16] != 8 || data[pos + 20] != 0)
                        channels = 0;
                }
                else if (type == "IDAT")
                    idat.Write(data, pos + 8, length);
                pos += 12 + length;
            }
            if (channels == 0 || w <= 0 || h <= 0)
                return null;
            MemoryStream inflated = new MemoryStream();
            idat.Position = 0;
            using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
                z.CopyTo(inflated);
            byte[] raw = inflated.ToArray();
            int stride = w * channels;
            if (raw.Length < (stride + 1) * h)
                return null;
            byte[] prior = new byte[stride], line = new byte[stride];
            Color32[] pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int filter = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, line, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? line[i - channels] : 0, b = prior[i], c = i >= channels ? prior[i - channels] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    int add = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2
                        : filter == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
                    line[i] = (byte)(line[i] + add);
                }
                for (int x = 0; x < w; x++)
                {
                    int o = x * channels;
                    byte r = line[o], g = channels >= 3 ? line[o + 1] : r, bl = channels >= 3 ? line[o + 2] : r;
                    byte al = channels == 4 ? line[o + 3] : channels == 2 ? line[o + 1] : (byte)255;
                    pixels[(h - 1 - y) * w + x] = new Color32(r, g, bl, al);
                }
                byte[] swap = prior;
                prior = line;
                line = swap;
            }
            return pixels;
        }

        private static void WriteChunk(Stream s, string type, byte[] body)
        {
            byte[] chunk = new byte[12 + body.Length];
            WriteInt(chunk, 0, body.Length);
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            Array.Copy(body, 0, chunk, 8, body.Length);
            WriteInt(chunk, 8 + body.Length, (int)Crc(chunk, 4, 4 + body.Length));
            s.Write(chunk, 0, chunk.Length);
        }

        private static uint Crc(byte[] data, int offset, int count)
        {
            if (s_Crc == null)
            {
                s_Crc = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    s_Crc[n] = c;
                }
            }
            uint crc = 0xFFFFFFFFu;
            for (int i = offset; i < offset + count; i++)
                crc = s_Crc[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }

        private static void WriteInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        private static int ReadInt(byte[] b, int at)
        {
            return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
        }
    }
}
