/*
 * Loads and saves a BIG archive. Read parses a little-endian version tag and size, then a
 * big-endian record count and header size, then a table of offset, length and name records, and
 * pulls each payload into memory: RefPack-decompressed for BIG4, raw for BIGF. Zero-length records
 * named sg1 or sg2, or with an empty name, only set the type given to the records that follow, and
 * are not kept in Entries. Write rebuilds the archive from Entries, inserts a marker record
 * wherever the type changes, and places payloads on 64-byte boundaries after the table. Both sides
 * start from the type DAT, so the marker rules in Read and in both loops of Write must stay in
 * step.
 */
using Sdk.IO;

namespace Editor.Lib.Legacy.BIG;

public sealed class BigFile
{
    /// <summary>
    /// Written verbatim after the last table record and before the padding that starts the data
    /// section; these are the 8 extra bytes counted in the header-size field.
    /// </summary>
    private static ReadOnlySpan<byte> BigTocTrailingSignature => [0x4C, 0x32, 0x38, 0x36, 0x15, 0x05, 0x00, 0x00];

    public List<BigFileEntry> Entries { get; } = new();

    public BigFileVersion Version { get; private set; }

    /// <summary>
    /// Record count as stored in the header, including marker records, so it can be larger than
    /// Entries.Count.
    /// </summary>
    public uint FileCount { get; private set; }

    public uint HeaderSize { get; private set; }

    /// <summary>
    /// Table offsets are used as absolute stream positions. Every payload is read eagerly. Throws
    /// InvalidDataException for an unknown version, a record count the stream cannot hold, or a
    /// payload that lies outside the stream.
    /// </summary>
    public static BigFile Read(Stream stream)
    {
        using FileReader reader = new(stream, closeOnDispose: false, leaveOpen: true);

        BigFile bigFile = new();
        BigFileVersion version = (BigFileVersion)reader.ReadUInt32LittleEndian();
        switch (version)
        {
            case BigFileVersion.BIG4:
            case BigFileVersion.BIGF:
            {
                bigFile.Version = version;
                bool isBig4 = version == BigFileVersion.BIG4;

                uint totalArchiveSize = reader.ReadUInt32LittleEndian();

                // Unlike the version and size fields, the count and header size are big-endian.
                uint fileCount = reader.ReadUInt32BigEndian();
                bigFile.FileCount = fileCount;

                uint headerSize = reader.ReadUInt32BigEndian();
                bigFile.HeaderSize = headerSize;

                // Every table entry takes at least 9 bytes (offset, length and name terminator)
                if (fileCount > (reader.Length - reader.Position) / 9)
                {
                    throw new InvalidDataException($"Invalid BigFile, file count {fileCount} exceeds the archive size.");
                }

                bigFile.Entries.Capacity = (int)fileCount;

                // The type carries over from one record to the next until a marker or a file
                // extension changes it, and it starts as DAT, which is also what Write assumes.
                string type = "DAT";
                for (uint i = 0u; i < fileCount; i++)
                {
                    uint offset = reader.ReadUInt32BigEndian();
                    uint length = reader.ReadUInt32BigEndian();
                    string name = reader.ReadNullTerminatedString();

                    // Special case
                    if (length == 0)
                    {
                        // A marker record sets the running type and is skipped, so it never
                        // becomes an entry; a zero-length record with any other name falls through
                        // and is kept as an empty entry.
                        if (name == "sg1")
                        {
                            type = "DDS";
                            continue;
                        }

                        if (name == "sg2")
                        {
                            type = "APT";
                            continue;
                        }

                        if (name.Length == 0)
                        {
                            type = "DAT";
                            continue;
                        }
                    }

                    // An extension overrides the marker type, e.g. 'ui/a.tga' gives TGA; names
                    // without an extension inherit the running type.
                    string ext = System.IO.Path.GetExtension(name);
                    if (!string.IsNullOrEmpty(ext))
                    {
                        type = ext.TrimStart('.').ToUpperInvariant();
                    }

                    byte[]? originalCompressed;
                    byte[] decompressed;
                    if (length == 0)
                    {
                        // For BIG4 an empty array is kept as the original payload, so Write stores
                        // the entry back as empty instead of compressing it; BIGF keeps no
                        // original.
                        originalCompressed = isBig4 ? [] : null;
                        decompressed = [];
                    }
                    else
                    {
                        // Widened to long so that offset plus length cannot wrap around uint.
                        if ((long)offset + length > reader.Length)
                        {
                            throw new InvalidDataException($"Invalid BigFile, entry '{name}' lies outside the archive.");
                        }

                        // The payload lies elsewhere in the stream, so the table position is saved
                        // and restored before the next record is read.
                        long returnPosition = reader.Position;
                        reader.Position = offset;
                        // For BIG4 the raw bytes are kept next to the decompressed copy so an
                        // unmodified entry can be written back byte for byte; Decompress returns a
                        // plain copy when the bytes lack the RefPack magic.
                        originalCompressed = isBig4 ? reader.ReadBytes((int)length) : null;
                        decompressed = isBig4
                            ? RefPackCompression.Decompress(originalCompressed!, (int)length)
                            : reader.ReadBytes((int)length);
                        reader.Position = returnPosition;
                    }

                    bigFile.Entries.Add(
                        new BigFileEntry(name, offset, length, decompressed, type)
                        {
                            OriginalCompressedData = originalCompressed,
                            IsModified = false
                        }
                    );
                }

                return bigFile;
            }
        }

        // Reached for any version value other than BIG4 or BIGF.
        throw new InvalidDataException($"Invalid BigFile, cannot parse BigFile version: {version}");
    }

    /// <summary>
    ///     Serializes the archive back to an in-memory buffer.
    /// </summary>
    public byte[] Write()
    {
        uint versionValue = (uint)Version;
        bool isBig4 = Version == BigFileVersion.BIG4;

        // --- 1. Pre-resolve stored bytes for all entries (in parallel) ---
        List<BigFileEntry> entries = Entries;
        byte[][] storedBytes = new byte[entries.Count][];

        // Each iteration writes only its own slot of storedBytes, so the iterations share no
        // mutable state; BIGF payloads are stored exactly as held in Data.
        Parallel.For(0, entries.Count, i =>
        {
            BigFileEntry e = entries[i];
            if (!isBig4)
            {
                storedBytes[i] = e.Data;
                return;
            }

            // Prefer the original compressed payload if untouched
            if (!e.IsModified && e.OriginalCompressedData is not null)
            {
                storedBytes[i] = e.OriginalCompressedData;
                return;
            }

            // Only recompress if the original was compressed, or unknown (new entry)
            bool origWasCompressed = e.OriginalCompressedData is null
                                     || RefPackCompression.IsCompressed(e.OriginalCompressedData);

            storedBytes[i] = origWasCompressed ? RefPackCompression.Compress(e.Data) : e.Data;
        });

        // --- 2. Compute TOC size and data offsets ---
        uint[] dataOffsets = new uint[entries.Count];

        uint cumulativeData = 0;  // running sum of data blob sizes (including alignment padding between entries)
        uint currentTocSize = 0; // TOC bytes: entry records plus type marker records
        uint typeTripletCount = 0;

        string expectedType = "DAT";

        for (int i = 0; i < entries.Count; i++)
        {
            BigFileEntry entry = entries[i];
            // dataOffsets are relative to the start of the data section; contentDataOffset is
            // added when the table is written.
            dataOffsets[i] = cumulativeData;
            cumulativeData += (uint)storedBytes[i].Length;
            if (i + 1 < entries.Count)
            {
                // Example: a 100-byte payload followed by another entry moves the running offset
                // to 128; no padding follows the last payload.
                cumulativeData = (cumulativeData + 63) & ~63u; // 64-byte alignment padding between entries
            }

            // A record is a 4-byte offset, a 4-byte length, the name and its terminator, counted
            // as one byte per character of the name.
            currentTocSize += (uint)(8 + entry.Name.Length + 1);

            // This test must mirror the marker test in the writing loop, or the table size and
            // record count will not match what is actually written.
            if (entry.InternalType != expectedType)
            {
                expectedType = entry.InternalType;
                string expectedFileType = entry.InternalType switch
                {
                    "DDS" => "sg1",
                    "APT" => "sg2",
                    _ => string.Empty
                };
                currentTocSize += (uint)(8 + expectedFileType.Length + 1);
                typeTripletCount++;
            }

            typeTripletCount++; // the entry's own type triplet
        }

        // FileSize field excludes itself; apply alignment rule before adding total data blob
        uint dataSectionStartOffset = ((currentTocSize + 0x18 + 63) / 64) * 64 - 16;
        uint contentDataOffset = dataSectionStartOffset + 16;
        // With 128 header bytes and 300 data bytes this stores 412, while the buffer created below
        // is sized to 428.
        uint totalFileSize = dataSectionStartOffset + cumulativeData;

        // --- 3. Write ---
        using FileWriter writer = new(new MemoryStream(checked((int)(totalFileSize + 16))));

        writer.WriteUInt32LittleEndian(versionValue);
        writer.WriteUInt32LittleEndian(totalFileSize);
        // The count includes marker records, matching what Read stores as FileCount.
        writer.WriteUInt32BigEndian(typeTripletCount);
        // Covers the 16-byte header, the table and the 8-byte trailer, but not the alignment
        // padding.
        writer.WriteUInt32BigEndian(currentTocSize + 0x10 + 8);
        expectedType = "DAT";

        for (int i = 0; i < entries.Count; i++)
        {
            BigFileEntry entry = entries[i];

            if (entry.InternalType != expectedType)
            {
                expectedType = entry.InternalType;
                string expectedFileType = entry.InternalType switch
                {
                    "DDS" => "sg1",
                    "APT" => "sg2",
                    _ => string.Empty
                };
                // A marker points at the data of the entry it precedes and has length zero (the
                // same bytes in either byte order), which is how Read recognises it together with
                // its name.
                writer.WriteUInt32BigEndian(dataOffsets[i] + contentDataOffset);
                writer.WriteInt32LittleEndian(0);
                writer.WriteNullTerminatedString(expectedFileType);
            }

            // Normal entries with zero-length stored payload (new/cleared entries) use recorded offset
            uint off = storedBytes[i].Length == 0
                ? (entry.IsModified ? 0u : entry.Offset)
                : dataOffsets[i] + contentDataOffset;

            writer.WriteUInt32BigEndian(off);
            writer.WriteInt32BigEndian(storedBytes[i].Length);
            writer.WriteNullTerminatedString(entry.Name);
        }

        writer.WriteBytes(BigTocTrailingSignature);

        // This padding and the padding between payloads must match the 64-byte rounding of step 2,
        // or the offsets already written into the table would be wrong.
        writer.WritePadding(64);

        for (int i = 0; i < entries.Count; i++)
        {
            writer.WriteBytes(storedBytes[i]);
            if (i + 1 < entries.Count)
            {
                writer.WritePadding(64);
            }
        }

        // GetBuffer hands back the stream's internal array without copying it.
        return ((MemoryStream)writer.BaseStream).GetBuffer();
    }
}
