namespace Editor.Lib.Legacy.BIG;

/// <summary>
///     One file of a BIG archive.
/// </summary>
public sealed class BigFileEntry(string name, uint offset, uint length, byte[] data, string internalType)
{
    public string Name { get; } = name;

    /// <summary>
    ///     Where the stored bytes start in the archive it was read from.
    /// </summary>
    public uint Offset { get; } = offset;

    /// <summary>
    ///     The stored (for BIG4, compressed) byte count in the archive it was read from.
    /// </summary>
    public uint Length { get; } = length;

    /// <summary>
    ///     The uncompressed bytes. A caller that replaces them sets <see cref="IsModified"/>.
    /// </summary>
    public byte[] Data { get; set; } = data;

    /// <summary>
    ///     The type the archive's marker records and the name's extension give, such as DAT, DDS or APT.
    /// </summary>
    public string InternalType { get; } = internalType;

    /// <summary>
    ///     The stored bytes of a BIG4 entry as read, written back while the entry is unmodified.
    /// </summary>
    public byte[]? OriginalCompressedData { get; init; }

    /// <summary>
    ///     True for an entry a caller creates or changes, which is then compressed again on write.
    /// </summary>
    public bool IsModified { get; set; } = true;
}
