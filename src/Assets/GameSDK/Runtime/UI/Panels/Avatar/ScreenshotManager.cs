// Stand-in for the "Screenshot Manager" plugin that saved a texture into the device's photo gallery: here the album is
// a folder under Application.persistentDataPath and the image is written there as a PNG of the texture's pixels.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

/// <summary>
/// Saves a Texture2D as a PNG file under Application.persistentDataPath/albumName, then raises
/// OnImageSaved with the file's path. SaveImage calls EncodePng, which flips the pixel rows into
/// unfiltered scanlines and compresses them with zlib. It then wraps the result in IHDR, IDAT and
/// IEND chunks through WriteChunk, which uses WriteBigEndian for lengths and Crc32 for checksums.
/// </summary>
public static class ScreenshotManager
{
    /// <summary>
    /// Null until the first Crc32 call builds it, and reused after that.
    /// </summary>
    private static uint[] _crcTable;

    /// <summary>
    /// Raised with the saved file's path once an image is saved.
    /// </summary>
    public static event Action<string> OnImageSaved;

    public static void SaveImage(Texture2D texture, string fileName, string albumName, string fileType)
    {
        string folder = Path.Combine(Application.persistentDataPath, albumName);
        Directory.CreateDirectory(folder);
        // The extension is taken from fileType as given, while the bytes written are always
        // PNG-encoded.
        string path = Path.Combine(folder, fileName + "." + fileType);
        File.WriteAllBytes(path, EncodePng(texture));

        // Raised only after the write returns; if WriteAllBytes throws, no event fires.
        OnImageSaved?.Invoke(path);
    }

    // An 8-bit RGBA PNG; the texture's rows run bottom-up, a PNG's top-down.
    private static byte[] EncodePng(Texture2D texture)
    {
        int width = texture.width;
        int height = texture.height;
        Color32[] pixels = texture.GetPixels32();

        // Each scanline is one filter byte plus 4 bytes per pixel, so a 2x3 texture needs 3 * (1 +
        // 8) = 27 bytes.
        byte[] raw = new byte[height * (1 + width * 4)];
        int offset = 0;
        for (int y = height - 1; y >= 0; y--)
        {
            raw[offset++] = 0; // no filter
            for (int x = 0; x < width; x++)
            {
                // GetPixels32 is row-major starting from the bottom row, so pixel (x, y) sits at y
                // * width + x.
                Color32 pixel = pixels[y * width + x];
                raw[offset++] = pixel.r;
                raw[offset++] = pixel.g;
                raw[offset++] = pixel.b;
                raw[offset++] = pixel.a;
            }
        }

        using (MemoryStream png = new MemoryStream())
        {
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);

            byte[] header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8; // bits per channel
            header[9] = 6; // RGBA
            WriteChunk(png, "IHDR", header);

            using (MemoryStream compressed = new MemoryStream())
            {
                // leaveOpen is true so that disposing the zlib stream flushes its last block
                // without closing compressed, which is read right after.
                using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
                {
                    zlib.Write(raw, 0, raw.Length);
                }
                // Read only after the ZLibStream is disposed; any earlier and the compressed data
                // would be incomplete.
                WriteChunk(png, "IDAT", compressed.ToArray());
            }

            // IEND carries no data but still gets a zero length and a CRC over its type.
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
    }

    private static void WriteChunk(Stream stream, string type, byte[] data)
    {
        // The CRC covers the type and the data together but not the length, so both go into one
        // buffer.
        byte[] typeAndData = new byte[4 + data.Length];
        // Exactly four characters are taken, the fixed size of a PNG chunk type.
        Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
        data.CopyTo(typeAndData, 4);

        byte[] number = new byte[4];
        WriteBigEndian(number, 0, (uint)data.Length);
        stream.Write(number, 0, 4);
        stream.Write(typeAndData, 0, typeAndData.Length);
        WriteBigEndian(number, 0, Crc32(typeAndData));
        stream.Write(number, 0, 4);
    }

    private static void WriteBigEndian(byte[] buffer, int offset, uint value)
    {
        // Most significant byte first, as PNG requires: 300 becomes 00 00 01 2C.
        buffer[offset] = (byte)(value >> 24);
        buffer[offset + 1] = (byte)(value >> 16);
        buffer[offset + 2] = (byte)(value >> 8);
        buffer[offset + 3] = (byte)value;
    }

    private static uint Crc32(byte[] bytes)
    {
        if (_crcTable == null)
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    // Reflected form of the CRC-32 polynomial used by PNG.
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            _crcTable = table;
        }

        // The CRC starts from all ones and is inverted at the end, as PNG's CRC-32 specifies.
        uint crc = 0xFFFFFFFFu;
        foreach (byte b in bytes)
        {
            crc = _crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
        }
        return crc ^ 0xFFFFFFFFu;
    }
}
