using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Wic.ComTypes
{
    // The Windows Imaging Component calls the splash screen makes (WindowsCodecs.dll), beside the
    // ones in MilDllNames.cs.

    internal static class WICCodec
    {
        /// <summary>
        /// Every call here returns an HRESULT; a negative value means failure, and the out pointer
        /// is then not to be used.
        /// </summary>
        [DllImport("WindowsCodecs.dll", EntryPoint = "WICCreateImagingFactory_Proxy")]
        internal static extern int CreateImagingFactory(UInt32 SDKVersion, out IntPtr ppICodecFactory);
    }

    internal static class WICImagingFactory
    {
        /// <summary>
        /// THIS_PTR is the factory from CreateImagingFactory. Each interface pointer returned is a
        /// COM reference the caller must release.
        /// </summary>
        [DllImport("WindowsCodecs.dll", EntryPoint = "IWICImagingFactory_CreateDecoderFromStream_Proxy")]
        internal static extern int CreateDecoderFromStream(IntPtr THIS_PTR, IStream pIStream, ref Guid guidVendor,
            WICDecodeOptions metadataFlags, out IntPtr ppIDecode);

        [DllImport("WindowsCodecs.dll", EntryPoint = "IWICImagingFactory_CreateFormatConverter_Proxy")]
        internal static extern int CreateFormatConverter(IntPtr THIS_PTR, out IntPtr ppFormatConverter);

        [DllImport("WindowsCodecs.dll", EntryPoint = "IWICImagingFactory_CreateBitmapFlipRotator_Proxy")]
        internal static extern int CreateBitmapFlipRotator(IntPtr THIS_PTR, out IntPtr ppBitmapFlipRotator);
    }

    internal static class WICFormatConverter
    {
        [DllImport("WindowsCodecs.dll", EntryPoint = "IWICFormatConverter_Initialize_Proxy")]
        internal static extern int Initialize(IntPtr THIS_PTR, IntPtr source, ref Guid dstFormat, DitherType dither,
            IntPtr bitmapPalette, double alphaThresholdPercent, WICPaletteType paletteTranslate);
    }

    internal static class WICBitmapFlipRotator
    {
        [DllImport("WindowsCodecs.dll", EntryPoint = "IWICBitmapFlipRotator_Initialize_Proxy")]
        internal static extern int Initialize(IntPtr THIS_PTR, IntPtr source, WICBitmapTransformOptions options);
    }

    /// <summary>
    /// Member values mirror the native WIC constants and go to native code as ints, so they must
    /// not be renumbered.
    /// </summary>
    internal enum WICDecodeOptions
    {
        WICDecodeMetadataCacheOnDemand = 0,
        WICDecodeMetadataCacheOnLoad = 1
    }

    internal enum DitherType
    {
        /// <summary>
        /// None and Solid are both 0, as in WIC, so 0 can format as either name.
        /// </summary>
        DitherTypeNone = 0,
        DitherTypeSolid = 0,
        DitherTypeOrdered4x4 = 1,
        DitherTypeOrdered8x8 = 2,
        DitherTypeOrdered16x16 = 3,
        DitherTypeSpiral4x4 = 4,
        DitherTypeSpiral8x8 = 5,
        DitherTypeDualSpiral4x4 = 6,
        DitherTypeDualSpiral8x8 = 7,
        DitherTypeErrorDiffusion = 8
    }

    internal enum WICPaletteType
    {
        WICPaletteTypeCustom = 0,
        WICPaletteTypeOptimal = 1,
        WICPaletteTypeFixedBW = 2
    }

    /// <summary>
    /// Rotations are 0 to 3 and flips are bits, so they combine: Rotate90 | FlipHorizontal is 9.
    /// </summary>
    internal enum WICBitmapTransformOptions
    {
        WICBitmapTransformRotate0 = 0,
        WICBitmapTransformRotate90 = 1,
        WICBitmapTransformRotate180 = 2,
        WICBitmapTransformRotate270 = 3,
        WICBitmapTransformFlipHorizontal = 8,
        WICBitmapTransformFlipVertical = 16
    }

    /// <summary>A rectangle in pixels, as WIC's WICRect.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct Int32Rect
    {
        public int x;
        public int y;
        public int width;
        public int height;
    }
}
