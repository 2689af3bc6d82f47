// Editor.Lib.Utilities.TextureUtils beside the texture stand-ins, since it works on their formats:
// PNG conversion (BCnEncoder.Net and ImageSharp), block sizes, format names and Direct3D 11
// textures (Vortice). A texture's format number is DXGI's.
using System.Runtime.InteropServices;
using BCnEncoder.Decoder;
using BCnEncoder.Shared;
using DirectXTexNet;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Sdk.Resources;
using Vortice.Direct3D11;
using Vortice.DXGI;

namespace Editor.Lib.Utilities;

public static class TextureUtils
{
    /// <summary>The first mip of the first slice as a PNG, in a stream at position 0.</summary>
    /// <exception cref="NotSupportedException">The format is neither BC nor RGBA8.</exception>
    public static MemoryStream ConvertTextureToPngStream(Texture texture)
    {
        Format format = (Format)texture.PixelFormatInt32;
        CompressionFormat compression = format switch
        {
            Format.BC1_UNorm or Format.BC1_UNorm_SRgb => CompressionFormat.Bc1WithAlpha,
            Format.BC2_UNorm or Format.BC2_UNorm_SRgb => CompressionFormat.Bc2,
            Format.BC3_UNorm or Format.BC3_UNorm_SRgb => CompressionFormat.Bc3,
            Format.BC4_UNorm => CompressionFormat.Bc4,
            Format.BC5_UNorm => CompressionFormat.Bc5,
            Format.BC7_UNorm or Format.BC7_UNorm_SRgb => CompressionFormat.Bc7,
            Format.R8G8B8A8_UNorm or Format.R8G8B8A8_UNorm_SRgb => CompressionFormat.Rgba,
            _ => throw new NotSupportedException($"Cannot convert {texture.PixelFormat} to PNG.")
        };

        byte[] mip = new byte[texture.MipSizes[0]];
        texture.Data.Position = 0;
        texture.Data.ReadExactly(mip);
        ColorRgba32[] pixels = new BcDecoder().DecodeRaw(mip, texture.Width, texture.Height, compression);

        using Image<Rgba32> image = Image.LoadPixelData<Rgba32>(MemoryMarshal.AsBytes(pixels.AsSpan()), texture.Width, texture.Height);
        MemoryStream png = new();
        image.SaveAsPng(png);
        png.Position = 0;
        return png;
    }

    /// <summary>The bytes of a 4x4 block of pixels.</summary>
    public static int GetFormatBlockSize(DXGI_FORMAT format) => (int)FormatHelper.GetBitsPerPixel((Format)format) * 2;

    public static string ConvertPixelFormatToString(Texture texture) => texture.PixelFormat;

    /// <summary>The DXGI format for a texture's format number, in its sRGB form when asked and there is one.</summary>
    public static Format FrostbiteRenderFormatToDxgiFormat(int pixelFormat, bool srgb)
    {
        Format format = (Format)pixelFormat;
        return srgb && Enum.TryParse($"{format}_SRgb", out Format srgbFormat) ? srgbFormat : format;
    }

    /// <summary>
    ///     A shader-readable texture of the texture's size, format, slices and mips, filled with its data.
    ///     The stand-in keeps no lookup of loaded textures, so <paramref name="updateLookup"/> changes nothing.
    /// </summary>
    public static unsafe ID3D11Texture2D LoadTexture(ID3D11Device device, Texture texture, bool updateLookup = true)
    {
        Format format = (Format)texture.PixelFormatInt32;
        bool isCube = texture.Type == TextureType.TT_Cube;
        uint sliceCount = isCube ? 6u : texture.Depth;
        byte[] data = new byte[texture.Data.Length];
        texture.Data.Position = 0;
        texture.Data.ReadExactly(data);

        SubresourceData[] subresources = new SubresourceData[sliceCount * texture.MipmapCount];
        fixed (byte* pointer = data)
        {
            long offset = 0;
            for (int i = 0; i < subresources.Length; i++)
            {
                int mip = i % texture.MipmapCount;
                FormatHelper.GetSurfaceInfo(format, Math.Max(1u, (uint)texture.Width >> mip), Math.Max(1u, (uint)texture.Height >> mip),
                    out uint rowPitch, out uint slicePitch);
                subresources[i] = new SubresourceData(pointer + offset, rowPitch, slicePitch);
                offset += texture.MipSizes[mip];
            }

            return device.CreateTexture2D(format, texture.Width, texture.Height, sliceCount, (uint)texture.MipmapCount, subresources,
                miscFlags: isCube ? ResourceOptionFlags.TextureCube : ResourceOptionFlags.None);
        }
    }

    /// <summary>A shader-readable single-mip BC3 texture of the atlas.</summary>
    public static unsafe ID3D11Texture2D LoadTexture(ID3D11Device device, AtlasTexture atlasTexture)
    {
        byte[] data = new byte[atlasTexture.Data.Length];
        atlasTexture.Data.Position = 0;
        atlasTexture.Data.ReadExactly(data);
        FormatHelper.GetSurfaceInfo(Format.BC3_UNorm, atlasTexture.Header.Width, atlasTexture.Header.Height, out uint rowPitch, out uint slicePitch);
        fixed (byte* pointer = data)
        {
            return device.CreateTexture2D(Format.BC3_UNorm, atlasTexture.Header.Width, atlasTexture.Header.Height, 1, 1,
                [new SubresourceData(pointer, rowPitch, slicePitch)]);
        }
    }
}
