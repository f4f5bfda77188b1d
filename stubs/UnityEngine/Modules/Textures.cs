// Stand-in for the Unity engine: textures (CPU pixel buffers, PNG encode/decode), render textures and sprites.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, RG16 = 62, R8 = 63, ETC2_RGBA8 = 47, ASTC_6x6 = 50 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, RG16 = 25 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        internal int w, h;
        public virtual int width { get => w; set => w = value; }
        public virtual int height { get => h; set => h = value; }
        // Pixels, bottom row first as in Unity.
        internal Color32[] px = Array.Empty<Color32>();
        internal void Alloc(int width, int height) { w = Math.Max(0, width); h = Math.Max(0, height); px = new Color32[w * h]; }
    }

    public sealed class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// mipChain and linear are ignored here: no mip levels exist and no colour-space handling
        /// is done, unlike Unity.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) { format = textureFormat; Alloc(width, height); }
        static Texture2D white;
        public static Texture2D whiteTexture { get { if (white == null) { white = new Texture2D(4, 4); Array.Fill(white.px, new Color32(255, 255, 255, 255)); } return white; } }

        /// <summary>
        /// Out-of-range coordinates always clamp to the edge here; Unity follows the texture's wrap
        /// mode, which defaults to repeat.
        /// </summary>
        public Color GetPixel(int x, int y) => w == 0 ? default : (Color)px[Math.Clamp(y, 0, h - 1) * w + Math.Clamp(x, 0, w - 1)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < w && y < h) px[y * w + x] = color; }
        public Color32[] GetPixels32() => (Color32[])px.Clone();
        /// <summary>
        /// Empty here: pixels stay in CPU memory, whereas Unity uploads them to the GPU; Compress
        /// below likewise leaves format and pixels unchanged.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
        public void Compress(bool highQuality) { }
        public bool Resize(int width, int height) { Alloc(width, height); return true; }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var src = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    // With no active render texture every pixel comes out opaque black, whereas
                    // Unity reads from the screen.
                    var c = src != null && sx < src.w && sy < src.h && sx >= 0 && sy >= 0 ? src.px[sy * src.w + sx] : new Color32(0, 0, 0, 255);
                    SetPixel(destX + x, destY + y, c);
                }
        }

        // PNG, 8-bit RGBA, no filtering.
        public byte[] EncodeToPNG()
        {
            var ms = new MemoryStream();
            ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13]; BE(ihdr, 0, w); BE(ihdr, 4, h); ihdr[8] = 8; ihdr[9] = 6;
            Chunk(ms, "IHDR", ihdr);
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int y = h - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < w; x++) { var c = px[y * w + x]; z.WriteByte(c.r); z.WriteByte(c.g); z.WriteByte(c.b); z.WriteByte(c.a); }
                }
            Chunk(ms, "IDAT", raw.ToArray());
            Chunk(ms, "IEND", Array.Empty<byte>());
            return ms.ToArray();
        }
        // No JPEG codec here: the image is kept losslessly as PNG bytes.
        public byte[] EncodeToJPG(int quality = 75) => EncodeToPNG();

        // Decodes 8-bit non-interlaced PNG (grey, grey+alpha, RGB, RGBA, palette).
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            try
            {
                if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 80) return false;
                int pos = 8, iw = 0, ih = 0, type = 0, depth = 0; var idat = new MemoryStream(); byte[] pal = null, trns = null;
                while (pos + 8 <= data.Length)
                {
                    int len = (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
                    string t = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4); int d = pos + 8;
                    if (t == "IHDR") { iw = (data[d] << 24) | (data[d + 1] << 16) | (data[d + 2] << 8) | data[d + 3]; ih = (data[d + 4] << 24) | (data[d + 5] << 16) | (data[d + 6] << 8) | data[d + 7]; depth = data[d + 8]; type = data[d + 9]; if (data[d + 12] != 0) return false; }
                    else if (t == "PLTE") pal = data[d..(d + len)];
                    else if (t == "tRNS") trns = data[d..(d + len)];
                    else if (t == "IDAT") idat.Write(data, d, len);
                    else if (t == "IEND") break;
                    pos = d + len + 4;
                }
                if (depth != 8) return false;
                int bpp = type switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
                if (bpp == 0) return false;
                idat.Position = 0; var inflated = new MemoryStream();
                using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(inflated);
                var raw = inflated.ToArray(); int stride = iw * bpp; var prev = new byte[stride]; var cur = new byte[stride];
                Alloc(iw, ih); format = type == 2 ? TextureFormat.RGB24 : TextureFormat.RGBA32;
                for (int y = 0; y < ih; y++)
                {
                    int f = raw[y * (stride + 1)]; Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
                    for (int i = 0; i < stride; i++)
                    {
                        int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0;
                        int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                        cur[i] = (byte)(cur[i] + f switch { 1 => a, 2 => b, 3 => (a + b) / 2, 4 => pa <= pb && pa <= pc ? a : pb <= pc ? b : c, _ => 0 });
                    }
                    for (int x = 0; x < iw; x++)
                    {
                        int o = x * bpp; Color32 col = type switch
                        {
                            0 => new Color32(cur[o], cur[o], cur[o], 255),
                            4 => new Color32(cur[o], cur[o], cur[o], cur[o + 1]),
                            2 => new Color32(cur[o], cur[o + 1], cur[o + 2], 255),
                            3 => new Color32(pal[cur[o] * 3], pal[cur[o] * 3 + 1], pal[cur[o] * 3 + 2], trns != null && cur[o] < trns.Length ? trns[cur[o]] : (byte)255),
                            _ => new Color32(cur[o], cur[o + 1], cur[o + 2], cur[o + 3]),
                        };
                        px[(ih - 1 - y) * iw + x] = col;
                    }
                    (prev, cur) = (cur, prev);
                }
                return true;
            }
            catch (Exception) { return false; }
        }

        static void BE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8]; BE(head, 0, data.Length); System.Text.Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head); s.Write(data);
            uint crc = 0xFFFFFFFF;
            foreach (var b in head[4..]) crc = Crc(crc, b);
            foreach (var b in data) crc = Crc(crc, b);
            var c = new byte[4]; BE(c, 0, (int)~crc); s.Write(c);
        }
        static uint Crc(uint crc, byte b) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; return crc; }
    }

    public sealed class Texture3D : Texture
    {
        public int depth { get; private set; }
        public TextureFormat format { get; private set; }
        public Texture3D(int width, int height, int depth, TextureFormat format, bool mipChain) { Alloc(width, height * depth); h = height; this.depth = depth; this.format = format; }
    }

    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public int depthBufferBits { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat = RenderTextureFormat.Default, int depthBufferBits = 0)
        { this.width = width; this.height = height; this.colorFormat = colorFormat; this.depthBufferBits = depthBufferBits; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public RenderTextureDescriptor descriptor => new RenderTextureDescriptor(w, h, format, depth) { useMipMap = useMipMap, autoGenerateMips = autoGenerateMips };
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default) { Alloc(width, height); this.depth = depth; this.format = format; }
        public RenderTexture(RenderTextureDescriptor desc) : this(desc.width, desc.height, desc.depthBufferBits, desc.colorFormat) { useMipMap = desc.useMipMap; autoGenerateMips = desc.autoGenerateMips; }
        public void GenerateMips() { }
        public bool Create() => true;
        public void Release() { }
        public void DiscardContents() { }
        /// <summary>
        /// Each call allocates a new texture, whereas Unity pools temporaries and can hand back one
        /// that was released; ReleaseTemporary only clears active.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
            => new RenderTexture(width, height, depthBuffer, format) { antiAliasing = antiAliasing };
        public static RenderTexture GetTemporary(RenderTextureDescriptor desc) => new RenderTexture(desc);
        public static void ReleaseTemporary(RenderTexture temp) { if (active == temp) active = null; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public bool packed => false;
        public Bounds bounds => new Bounds((new Vector2(rect.width * 0.5f, rect.height * 0.5f) - pivot) / pixelsPerUnit, new Vector3(rect.width, rect.height, 0) / pixelsPerUnit);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture != null ? texture.name : "" };
    }
}
