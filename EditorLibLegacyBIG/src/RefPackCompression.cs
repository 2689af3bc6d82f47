/*
 * Implements the RefPack LZ-style format used for BIG4 payloads. A compressed buffer is a two-byte
 * magic (bytes 0x10 0xFB), a 24-bit big-endian decompressed size, and then a stream of control
 * bytes. Each control byte either copies 4 to 112 literal bytes, or emits 0 to 3 literals followed
 * by a back-reference of 3 to 1028 bytes from up to 131072 back; a stop byte carrying the last 0
 * to 3 literals ends the stream. Decompress replays this into a buffer of the declared size.
 * Compress finds matches with hash chains in EncodeBodyRef and picks the shortest token for each,
 * using the same bit layout the decoder reads.
 */
using System.Buffers;
using System.Buffers.Binary;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Sdk.IO;

namespace Editor.Lib.Legacy.BIG;

public static class RefPackCompression
{
    private const ushort RefPackMagic = 0xFB10; // 64272
    /// <summary>
    /// Bucket count for the 3-byte hash; it is a power of two so HashAtRef can mask instead of
    /// taking a remainder.
    /// </summary>
    private const int RefHashSize = 16384;

    /// <inheritdoc cref="Decompress(byte[], int)" />
    public static byte[] Decompress(byte[] compressedData)
    {
        ArgumentNullException.ThrowIfNull(compressedData);
        return Decompress(compressedData, compressedData.Length);
    }

    /// <summary>
    ///     Decompresses RefPack-compressed data from a buffer.
    /// </summary>
    /// <param name="buffer">Compressed data. Must not be modified until after call has returned.</param>
    /// <param name="count">The count of bytes in the array.</param>
    /// <returns>Decompressed data.</returns>
    public static byte[] Decompress(byte[] buffer, int count)
    {
        ArgumentNullException.ThrowIfNull(buffer);

        using FileReader reader = new(new MemoryStream(buffer, 0, count));
        // The magic is read little-endian, so it matches the bytes 0x10 0xFB that IsCompressed
        // checks; any other input is returned as a copy of its first count bytes.
        if (reader.ReadUInt16LittleEndian() is not RefPackMagic)
        {
            // Not compressed, return original data trimmed to size
            byte[] uncompressed = new byte[count];
            Buffer.BlockCopy(buffer, 0, uncompressed, 0, count);
            return uncompressed;
        }

        // The output is sized from the 24-bit header; a token that would write past it throws
        // instead of growing the array.
        byte[] decompress = new byte[reader.ReadUInt24BigEndian()];
        int index = 0;

        // Decoding ends at a stop byte (0xFC to 0xFF) or when the input runs out.
        while (reader.Position < reader.Length)
        {
            byte first = reader.ReadByte();

            int plainCount;
            int copyCount;
            int copyOffset;

            // Two-byte token: the low 2 bits are literals, bits 2 to 4 give a length of 3 to 10,
            // and bits 5 and 6 with the next byte give a distance of 1 to 1024. For example, 0x1D
            // 0x05 means 1 literal, then copy 10 bytes from 6 back.
            if (first < 0x80)
            {
                int second = reader.ReadByte();

                plainCount = first & 0x03;
                copyCount = ((first & 0x1C) >> 2) + 3;
                copyOffset = ((first & 0x60) << 3) + second + 1;
            }
            else if (first < 0xC0)
            {
                // Three-byte token: the length (4 to 67) comes from the low 6 bits of the first
                // byte, the literal count from the top 2 bits of the second, and the distance (1
                // to 16384) from the rest.
                byte second = reader.ReadByte();
                int third = reader.ReadByte();

                plainCount = (second & 0xC0) >> 6 & 0x03;
                copyCount = (first & 0x3F) + 4;
                copyOffset = ((second & 0x3F) << 8) + third + 1;
            }
            else if (first >= 0xE0)
            {
                // 0xE0 to 0xFB is a literal-only run of 4 to 112 bytes in steps of 4; 0xFC to 0xFF
                // ends the stream with 0 to 3 literals.
                if (first < 0xFC)
                {
                    plainCount = ((first & 0x1F) << 2) + 4;
                    copyCount = 0;
                    copyOffset = 0;
                }
                else
                {
                    int lastPlainCount = first & 0x03;
                    if (lastPlainCount > 0)
                    {
                        reader.ReadBytes(decompress.AsSpan(index, lastPlainCount));
                        index += lastPlainCount;
                    }

                    break;
                }
            }
            else
            {
                // Four-byte token: bits 2 and 3 of the first byte with the fourth byte give a
                // length of 5 to 1028, and bit 4 with the next two bytes gives a distance of up to
                // 131072.
                int second = reader.ReadByte();
                int third = reader.ReadByte();
                int fourth = reader.ReadByte();

                plainCount = first & 0x03;
                copyCount = ((first & 0x0C) << 6) + fourth + 5;
                copyOffset = ((first & 0x10) << 12) + (second << 8) + third + 1;
            }

            // Literals always come before the copy, so the copy distance counts back from the end
            // of them.
            if (plainCount > 0)
            {
                reader.ReadBytes(decompress.AsSpan(index, plainCount));
                index += plainCount;
            }

            if (copyCount > 0)
            {
                int offset = index - copyOffset;

                // Ref pack supports overlapping copies
                if (copyOffset >= copyCount)
                {
                    // Source and destination cannot overlap here, so a block copy gives the same
                    // result as the byte loop.
                    Span<byte> span = decompress.AsSpan(offset, copyCount);
                    span.CopyTo(decompress.AsSpan(index));
                    index += copyCount;
                }
                else
                {
                    // When the distance is shorter than the length, bytes written earlier in this
                    // same copy are read again, which repeats a pattern. For example, distance 1
                    // and length 5 repeats the previous byte five times, which a block copy would
                    // not do.
                    for (int i = 0; i < copyCount; i++)
                    {
                        decompress[index++] = decompress[offset + i];
                    }
                }
            }
        }

        return decompress;
    }

    /// <summary>
    /// Only the two magic bytes are checked, so a raw payload that happens to start with them is
    /// reported as compressed.
    /// </summary>
    public static bool IsCompressed(ReadOnlySpan<byte> data) => data.Length >= 2 && data[0] == 0x10 && data[1] == 0xFB;

    /// <summary>
    ///     Compresses data using RefPack with a 131071-byte history window (1028 match length).
    /// </summary>
    /// <param name="source">Raw input bytes.</param>
    /// <returns>RefPack-compressed container (starts with 0x10 0xFB and length in 3 bytes, big-endian).</returns>
    public static byte[] Compress(byte[] source)
    {
        ArgumentNullException.ThrowIfNull(source);

        if (source.Length > 0xFFFFFF)
        {
            // 3-byte size header limit (16,777,215)
            throw new NotSupportedException(
                "Compression for inputs > 16,777,215 bytes is not supported (3-byte size header)."
            );
        }

        byte[] compressedBody = EncodeBodyRef(source);

        // Container = 2B magic + 3B size + body
        byte[] output = new byte[2 + 3 + compressedBody.Length];

        // Magic 0x10FB
        BinaryPrimitives.WriteUInt16LittleEndian(output.AsSpan(0, 2), RefPackMagic);

        // 3-byte big-endian uncompressed length
        int uncLen = source.Length;
        // Written byte by byte in big-endian order; for example, 70000 bytes gives 0x01 0x11 0x70.
        output[2] = (byte)((uncLen >> 16) & 0xFF);
        output[3] = (byte)((uncLen >> 8) & 0xFF);
        output[4] = (byte)(uncLen & 0xFF);

        compressedBody.CopyTo(output.AsSpan(5));

        return output;
    }

    /// <summary>
    ///     Reference encoder body:
    ///     - history window of up to 131071 bytes
    ///     - maxMatchLength = 1028 (clamped to remaining bytes)
    /// </summary>
    private static byte[] EncodeBodyRef(byte[] from)
    {
        int fromLength = from.Length;

        // Hash head and chain
        int[] hash = ArrayPool<int>.Shared.Rent(RefHashSize);
        // hash holds the newest position in each bucket, and prev links each position to the
        // previous one in the same bucket, indexed modulo 131072. Both start at zero, which also
        // stands for empty, because the search never accepts a head below 1.
        int[] prev = ArrayPool<int>.Shared.Rent(131072);

        // Rented arrays may be larger than asked for and may hold old data, so the part in use is
        // cleared.
        Array.Clear(hash, 0, RefHashSize);
        Array.Clear(prev, 0, 131072);

        // Worst-case literal expansion approx length + length/64 + 64
        int cap = fromLength + fromLength / 64 + 64;
        byte[] tempBuf = ArrayPool<byte>.Shared.Rent(cap);
        int tempIndex = 0;

        try
        {
            // Acquire reference to raw data
            ref byte refData = ref MemoryMarshal.GetArrayDataReference(from);

            int plainCount = 0;
            int sourceIndex = 0;
            int outIx = 0;
            // dataSize is the number of bytes left from sourceIndex, minus 4. The loop runs while
            // at least 4 bytes remain, which keeps HashAtRef's 3-byte read in range.
            int dataSize = fromLength - 4;

            while (dataSize >= 0)
            {
                // These three track the best match so far: its stored distance, its length and its
                // token size. Starting both sizes at 2 means a candidate must save more bytes than
                // its token costs.
                int matchedIndex = 0;
                int maxLength = 2;
                int maxOffsetLength = 2;

                // Matches stop 4 bytes short of the end, so MatchLength's 8-byte reads stay inside
                // the array.
                int maxMatchLength = dataSize < 1028 ? dataSize : 1028;

                int hashed = HashAtRef(ref refData, sourceIndex);
                int head = hash[hashed];

                // Candidates more than 131071 bytes back are beyond the reach of the 4-byte token;
                // the floor of 1 also excludes position 0, whose value is the same as an empty
                // slot.
                int windowStart = Math.Max(sourceIndex - 131071, 1);

                if (head >= windowStart)
                {
                    do
                    {
                        // Before the full comparison, the byte at offset maxLength is tested,
                        // because any longer match must also agree there.
                        int ptr = head;

                        // Candidate-speed-up: prefer longer matches
                        if (sourceIndex + maxLength < fromLength &&
                            ptr + maxLength < fromLength &&
                            Unsafe.Add(ref refData, sourceIndex + maxLength) == Unsafe.Add(ref refData, ptr + maxLength))
                        {
                            int matched = MatchLength(from, sourceIndex, ptr, maxMatchLength);

                            if (matched > maxLength)
                            {
                                // The distance is stored minus one and the decoder adds the 1
                                // back, so a copy starting at the byte just before sourceIndex is
                                // stored as 0.
                                int realOffset = sourceIndex - 1 - ptr;

                                // Picks the shortest token that fits: 2 bytes for a distance under
                                // 1024 and a length up to 10, 3 bytes for under 16384 and up to
                                // 67, otherwise 4.
                                int currentOffsetLength =
                                    realOffset < 1024 && matched <= 10 ? 2 :
                                    realOffset < 16384 && matched <= 67 ? 3 :
                                    /* else */                          4;

                                // Compares bytes saved after paying for the token. For example,
                                // length 3 at distance 2000 needs a 3-byte token, saves nothing,
                                // and loses to the starting 2 - 2.
                                if (matched - currentOffsetLength > maxLength - maxOffsetLength)
                                {
                                    maxLength = matched;
                                    maxOffsetLength = currentOffsetLength;
                                    matchedIndex = realOffset;

                                    // 1028 is the longest length any token can encode, so the
                                    // search stops there.
                                    if (maxLength >= 1028)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        // Chains run from the newest position to the oldest, so the walk ends at
                        // the first candidate before windowStart.
                        head = prev[head & 131071];
                    } while (head >= windowStart);
                }

                // No worthwhile match: emit this byte as a literal
                if (maxOffsetLength >= maxLength || dataSize < 4)
                {
                    // Add to hash chain
                    prev[sourceIndex & 131071] = hash[hashed];
                    // Literal positions also enter the hash chains so later data can match against
                    // them; the literal bytes themselves are copied out later, starting at outIx.
                    hash[hashed] = sourceIndex;

                    // Literal
                    ++plainCount;
                    ++sourceIndex;
                    --dataSize;
                    continue;
                }

                // Emit pending literal runs
                while (plainCount > 3)
                {
                    // Runs are flushed in multiples of 4, so the remainder of 0 to 3 fits the
                    // 2-bit literal field of the match token that follows.
                    int lit = plainCount & ~3; // up to 112 per token
                    if (lit > 0x1C * 4) lit = 0x1C * 4; // 0xE0..0xFB => up to 112

                    plainCount -= lit;

                    // Example: 8 literals give 0xE1, which the decoder reads as (0x01 << 2) + 4 =
                    // 8; 112 literals give 0xFB.
                    tempBuf[tempIndex++] = (byte)(0xE0 + (lit >> 2) - 1);
                    Buffer.BlockCopy(from, outIx, tempBuf, tempIndex, lit);
                    tempIndex += lit;
                    outIx += lit;
                }

                // Encode the match
                switch (maxOffsetLength)
                {
                    case 2:
                        // Distance bits 8 and 9 go to bits 5 and 6, length minus 3 to bits 2 to 4,
                        // and the literals to bits 0 and 1. For example, distance 5, length 10 and
                        // 1 literal give 0x1D 0x05.
                        tempBuf[tempIndex++] = (byte)((matchedIndex >> 8 << 5) + ((maxLength - 3) << 2) + plainCount);
                        tempBuf[tempIndex++] = (byte)matchedIndex;
                        break;

                    case 3:
                        tempBuf[tempIndex++] = (byte)(0x80 + (maxLength - 4));
                        tempBuf[tempIndex++] = (byte)((plainCount << 6) + ((matchedIndex >> 8) & 0x3F));
                        tempBuf[tempIndex++] = (byte)matchedIndex;
                        break;

                    default: // 4-byte encoding
                        // Distance bit 16 goes to bit 4, and bits 8 and 9 of length minus 5 go to
                        // bits 2 and 3; the last byte holds the low 8 bits of length minus 5.
                        tempBuf[tempIndex++] = (byte)(0xC0 + (matchedIndex >> 16 << 4) + ((maxLength - 5) >> 8 << 2) + plainCount);
                        tempBuf[tempIndex++] = (byte)(matchedIndex >> 8);
                        tempBuf[tempIndex++] = (byte)matchedIndex;
                        tempBuf[tempIndex++] = (byte)(maxLength - 5);
                        break;
                }

                if (plainCount > 0)
                {
                    // The 0 to 3 leftover literals follow the token, and the decoder reads them
                    // before it performs the copy.
                    Buffer.BlockCopy(from, outIx, tempBuf, tempIndex, plainCount);
                    tempIndex += plainCount;
                    plainCount = 0;
                }

                // Insert 'maxLength' (<= 1028 for RefPack) substrings into the hash-chain
                for (int i = 0; i < maxLength; i++)
                {
                    // The last two positions are not hashed because their 3-byte read would run
                    // past the end.
                    if (sourceIndex + 2 >= fromLength)
                    {
                        sourceIndex++;
                    }
                    else
                    {
                        int h = HashAtRef(ref refData, sourceIndex);
                        prev[sourceIndex & 131071] = hash[h];
                        hash[h] = sourceIndex;
                        sourceIndex++;
                    }
                }

                // Everything before this point has been emitted, so the next literal run starts
                // after the match.
                outIx = sourceIndex;
                dataSize -= maxLength;
            }

            // Trailing bytes
            dataSize += 4;
            // The loop leaves dataSize at -1, or lower for inputs under 4 bytes, so adding 4 back
            // gives the unencoded tail; plainCount then holds every byte still to be emitted.
            plainCount += dataSize;

            while (plainCount > 3)
            {
                int lit = plainCount & ~3;
                if (lit > 0x1C * 4) lit = 0x1C * 4;

                plainCount -= lit;
                tempBuf[tempIndex++] = (byte)(0xE0 + (lit >> 2) - 1);
                Buffer.BlockCopy(from, outIx, tempBuf, tempIndex, lit);
                tempIndex += lit;
                outIx += lit;
            }

            // The stop byte carries the final 0 to 3 literals; an empty input encodes as just
            // 0xFC.
            tempBuf[tempIndex++] = (byte)(0xFC + plainCount);
            if (plainCount > 0)
            {
                Buffer.BlockCopy(from, outIx, tempBuf, tempIndex, plainCount);
                tempIndex += plainCount;
            }

            // Copies out exactly the bytes written, since the rented buffer may be larger.
            byte[] result = new byte[tempIndex];
            Buffer.BlockCopy(tempBuf, 0, result, 0, tempIndex);
            return result;
        }
        finally
        {
            ArrayPool<int>.Shared.Return(hash);
            ArrayPool<int>.Shared.Return(prev);
            ArrayPool<byte>.Shared.Return(tempBuf);
        }
    }

    /// <summary>
    ///     Computes a RefPack hash for the 3 bytes at <paramref name="index"/> using unsafe/ref access.
    /// </summary>
    /// <param name="refData">Ref to start of array.</param>
    /// <param name="index">Index of first byte being read.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int HashAtRef(ref byte refData, int index)
    {
        // Reads index to index + 2 without bounds checks, so callers must keep index + 2 below the
        // array length. For example, bytes 1, 2, 3 hash to 1089 + 66 + 3 = 1158.
        byte b0 = Unsafe.Add(ref refData, index + 0);
        int b1 = Unsafe.Add(ref refData, index + 1);
        int b2 = Unsafe.Add(ref refData, index + 2);
        return (b0 * 1089 + b1 * 33 + b2) & (RefHashSize - 1);
    }

    /// <summary>
    ///     Determines the number of matching bytes between data[s] and data[d], up to maxMatch.
    ///     Compares 8 bytes at a time using unaligned reads, bails on the first mismatch.
    ///     Uses TrailingZeroCount to count matching bytes from the XOR result.
    /// </summary>
    /// <param name="data">Full source buffer.</param>
    /// <param name="s">Search start. (in arr->data[ip+1])</param>
    /// <param name="d">Candidate to match. (in ref-ptr data)</param>
    /// <param name="maxMatch">Compare all matching bytes up to this value.</param>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static int MatchLength(byte[] data, int s, int d, int maxMatch)
    {
        // There are no bounds checks here, so the caller must keep s + maxMatch and d + maxMatch
        // inside the array.
        ref byte rs = ref MemoryMarshal.GetArrayDataReference(data);

        int i = 0;
        while (i + 8 <= maxMatch)
        {
            ulong a = Unsafe.ReadUnaligned<ulong>(ref Unsafe.Add(ref rs, s + i));
            ulong b = Unsafe.ReadUnaligned<ulong>(ref Unsafe.Add(ref rs, d + i));
            ulong x = a ^ b;

            if (x != 0)
            {
                // XOR has nonzero bits where bytes differ. Count trailing zero bits
                // and divide by 8 (number of trailing matching bytes).
                int matchedBytes = BitOperations.TrailingZeroCount(x) >> 3;
                return i + matchedBytes;
            }

            i += 8;
        }

        // finish the tail of the string
        while (i < maxMatch && Unsafe.Add(ref rs, s + i) == Unsafe.Add(ref rs, d + i))
        {
            i++;
        }

        // The result never exceeds maxMatch.
        return i;
    }
}
