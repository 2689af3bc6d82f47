using System.Buffers.Binary;
using System.Text;

namespace Sdk.IO;

/// <summary>
///     Reads values of fixed byte order and strings from a stream.
/// </summary>
public class FileReader : IDisposable
{
    private readonly Stream _stream;
    private readonly bool _ownsStream;

    /// <param name="stream">The stream to read.</param>
    /// <param name="closeOnDispose">Whether disposing the reader closes the stream.</param>
    /// <param name="leaveOpen">Keeps the stream open on dispose whatever <paramref name="closeOnDispose"/> says.</param>
    public FileReader(Stream stream, bool closeOnDispose = true, bool leaveOpen = false)
    {
        ArgumentNullException.ThrowIfNull(stream);
        _stream = stream;
        _ownsStream = closeOnDispose && !leaveOpen;
    }

    public long Length => _stream.Length;

    public long Position
    {
        get => _stream.Position;
        set => _stream.Position = value;
    }

    /// <exception cref="EndOfStreamException">The stream has no more bytes.</exception>
    public byte ReadByte()
    {
        int value = _stream.ReadByte();
        return value < 0 ? throw new EndOfStreamException() : (byte)value;
    }

    public byte[] ReadBytes(int count)
    {
        byte[] bytes = new byte[count];
        ReadBytes(bytes);
        return bytes;
    }

    /// <summary>
    ///     Fills <paramref name="buffer"/> from the stream.
    /// </summary>
    public void ReadBytes(Span<byte> buffer) => _stream.ReadExactly(buffer);

    public ushort ReadUInt16LittleEndian() => BinaryPrimitives.ReadUInt16LittleEndian(Read(stackalloc byte[2]));

    public ushort ReadUInt16BigEndian() => BinaryPrimitives.ReadUInt16BigEndian(Read(stackalloc byte[2]));

    public uint ReadUInt24BigEndian()
    {
        Span<byte> bytes = Read(stackalloc byte[3]);
        return (uint)(bytes[0] << 16 | bytes[1] << 8 | bytes[2]);
    }

    public uint ReadUInt32LittleEndian() => BinaryPrimitives.ReadUInt32LittleEndian(Read(stackalloc byte[4]));

    public uint ReadUInt32BigEndian() => BinaryPrimitives.ReadUInt32BigEndian(Read(stackalloc byte[4]));

    public int ReadInt32BigEndian() => BinaryPrimitives.ReadInt32BigEndian(Read(stackalloc byte[4]));

    /// <summary>
    ///     Reads UTF-8 text up to and past the next NUL byte.
    /// </summary>
    public string ReadNullTerminatedString()
    {
        List<byte> bytes = [];
        for (byte value = ReadByte(); value != 0; value = ReadByte())
        {
            bytes.Add(value);
        }

        return Encoding.UTF8.GetString([.. bytes]);
    }

    /// <summary>
    ///     Reads <paramref name="size"/> bytes and gives the UTF-8 text before the first NUL among them.
    /// </summary>
    public string ReadSizedString(int size)
    {
        Span<byte> bytes = ReadBytes(size);
        int end = bytes.IndexOf((byte)0);
        return Encoding.UTF8.GetString(end < 0 ? bytes : bytes[..end]);
    }

    public void Dispose()
    {
        if (_ownsStream)
        {
            _stream.Dispose();
        }

        GC.SuppressFinalize(this);
    }

    private Span<byte> Read(Span<byte> buffer)
    {
        _stream.ReadExactly(buffer);
        return buffer;
    }
}
