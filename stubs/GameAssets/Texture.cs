// Stand-in for the game's textures (Sdk.Resources Texture, AtlasTexture, TextureType, TextureFlags).
// The game's resource format can't be had here: a texture holds what it is given, and one made
// from a game resource stream reads nothing of it.
using Sdk.Games;
using Sdk.Managers;

namespace Sdk.Resources;

public enum TextureType
{
    TT_2d,
    TT_Cube
}

[Flags]
public enum TextureFlags
{
    SrgbGamma = 1
}

public sealed class Texture : IDisposable
{
    /// <summary>A texture read from a game resource: the stand-in reads nothing, so it is empty.</summary>
    public Texture(GameInfo game, Stream resourceStream, AssetManager assetManager, bool loadData)
        : this(TextureType.TT_2d, "UNKNOWN", 0, 0)
    {
    }

    /// <param name="pixelFormat">The format's DXGI name, such as BC3_UNORM.</param>
    public Texture(TextureType type, string pixelFormat, ushort width, ushort height, ushort depth = 1)
    {
        Type = type;
        PixelFormat = pixelFormat;
        Width = width;
        Height = height;
        Depth = depth;
    }

    public TextureType Type { get; }

    public string PixelFormat { get; }

    /// <summary>The format's DXGI number.</summary>
    public int PixelFormatInt32 => (int)Enum.Parse<Vortice.DXGI.Format>(PixelFormat, ignoreCase: true);

    public ushort Width { get; }

    public ushort Height { get; }

    public ushort Depth { get; }

    public TextureFlags Flags { get; set; }

    public int MipmapCount { get; private set; }

    /// <summary>The byte count of each mip level of one slice.</summary>
    public uint[] MipSizes { get; private set; } = [];

    /// <summary>Every slice's mips in turn.</summary>
    public Stream Data { get; private set; } = new MemoryStream();

    /// <summary>
    ///     Records the mip count and each mip's byte size from the texture's size and the bytes of a 4x4
    ///     block. The stand-in takes no size from <paramref name="dataSize"/> or <paramref name="game"/>.
    /// </summary>
    public void CalculateMipmapData(uint mipCount, int blockSize, bool isCompressed, uint dataSize, GameInfo? game)
    {
        MipmapCount = (int)mipCount;
        MipSizes = new uint[mipCount];
        for (int mip = 0; mip < mipCount; mip++)
        {
            uint width = Math.Max(1u, (uint)Width >> mip);
            uint height = Math.Max(1u, (uint)Height >> mip);
            MipSizes[mip] = isCompressed
                ? (width + 3) / 4 * ((height + 3) / 4) * (uint)blockSize
                : width * height * (uint)blockSize / 16;
        }
    }

    public void SetData(byte[] data)
    {
        Data.Dispose();
        Data = new MemoryStream(data);
    }

    public void Dispose() => Data.Dispose();
}

public readonly record struct AtlasTextureHeader(ushort Width, ushort Height);

/// <summary>A BC3 texture atlas: its header's size and its single mip's blocks.</summary>
public sealed class AtlasTexture(AtlasTextureHeader header, Stream data)
{
    public AtlasTextureHeader Header { get; } = header;

    public Stream Data { get; } = data;
}
