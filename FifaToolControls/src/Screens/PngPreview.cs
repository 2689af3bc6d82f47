/*
 * Decodes a PNG once, in the constructor, into a 32-bit BGRA pixel array and keeps the original
 * bytes alongside it. CreateGpuTexture uploads that array into a single-level B8G8R8A8 texture.
 * CopyToPng hands back the untouched PNG bytes without re-encoding. Instances come only from
 * FromStream, which copies the stream's contents first.
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Vortice.Direct3D11;
using Vortice.DXGI;

namespace Fifa_Tool.Controls.Screens
{
    public sealed class PngPreview : IPreviewTexture
    {
        readonly byte[] _pngBytes;
        readonly byte[] _pixels;
        readonly int _stride;

        PngPreview(byte[] pngBytes)
        {
            _pngBytes = pngBytes ?? throw new ArgumentNullException(nameof(pngBytes));
            BitmapImage source = new();

            source.BeginInit();
            source.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
            // OnLoad makes EndInit read the whole stream, so the bitmap stays usable after the
            // using block disposes it.
            source.CacheOption = BitmapCacheOption.OnLoad;

            using (MemoryStream stream = new(pngBytes, writable: false))
            {
                source.StreamSource = stream;
                source.EndInit();

                // PreservePixelFormat keeps the decoded format, so the conversion runs only when
                // the image is not already Bgra32.
                BitmapSource converted = source.Format == PixelFormats.Bgra32
                    ? source
                    : new FormatConvertedBitmap(source, PixelFormats.Bgra32, destinationPalette: null, alphaThreshold: 0);

                Width = converted.PixelWidth;
                Height = converted.PixelHeight;
                // Four bytes per pixel with no row padding: a 256 by 256 image gives a 1024-byte
                // stride and a 262144-byte array.
                _stride = Width * 4;
                _pixels = new byte[_stride * Height];
                converted.CopyPixels(_pixels, _stride, 0);
            }
        }

        public static PngPreview FromStream(MemoryStream pngStream)
        {
            ArgumentNullException.ThrowIfNull(pngStream);
            // ToArray copies only the written bytes, not the buffer's unused capacity.
            return new PngPreview(pngStream.ToArray());
        }

        public int Width { get; }
        public int Height { get; }
        public int MipmapCount => 1;
        public int Depth => 1;
        public TextureSliceKind SliceKind => TextureSliceKind.None;
        public bool HasAlphaChannel => true;
        public bool SupportsSrgbToggle => true;
        public bool DefaultSrgb => true;
        public string FormatLabel => null;

        public unsafe ID3D11Texture2D CreateGpuTexture(ID3D11Device device)
        {
            ArgumentNullException.ThrowIfNull(device);

            Texture2DDescription textureDescription = new()
            {
                BindFlags = BindFlags.ShaderResource,
                Format = Format.B8G8R8A8_UNorm,
                Width = (uint)Width,
                Height = (uint)Height,
                MipLevels = 1,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Default,
                MiscFlags = ResourceOptionFlags.None,
                CPUAccessFlags = CpuAccessFlags.None,
                ArraySize = 1
            };

            ID3D11Texture2D texture = device.CreateTexture2D(in textureDescription);

            // Pins the array so its address stays fixed while UpdateSubresource copies rows of
            // _stride bytes from it.
            fixed (byte* pixelDataPointer = _pixels)
            {
                MappedSubresource subresource = new((nint)pixelDataPointer, (uint)_stride, 0);
                // With one mip and one array slice, index (0, 0) is subresource 0.
                device.ImmediateContext.UpdateSubresource(subresource, texture, texture.CalculateSubResourceIndex(0, 0, out uint _));
            }

            return texture;
        }

        public Format GetShaderViewFormat(ID3D11Texture2D gpuTexture) => Format.B8G8R8A8_UNorm;

        public MemoryStream CopyToPng()
        {
            // Each call returns a new read-only stream over the same stored bytes.
            return new MemoryStream(_pngBytes, writable: false);
        }
    }
}
