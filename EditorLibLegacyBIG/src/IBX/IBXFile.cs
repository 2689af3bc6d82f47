/*
 * Shared IBX constants: the header tag and version the reader checks, the property type codes, and
 * the two-bit prefixes that choose how many bytes an encoded integer uses.
 */
namespace Editor.Lib.Legacy.BIG.IBX;

public static class IBXFile
{
    public const byte Version = 1;
    public const string FileType = "IBX";

    public static ReadOnlySpan<byte> FileTypeUtf8 => "IBX"u8;

    public static readonly string HeaderSignature = $"{FileType}{Version}";

    public enum PropertyType
    {
        Int = 0,
        Float = 2,
        String = 3,
        Bool = 4,
    }

    public enum LengthId
    {
        TypeAndDataInSameByte = 0,
        OneByteDataLengthId = 64,
        TwoByteDataLengthId = 128,
        FourByteDataLengthId = 192
    }
}
