using System.IO;
using Vortice.Direct3D11;
using Vortice.DXGI;

namespace Fifa_Tool.Controls.Screens
{
    /// <summary>
    /// How a texture's slices are laid out.
    /// </summary>
    public enum TextureSliceKind
    {
        None,
        Array,
        Cube
    }

    /// <summary>
    /// An image the texture preview can show on the GPU and copy out as PNG.
    /// </summary>
    public interface IPreviewTexture
    {
        int Width { get; }
        int Height { get; }
        int MipmapCount { get; }
        int Depth { get; }
        TextureSliceKind SliceKind { get; }
        bool HasAlphaChannel { get; }
        bool SupportsSrgbToggle { get; }
        bool DefaultSrgb { get; }

        /// <summary>
        /// The pixel format's name, or null when there is none to show.
        /// </summary>
        string FormatLabel { get; }

        ID3D11Texture2D CreateGpuTexture(ID3D11Device device);
        Format GetShaderViewFormat(ID3D11Texture2D gpuTexture);
        MemoryStream CopyToPng();
    }
}
