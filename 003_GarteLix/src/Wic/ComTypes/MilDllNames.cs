/*
 * Declares calls into WindowsCodecs.dll proxy exports that read WIC bitmap sources and decoders
 * through raw COM interface pointers, plus a pointer-release helper and a pixel format identifier.
 * Each call returns an HRESULT as an int because PreserveSig is true, so callers check it
 * themselves.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Windows;

namespace Wic.ComTypes
{
    internal class MilDllNames
    {
    }

    #region public interface declarations

    internal class WICBitmapSource
    {
        [DllImport("WindowsCodecs.dll", EntryPoint = "IWICBitmapSource_GetSize_Proxy", PreserveSig = true)]
        internal static extern int GetSize(
            IntPtr THIS_PTR,
            out UInt32 puiWidth,
            out UInt32 puiHeight
        );

        /// <summary>
        /// cbStride is bytes per row and cbPixelsSize the buffer size: a 100×50 region at 32 bits
        /// per pixel needs 400 and 20000.
        /// </summary>
        [DllImport("WindowsCodecs.dll", EntryPoint = "IWICBitmapSource_CopyPixels_Proxy", PreserveSig = true)]
        internal static extern int CopyPixels(
            IntPtr THIS_PTR,
            ref Int32Rect prc,
            UInt32 cbStride,
            UInt32 cbPixelsSize,
            IntPtr pvPixels
        );
    }

    internal class WICBitmapDecoder
    {
        [DllImport("WindowsCodecs.dll", EntryPoint = "IWICBitmapDecoder_GetFrameCount_Proxy", PreserveSig = true)]
        internal static extern int GetFrameCount(
            IntPtr THIS_PTR,
            out uint pFrameCount
        );

        /// <summary>
        /// The returned frame pointer holds a reference the caller must release, for example
        /// through ReleaseInterface.
        /// </summary>
        [DllImport("WindowsCodecs.dll", EntryPoint = "IWICBitmapDecoder_GetFrame_Proxy", PreserveSig = true)]
        internal static extern int GetFrame(
            IntPtr THIS_PTR,
            uint index,
            out IntPtr ppIFrameDecode
        );
    }

    internal static class Helper
    {
        [SecurityCritical]
        internal static void ReleaseInterface(ref IntPtr ptr)
        {
            // Zeroing the caller's variable makes a repeated call a no-op instead of a second
            // release.
            if (ptr != IntPtr.Zero)
            {
                Marshal.Release(ptr);
                ptr = IntPtr.Zero;
            }
        }
    }

    #endregion

    #region public well-known-values declarations

    internal static class WICPixelFormatGUIDs
    {
        internal static readonly Guid WICPixelFormat32bppBGRA = new Guid (0x6fddc324, 0x4e03, 0x4bfe, 0xb1, 0x85, 0x3d, 0x77, 0x76, 0x8d, 0xc9, 0x0f);
    }

    #endregion
}
