/*
 * Builds tiny block-compressed textures by hand, runs them through the two preview classes and
 * decodes the PNG they copy out, checking the image size and pixel colours. A last test checks how
 * a preview classifies slices, alpha and sRGB from the texture's type, depth, format and flags.
 */
using Fifa_Tool.Controls.Screens;
using Sdk.Resources;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace Desktop.Tests;

public class TexturePreviewTests
{
    static readonly Rgba32 Red = new(255, 0, 0, 255);
    static readonly Rgba32 Green = new(0, 255, 0, 255);
    static readonly Rgba32 Blue = new(0, 0, 255, 255);

    /// <summary>A BC1 block of one RGB565 colour: colour 0 above colour 1, every index 0.</summary>
    static byte[] Bc1Block(ushort rgb565) => [(byte)rgb565, (byte)(rgb565 >> 8), 0, 0, 0, 0, 0, 0];

    static Image<Rgba32> Decode(MemoryStream png)
    {
        // CopyToPng must hand back a stream already rewound to the start, or the load would see no
        // data.
        Assert.Equal(0, png.Position);
        return Image.Load<Rgba32>(png);
    }

    [Fact]
    public void TexturePreviewCopiesTheFirstMipAsPng()
    {
        using Texture texture = new(TextureType.TT_2d, "BC1_UNORM", 8, 4);
        texture.CalculateMipmapData(1, 8, true, 16, game: null);
        // An 8×4 image is two 4×4 blocks side by side, the left one red (RGB565 0xF800) and the
        // right one green (0x07E0), so columns 0–3 and 4–7 are checked separately.
        texture.SetData([.. Bc1Block(0xF800), .. Bc1Block(0x07E0)]);

        using Image<Rgba32> image = Decode(new TexturePreview(texture).CopyToPng());

        Assert.Equal((8, 4), (image.Width, image.Height));
        Assert.Equal(Red, image[0, 0]);
        Assert.Equal(Red, image[3, 3]);
        Assert.Equal(Green, image[4, 0]);
        Assert.Equal(Green, image[7, 3]);
    }

    [Fact]
    public void AtlasTexturePreviewCopiesItsBc3BlocksAsPng()
    {
        MemoryStream data = new();
        // A BC3 block is eight alpha bytes followed by a BC1 colour block. Alpha 0 is 255 and
        // every index is 0, so every pixel is opaque, and the colour part is pure blue.
        data.Write([255, 0, 0, 0, 0, 0, 0, 0, .. Bc1Block(0x001F)]);
        AtlasTexturePreview preview = new(new AtlasTexture(new AtlasTextureHeader(4, 4), data));

        using Image<Rgba32> image = Decode(preview.CopyToPng());

        Assert.Equal((4, 4), (image.Width, image.Height));
        Assert.Equal(Blue, image[0, 0]);
        Assert.Equal(Blue, image[3, 3]);
    }

    [Fact]
    public void TexturePreviewRules()
    {
        TexturePreview Preview(TextureType type, string format, ushort depth = 1, TextureFlags flags = default) =>
            new(new Texture(type, format, 4, 4, depth) { Flags = flags });

        // Depth 6 on a cube gives a cube, depth 3 on a plain 2D texture gives an array, and the
        // default depth of 1 gives no slices at all.
        Assert.Equal(TextureSliceKind.Cube, Preview(TextureType.TT_Cube, "BC3_UNORM", 6).SliceKind);
        Assert.Equal(TextureSliceKind.Array, Preview(TextureType.TT_2d, "BC3_UNORM", 3).SliceKind);
        Assert.Equal(TextureSliceKind.None, Preview(TextureType.TT_2d, "BC3_UNORM").SliceKind);

        Assert.False(Preview(TextureType.TT_2d, "BC1_UNORM_SRGB").HasAlphaChannel);
        Assert.True(Preview(TextureType.TT_2d, "BC3_UNORM").HasAlphaChannel);

        // sRGB is on by default either for a format name ending in _SRGB or when the SrgbGamma
        // flag is set.
        Assert.True(Preview(TextureType.TT_2d, "BC1_UNORM_SRGB").DefaultSrgb);
        Assert.True(Preview(TextureType.TT_2d, "BC3_UNORM", flags: TextureFlags.SrgbGamma).DefaultSrgb);
        Assert.False(Preview(TextureType.TT_2d, "BC3_UNORM").DefaultSrgb);
    }
}
