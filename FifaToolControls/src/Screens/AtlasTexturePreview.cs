/*
 * Adapts an atlas texture to the preview interface by reporting fixed values for it: one mip, one
 * slice, BC3 format, alpha present and no sRGB toggle. GPU upload goes through LoadTexture. PNG
 * export rebuilds a one-level BC3 texture from the atlas's raw block bytes and converts that.
 */
using System;
using DirectXTexNet;
using Sdk.Resources;
using System.IO;
using Vortice.Direct3D11;
using Vortice.DXGI;

using static Editor.Lib.Utilities.TextureUtils;

namespace Fifa_Tool.Controls.Screens
{
    public sealed class AtlasTexturePreview : IPreviewTexture
    {
        readonly AtlasTexture _atlasTexture;

        public AtlasTexturePreview(AtlasTexture atlasTexture)
        {
            _atlasTexture = atlasTexture ?? throw new ArgumentNullException(nameof(atlasTexture));
        }

        public int Width => _atlasTexture.Header.Width;
        public int Height => _atlasTexture.Header.Height;
        public int MipmapCount => 1;
        public int Depth => 1;
        public TextureSliceKind SliceKind => TextureSliceKind.None;
        public bool HasAlphaChannel => true;
        public bool SupportsSrgbToggle => false;
        public bool DefaultSrgb => false;
        public string FormatLabel => "BC3";

        public ID3D11Texture2D CreateGpuTexture(ID3D11Device device) => LoadTexture(device, _atlasTexture);

        /// <summary>
        /// Reads the format back from the texture that CreateGpuTexture made, so the view matches
        /// whatever LoadTexture chose.
        /// </summary>
        public Format GetShaderViewFormat(ID3D11Texture2D gpuTexture) => gpuTexture.Description.Format;

        public MemoryStream CopyToPng()
        {
            // Rewinds the stream and takes its whole backing buffer; Data must be a MemoryStream
            // or the cast throws.
            _atlasTexture.Data.Position = 0;
            byte[] blockData = ((MemoryStream)_atlasTexture.Data).GetBuffer();

            using Texture texture = new(TextureType.TT_2d, "BC3_UNORM", (ushort)Width, (ushort)Height, 1);
            texture.CalculateMipmapData(1, GetFormatBlockSize(DXGI_FORMAT.BC3_UNORM), true, (uint)blockData.Length,
                game: null);
            texture.SetData(blockData);

            return ConvertTextureToPngStream(texture);
        }
    }
}
