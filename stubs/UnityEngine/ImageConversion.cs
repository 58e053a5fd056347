// Stand-in for the Unity engine (UnityEngine): ImageConversion (reading a PNG's size into a Texture2D).
namespace UnityEngine
{
    /// <summary>LoadImage reads a PNG's size from its IHDR chunk; the pixels are not decoded.</summary>
    public static class ImageConversion
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (tex == null || data == null || data.Length < 33) return false;
            for (int i = 0; i < 8; i++)
            {
                if (data[i] != Signature[i]) return false;
            }
            int pos = 8, width = 0, height = 0;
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
                }
                else if (type == "IEND") break;
                pos = start + len + 4;
            }
            if (width <= 0 || height <= 0) return false;
            tex.Load(width, height);
            return true;
        }

        private static int ReadInt(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
    }
}
