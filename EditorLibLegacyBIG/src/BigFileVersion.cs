namespace Editor.Lib.Legacy.BIG;

/// <summary>
///     The archive's four-byte magic, read as a little-endian number.
/// </summary>
public enum BigFileVersion : uint
{
    /// <summary>"BIG4": entries are RefPack-compressed.</summary>
    BIG4 = 0x34474942,

    /// <summary>"BIGF": entries are stored as they are.</summary>
    BIGF = 0x46474942
}
