using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using OtherverseCards.Core;
using UnityEngine;
using Xunit;

namespace OtherverseCards.Tests
{
    public class AssetLookupTests
    {
        /// <summary>
        /// Art is looked up by name in the Assets folder beside the plug-in's DLL: a PNG that is
        /// there becomes a sprite of its size, a name with no file gives null.
        /// </summary>
        [Fact]
        public void PresentArtIsUsedAndMissingArtFallsBackToNull()
        {
            string dir = Path.Combine(Path.GetDirectoryName(typeof(Plugin).Assembly.Location), "Assets");
            bool made = !Directory.Exists(dir);
            Directory.CreateDirectory(dir);
            // Unique names, since a lookup (hit or miss) is cached for the process.
            string name = "test_art_" + Guid.NewGuid().ToString("N");
            string file = Path.Combine(dir, name + ".png");
            try
            {
                File.WriteAllBytes(file, Png(6, 3));

                Sprite s = Fx.Sprite(name);
                Assert.NotNull(s);
                Assert.Equal(6, s.texture.width);
                Assert.Equal(3, s.texture.height);
                Assert.Equal(6f, s.rect.width);
                Assert.Equal(3f, s.rect.height);

                Assert.Null(Fx.Sprite("test_missing_" + Guid.NewGuid().ToString("N")));
            }
            finally
            {
                File.Delete(file);
                if (made && Directory.GetFileSystemEntries(dir).Length == 0) Directory.Delete(dir);
            }
        }

        /// <summary>A valid RGBA PNG of the given size, every pixel opaque white.</summary>
        private static byte[] Png(int w, int h)
        {
            var raw = new byte[h * (1 + w * 4)];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w * 4; x++) raw[y * (1 + w * 4) + 1 + x] = 255; // filter byte 0, then pixels
            byte[] idat;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
                idat = ms.ToArray();
            }
            var ihdr = new byte[13];
            Put(ihdr, 0, w);
            Put(ihdr, 4, h);
            ihdr[8] = 8;  // bit depth
            ihdr[9] = 6;  // RGBA
            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                Chunk(png, "IHDR", ihdr);
                Chunk(png, "IDAT", idat);
                Chunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4];
            Put(len, 0, data.Length);
            s.Write(len, 0, 4);
            byte[] body = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(body, 0);
            data.CopyTo(body, 4);
            s.Write(body, 0, body.Length);
            var crc = new byte[4];
            Put(crc, 0, (int)Crc32(body));
            s.Write(crc, 0, 4);
        }

        private static void Put(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        private static uint Crc32(byte[] b)
        {
            uint c = 0xFFFFFFFF;
            foreach (byte x in b)
            {
                c ^= x;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return c ^ 0xFFFFFFFF;
        }
    }
}
