// Stand-in for the Unity engine (UnityEngine): ImageConversion (PNG read and write for Texture2D).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// LoadImage reads a PNG's size from its header and decodes 8-bit non-interlaced images (grey, RGB, palette, with
    /// or without alpha); any other PNG keeps its size with white pixels. EncodeToPNG writes 8-bit RGBA.
    /// </summary>
    public static class ImageConversion
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null || data == null || data.Length < 33) return false;
            for (int i = 0; i < 8; i++)
            {
                if (data[i] != Signature[i]) return false;
            }
            int pos = 8, width = 0, height = 0, depth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, alpha = null;
            var idat = new MemoryStream();
            while (pos + 8 <= data.Length)
            {
                int len = ReadInt(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int start = pos + 8;
                if (len < 0 || start + len > data.Length) break;
                if (type == "IHDR")
                {
                    width = ReadInt(data, start);
                    height = ReadInt(data, start + 4);
                    depth = data[start + 8];
                    colorType = data[start + 9];
                    interlace = data[start + 12];
                }
                else if (type == "PLTE") palette = Slice(data, start, len);
                else if (type == "tRNS") alpha = Slice(data, start, len);
                else if (type == "IDAT") idat.Write(data, start, len);
                else if (type == "IEND") break;
                pos = start + len + 4;
            }
            if (width <= 0 || height <= 0) return false;
            Color32[] pixels = null;
            try
            {
                if (depth == 8 && interlace == 0) pixels = Decode(idat.ToArray(), width, height, colorType, palette, alpha);
            }
            catch (Exception)
            {
                pixels = null;
            }
            if (pixels == null)
            {
                pixels = new Color32[width * height];
                for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(255, 255, 255, 255);
            }
            tex.Load(width, height, pixels);
            if (markNonReadable) tex.Apply(false, true);
            return true;
        }

        private static Color32[] Decode(byte[] compressed, int width, int height, int colorType, byte[] palette, byte[] alpha)
        {
            int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 3 ? 1 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
            if (channels == 0) return null;
            byte[] raw;
            using (var z = new ZLibStream(new MemoryStream(compressed), CompressionMode.Decompress))
            using (var o = new MemoryStream())
            {
                z.CopyTo(o);
                raw = o.ToArray();
            }
            int stride = width * channels;
            if (raw.Length < (stride + 1) * height) return null;
            var prev = new byte[stride];
            var cur = new byte[stride];
            var result = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                int rowStart = y * (stride + 1);
                int filter = raw[rowStart];
                for (int i = 0; i < stride; i++)
                {
                    int x = raw[rowStart + 1 + i];
                    int a = i >= channels ? cur[i - channels] : 0;
                    int b = prev[i];
                    int c = i >= channels ? prev[i - channels] : 0;
                    switch (filter)
                    {
                        case 1: x += a; break;
                        case 2: x += b; break;
                        case 3: x += (a + b) / 2; break;
                        case 4: x += Paeth(a, b, c); break;
                    }
                    cur[i] = (byte)x;
                }
                // PNG rows run top to bottom; textures bottom to top.
                int outRow = (height - 1 - y) * width;
                for (int x = 0; x < width; x++)
                {
                    int k = x * channels;
                    Color32 px;
                    switch (colorType)
                    {
                        case 0: px = new Color32(cur[k], cur[k], cur[k], 255); break;
                        case 2: px = new Color32(cur[k], cur[k + 1], cur[k + 2], 255); break;
                        case 3:
                            int p = cur[k];
                            px = palette != null && p * 3 + 2 < palette.Length
                                ? new Color32(palette[p * 3], palette[p * 3 + 1], palette[p * 3 + 2], alpha != null && p < alpha.Length ? alpha[p] : (byte)255)
                                : new Color32(0, 0, 0, 255);
                            break;
                        case 4: px = new Color32(cur[k], cur[k], cur[k], cur[k + 1]); break;
                        default: px = new Color32(cur[k], cur[k + 1], cur[k + 2], cur[k + 3]); break;
                    }
                    result[outRow + x] = px;
                }
                var t = prev;
                prev = cur;
                cur = t;
            }
            return result;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            if (pa <= pb && pa <= pc) return a;
            return pb <= pc ? b : c;
        }

        private static int ReadInt(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];

        private static byte[] Slice(byte[] d, int start, int len)
        {
            var r = new byte[len];
            Array.Copy(d, start, r, 0, len);
            return r;
        }
    }
}
