// Replacement of the outside TM client library: optional gzip of broker payloads.
using System.IO.Compression;
using System.Text;

namespace Belbeno.Oik.Tm.Utils;

public static class CompressUtil
{
    /// <summary>Gzip of the UTF-8 text when that is smaller, else the plain UTF-8 bytes.</summary>
    public static byte[] CompressWhenEfficient(string json)
    {
        var raw = Encoding.UTF8.GetBytes(json);
        using var buffer = new MemoryStream();
        using (var gzip = new GZipStream(buffer, CompressionLevel.Optimal, leaveOpen: true))
        {
            gzip.Write(raw);
        }
        return buffer.Length < raw.Length ? buffer.ToArray() : raw;
    }

    /// <summary>Text of a payload made by <see cref="CompressWhenEfficient"/> (gzip is told by its magic bytes).</summary>
    public static string GetRawOrDecompressedString(byte[] payload)
    {
        if (payload.Length < 2 || payload[0] != 0x1F || payload[1] != 0x8B)
            return Encoding.UTF8.GetString(payload);

        using var gzip = new GZipStream(new MemoryStream(payload), CompressionMode.Decompress);
        using var reader = new StreamReader(gzip, Encoding.UTF8);
        return reader.ReadToEnd();
    }
}
