/*
 * Round-trips a mixed buffer through RefPackCompression, and checks that data without the RefPack
 * magic is handed back unchanged, cut to a requested length.
 */
using Editor.Lib.Legacy.BIG;

namespace Editor.Lib.Tests;

public class RefPackCompressionTests
{
    [Fact]
    public void CompressedDataDecompressesToTheSameBytes()
    {
        // A fixed seed makes the random blocks, and so the compressed size, repeatable.
        Random random = new(7);
        byte[] block = new byte[3000];
        random.NextBytes(block);
        List<byte> source = [];
        source.AddRange(block);
        source.AddRange(new byte[5000]);                                   // long run: overlapping matches past 1028 bytes
        source.AddRange(Enumerable.Range(0, 900).Select(i => (byte)"abc"[i % 3])); // short overlapping period
        source.AddRange(block[..60]);                                       // short far match, 3-byte form
        byte[] filler = new byte[70000];
        random.NextBytes(filler);
        source.AddRange(filler);
        source.AddRange(block);                                             // match past 65536 bytes back, 4-byte form
        source.AddRange([1, 2]);
        byte[] data = [.. source];

        byte[] compressed = RefPackCompression.Compress(data);

        Assert.True(RefPackCompression.IsCompressed(compressed));
        // The zero run, the abc run and the repeated blocks add up to about 8960 bytes, so saving
        // more than 8000 shows they were matched rather than stored literally.
        Assert.True(compressed.Length < data.Length - 8000);
        Assert.Equal(data, RefPackCompression.Decompress(compressed));
    }

    [Fact]
    public void DataWithoutTheMagicIsPassedThrough()
    {
        byte[] data = [1, 2, 3, 4, 5, 6];

        Assert.False(RefPackCompression.IsCompressed(data));
        // The second argument caps the output, so only the first four bytes come back.
        Assert.Equal(data[..4], RefPackCompression.Decompress(data, 4));
    }
}
