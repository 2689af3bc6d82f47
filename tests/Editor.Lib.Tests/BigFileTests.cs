/*
 * Builds BIG archives byte by byte, reads them back with BigFile and checks entry names, types and
 * data, plus a write-and-reread round trip. It also checks that BIG4 keeps the stored bytes of
 * untouched entries while recompressing edited ones, and that malformed headers are rejected with
 * specific messages. BinaryWriter writes the header's total size little-endian, while the count,
 * the header size and every record field are byte-swapped to big-endian.
 */
using System.Buffers.Binary;
using System.Text;
using Editor.Lib.Legacy.BIG;

namespace Editor.Lib.Tests;

public class BigFileTests
{
    /// <summary>
    ///     Lays out an archive: magic, size, record count, header size, the records (offset, length, name)
    ///     and then each record's stored bytes.
    /// </summary>
    static byte[] BuildArchive(string magic, params (string Name, byte[] Stored)[] records)
    {
        // Each record takes a 4-byte offset, a 4-byte length and a NUL-terminated name, hence 9
        // plus the name's UTF-8 byte count.
        int tocSize = records.Sum(r => 9 + Encoding.UTF8.GetByteCount(r.Name));
        using MemoryStream stream = new();
        using BinaryWriter writer = new(stream);
        writer.Write(Encoding.ASCII.GetBytes(magic));
        // The fixed header is 16 bytes: magic, total size, count and header size, 4 bytes each.
        writer.Write(16 + tocSize + records.Sum(r => r.Stored.Length));
        writer.Write(BinaryPrimitives.ReverseEndianness(records.Length));
        writer.Write(BinaryPrimitives.ReverseEndianness(16 + tocSize));
        int offset = 16 + tocSize;
        foreach ((string name, byte[] stored) in records)
        {
            // Empty records get offset 0 rather than the running offset; only non-empty data
            // advances that offset.
            writer.Write(BinaryPrimitives.ReverseEndianness(stored.Length == 0 ? 0 : offset));
            writer.Write(BinaryPrimitives.ReverseEndianness(stored.Length));
            writer.Write(Encoding.UTF8.GetBytes(name + "\0"));
            offset += stored.Length;
        }

        foreach ((_, byte[] stored) in records)
        {
            writer.Write(stored);
        }

        return stream.ToArray();
    }

    static byte[] Text(string text) => Encoding.UTF8.GetBytes(text);

    static (string, string, string)[] Listing(BigFile bigFile) =>
        bigFile.Entries.Select(e => (e.Name, e.InternalType, Encoding.UTF8.GetString(e.Data))).ToArray();

    [Fact]
    public void BigfArchiveReadsMarkerTypesAndWritesBack()
    {
        using MemoryStream stream = new(BuildArchive("BIGF",
            ("data/readme", Text("plain")),
            ("sg1", []),
            ("kit/crest", Text("dds bytes")),
            ("sg2", []),
            ("menu/main", Text("apt bytes")),
            ("", []),
            ("cfg/table.ibx", Text("ibx bytes"))));

        // The empty records are absent from the expected listing. The entry before any of them is
        // DAT, and the later ones are DDS, APT and IBX.
        BigFile bigFile = BigFile.Read(stream);

        // Read must leave the caller's stream open.
        Assert.True(stream.CanRead);
        Assert.Equal(BigFileVersion.BIGF, bigFile.Version);
        (string, string, string)[] expected =
        [
            ("data/readme", "DAT", "plain"),
            ("kit/crest", "DDS", "dds bytes"),
            ("menu/main", "APT", "apt bytes"),
            ("cfg/table.ibx", "IBX", "ibx bytes")
        ];
        Assert.Equal(expected, Listing(bigFile));

        // Write's output must parse again to the same version and listing.
        BigFile reread = BigFile.Read(new MemoryStream(bigFile.Write()));

        Assert.Equal(BigFileVersion.BIGF, reread.Version);
        Assert.Equal(expected, Listing(reread));
    }

    [Fact]
    public void Big4ArchiveKeepsUntouchedEntriesAndRecompressesChangedOnes()
    {
        byte[] first = Text(string.Concat(Enumerable.Repeat("home kit, away kit, ", 40)));
        byte[] second = Text(string.Concat(Enumerable.Repeat("third kit ", 30)));
        byte[] firstStored = RefPackCompression.Compress(first);
        byte[] secondStored = RefPackCompression.Compress(second);
        BigFile bigFile = BigFile.Read(new MemoryStream(BuildArchive("BIG4",
            ("sg1", []), ("a.dds", firstStored), ("b.dds", secondStored))));

        Assert.Equal(BigFileVersion.BIG4, bigFile.Version);
        // Entries of a BIG4 archive expose their decompressed bytes, not the RefPack stream stored
        // in the archive.
        Assert.Equal([first, second], bigFile.Entries.Select(e => e.Data));

        byte[] changed = Text(string.Concat(Enumerable.Repeat("changed kit ", 50)));
        bigFile.Entries[1].Data = changed;
        // Marking the entry modified is what makes Write compress the new data instead of reusing
        // OriginalCompressedData.
        bigFile.Entries[1].IsModified = true;
        BigFile reread = BigFile.Read(new MemoryStream(bigFile.Write()));

        Assert.Equal(["DDS", "DDS"], reread.Entries.Select(e => e.InternalType));
        // The untouched entry keeps its stored bytes exactly as they were read.
        Assert.Equal(firstStored, reread.Entries[0].OriginalCompressedData);
        Assert.Equal(first, reread.Entries[0].Data);
        Assert.Equal(changed, reread.Entries[1].Data);
        Assert.True(RefPackCompression.IsCompressed(reread.Entries[1].OriginalCompressedData));
        // The rewritten entry is RefPack data and smaller than the 600 raw bytes ("changed kit "
        // is 12 bytes, repeated 50 times).
        Assert.True(reread.Entries[1].OriginalCompressedData!.Length < changed.Length);
    }

    [Fact]
    public void ReadRejectsMalformedArchives()
    {
        byte[] unknownVersion = BuildArchive("BIGX", ("a", Text("x")));
        byte[] countPastSize = BuildArchive("BIGF", ("a", Text("x")));
        // Byte 8 holds the big-endian record count; 1000 records cannot fit in an archive of this
        // size.
        BinaryPrimitives.WriteUInt32BigEndian(countPastSize.AsSpan(8), 1000);
        byte[] entryOutside = BuildArchive("BIGF", ("a", Text("x")));
        // Byte 20 is the first record's length field (16 header bytes plus 4 bytes of offset). A
        // length of 500 from that offset runs past the end of the data.
        BinaryPrimitives.WriteUInt32BigEndian(entryOutside.AsSpan(20), 500);

        Assert.Contains("version", Assert.Throws<InvalidDataException>(() => BigFile.Read(new MemoryStream(unknownVersion))).Message);
        Assert.Contains("file count", Assert.Throws<InvalidDataException>(() => BigFile.Read(new MemoryStream(countPastSize))).Message);
        Assert.Contains("outside", Assert.Throws<InvalidDataException>(() => BigFile.Read(new MemoryStream(entryOutside))).Message);
    }
}
