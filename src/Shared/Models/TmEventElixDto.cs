using System.Buffers.Binary;

namespace Belbeno.Oik.Web.Shared.Models;

/// <summary>Position of an event in the TM server's event log.</summary>
public class TmEventElixDto
{
    public ulong R { get; set; }

    public ulong M { get; set; }

    /// <summary>8 bytes of R then 8 bytes of M, both little-endian.</summary>
    public byte[] ToByteArray()
    {
        var bytes = new byte[16];
        BinaryPrimitives.WriteUInt64LittleEndian(bytes.AsSpan(0, 8), R);
        BinaryPrimitives.WriteUInt64LittleEndian(bytes.AsSpan(8, 8), M);
        return bytes;
    }
}
