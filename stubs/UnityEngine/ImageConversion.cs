// Stand-in for Unity's UnityEngine.ImageConversion (Unity can't be had here): a texture's pixels
// written as a PNG file; a PNG read gives a blank texture of the file's size (as Resources gives
// placeholders); JPG is not written.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public static class ImageConversion
    {
        private static readonly byte[] ourPngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        private static uint[] ourCrcTable;

        /// <summary>The pixels as an 8-bit RGBA PNG.</summary>
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            Color[] pixels = tex.GetPixels();
            // PNG rows run from the top, each after a filter byte (0, none).
            byte[] raw = new byte[tex.height * (1 + tex.width * 4)];
            int at = 0;
            for (int y = tex.height - 1; y >= 0; y--)
            {
                raw[at++] = 0;
                for (int x = 0; x < tex.width; x++)
                {
                    Color32 c = pixels[y * tex.width + x];
                    raw[at++] = c.r;
                    raw[at++] = c.g;
                    raw[at++] = c.b;
                    raw[at++] = c.a;
                }
            }
            MemoryStream compressed = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                zlib.Write(raw, 0, raw.Length);
            }
            MemoryStream png = new MemoryStream();
            png.Write(ourPngSignature, 0, ourPngSignature.Length);
            byte[] header = new byte[13];
            writeBigEndian(header, 0, (uint) tex.width);
            writeBigEndian(header, 4, (uint) tex.height);
            header[8] = 8;
            header[9] = 6;
            writeChunk(png, "IHDR", header);
            writeChunk(png, "IDAT", compressed.ToArray());
            writeChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>No JPG encoder here: an empty array.</summary>
        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            return new byte[0];
        }

        /// <summary>
        /// For PNG data, makes the texture the image's size with blank pixels (the image itself is
        /// not decoded) and returns true; other data leaves the texture as it is and returns false.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < ourPngSignature.Length; i++)
            {
                if (data[i] != ourPngSignature[i]) return false;
            }
            tex.reinitialize(readBigEndian(data, 16), readBigEndian(data, 20));
            return true;
        }

        private static void writeChunk(Stream stream, string type, byte[] content)
        {
            byte[] chunk = new byte[content.Length + 12];
            writeBigEndian(chunk, 0, (uint) content.Length);
            for (int i = 0; i < 4; i++) chunk[4 + i] = (byte) type[i];
            Array.Copy(content, 0, chunk, 8, content.Length);
            writeBigEndian(chunk, chunk.Length - 4, crc(chunk, 4, content.Length + 4));
            stream.Write(chunk, 0, chunk.Length);
        }

        private static void writeBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte) (value >> 24);
            buffer[offset + 1] = (byte) (value >> 16);
            buffer[offset + 2] = (byte) (value >> 8);
            buffer[offset + 3] = (byte) value;
        }

        private static int readBigEndian(byte[] buffer, int offset)
        {
            return (buffer[offset] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | buffer[offset + 3];
        }

        // The CRC-32 that PNG chunks end with.
        private static uint crc(byte[] buffer, int offset, int count)
        {
            if (ourCrcTable == null)
            {
                ourCrcTable = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    ourCrcTable[n] = c;
                }
            }
            uint result = 0xFFFFFFFFu;
            for (int i = offset; i < offset + count; i++) result = ourCrcTable[(result ^ buffer[i]) & 0xFF] ^ (result >> 8);
            return result ^ 0xFFFFFFFFu;
        }
    }
}
