/*
 * Wraps an engine texture for preview, reading its size, mip, depth and format details straight
 * from it and handing GPU upload and PNG export to shared texture utilities.
 */
using System;
using Editor.Lib.Utilities;
using Sdk.Resources;
using System.IO;
using Vortice.Direct3D11;
using Vortice.DXGI;

using static Editor.Lib.Utilities.TextureUtils;

namespace Fifa_Tool.Controls.Screens
{
    public sealed class TexturePreview : IPreviewTexture
    {
        readonly Texture _texture;

        public TexturePreview(Texture texture)
        {
            _texture = texture ?? throw new ArgumentNullException(nameof(texture));
        }

        public int Width => _texture.Width;
        public int Height => _texture.Height;
        public int MipmapCount => _texture.MipmapCount;
        public int Depth => _texture.Depth;

        /// <summary>
        /// A cube texture reports Cube even when its depth is above one; otherwise a depth above
        /// one means Array.
        /// </summary>
        public TextureSliceKind SliceKind =>
            _texture.Type == TextureType.TT_Cube ? TextureSliceKind.Cube :
            _texture.Depth > 1 ? TextureSliceKind.Array : TextureSliceKind.None;

        /// <summary>
        /// Only BC1 formats, matched case-insensitively by prefix, report no alpha.
        /// </summary>
        public bool HasAlphaChannel => !_texture.PixelFormat.StartsWith("BC1_", StringComparison.OrdinalIgnoreCase);
        public bool SupportsSrgbToggle => true;
        public bool DefaultSrgb => _texture.PixelFormat.Contains("SRGB") || (_texture.Flags & TextureFlags.SrgbGamma) != 0;
        public string FormatLabel => ConvertPixelFormatToString(_texture);

        public ID3D11Texture2D CreateGpuTexture(ID3D11Device device) => LoadTexture(device, _texture, updateLookup: false);

        /// <summary>
        /// Uses the numeric pixel format and the SrgbGamma flag only, not the SRGB name check that
        /// DefaultSrgb also accepts.
        /// </summary>
        public Format GetShaderViewFormat(ID3D11Texture2D gpuTexture) => FrostbiteRenderFormatToDxgiFormat(
            _texture.PixelFormatInt32,
            (_texture.Flags & TextureFlags.SrgbGamma) != 0);

        public MemoryStream CopyToPng() => ConvertTextureToPngStream(_texture);
    }
}
