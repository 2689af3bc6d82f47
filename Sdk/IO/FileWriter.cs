using System.Buffers.Binary;
using System.Text;

namespace Sdk.IO;

/// <summary>
///     Writes values of fixed byte order and strings straight to a stream, which it owns.
/// </summary>
public sealed class FileWriter(Stream stream) : IDisposable
{
    public Stream BaseStream { get; } = stream ?? throw new ArgumentNullException(nameof(stream));

    public void WriteUInt32LittleEndian(uint value)
    {
        Span<byte> bytes = stackalloc byte[4];
        BinaryPrimitives.WriteUInt32LittleEndian(bytes, value);
        BaseStream.Write(bytes);
    }

    public void WriteUInt32BigEndian(uint value)
    {
        Span<byte> bytes = stackalloc byte[4];
        BinaryPrimitives.WriteUInt32BigEndian(bytes, value);
        BaseStream.Write(bytes);
    }

    public void WriteInt32LittleEndian(int value) => WriteUInt32LittleEndian((uint)value);

    public void WriteInt32BigEndian(int value) => WriteUInt32BigEndian((uint)value);

    /// <summary>
    ///     Writes the text as UTF-8 followed by a NUL byte.
    /// </summary>
    public void WriteNullTerminatedString(string value)
    {
        BaseStream.Write(Encoding.UTF8.GetBytes(value));
        BaseStream.WriteByte(0);
    }

    public void WriteBytes(ReadOnlySpan<byte> bytes) => BaseStream.Write(bytes);

    /// <summary>
    ///     Writes zero bytes up to the next multiple of <paramref name="alignment"/>.
    /// </summary>
    public void WritePadding(int alignment)
    {
        long remainder = BaseStream.Position % alignment;
        if (remainder != 0)
        {
            BaseStream.Write(new byte[alignment - remainder]);
        }
    }

    public void Dispose() => BaseStream.Dispose();
}
