/*
 * Shows a splash window that displays a PNG read from disk, and removes it on request. Open reads
 * the file into a COM stream over global memory, then CreateBitmapBits decodes its first frame
 * with WIC into a packed bottom-up 32-bit DIB. That DIB becomes a pattern brush, which is set as
 * the window class background, so the default window procedure paints the image without any paint
 * handler. The window is sized to the image and centred in the work area of the monitor found for
 * the screen origin. Close destroys the window, and the object keeps only the window handle and a
 * class-registration flag between calls.
 */
using Wic.ComTypes;
using System;
using System.Runtime.InteropServices;

namespace GarteLix
{
	class SplashScreen
	{
		[DllImport("user32.dll")]
		static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool bRedraw);

		[DllImport("gdi32.dll")]
		static extern IntPtr CreateRoundRectRgn(int x1, int y1, int x2, int y2, int cx, int cy);

		[DllImport("gdi32")]
		public static extern IntPtr CreateDIBPatternBrush(
			IntPtr hPackedDIB, int wUsage);

		/// <summary>
		/// Handle of the open splash window, or zero when none is open; Close tests it, so a second
		/// Close does nothing.
		/// </summary>
		private IntPtr hwndSplash = IntPtr.Zero;
		/// <summary>
		/// Set after a successful RegisterClassEx so that later Open calls on this object skip
		/// registration; it is an instance field, not a static one.
		/// </summary>
		private bool _wndClassRregistered;
		private string _pngName;

		private static readonly IntPtr IDC_ARROW = new IntPtr(32512);

		public SplashScreen(string pngName)
		{
			this.hwndSplash = IntPtr.Zero;
			this._pngName = pngName;
		}

		public enum DibColorTableType : uint
		{
			DIB_RGB_COLORS = 0x00, /* color table in RGBs */
			DIB_PAL_COLORS = 0x01  /* color table in palette indices */
		}

		/// <summary>
		/// Passed to RegisterClassExW; the delegate field is marshaled as a native function pointer
		/// and the strings as Unicode.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		class WNDCLASSEX
		{
			public int cbSize;
			public int style;
			[MarshalAs(UnmanagedType.FunctionPtr)]
			public WindowProc lpfnWndProc;
			public int cbClsExtra;
			public int cbWndExtra;
			public IntPtr hInstance;
			public IntPtr hIcon;
			public IntPtr hCursor;
			public IntPtr hbrBackground;
			public string lpszMenuName;
			public string lpszClassName;
			public IntPtr hSmIcon;

			public WNDCLASSEX()
			{
				// RegisterClassEx requires cbSize to hold the marshaled size of the structure, so
				// it is filled in on construction.
				this.cbSize = Marshal.SizeOf(typeof(WNDCLASSEX));
			}
		}

		[DllImport("user32.dll", EntryPoint = "CreateWindowExW", CharSet = CharSet.Unicode)]
		private static extern IntPtr CreateWindowEx(
			uint dwExStyle,
			string lpClassName,
			string lpWindowName,
			uint dwStyle,
			int x, int y,
			int nWidth, int nHeight,
			IntPtr hWndParent,
			IntPtr hMenu,
			IntPtr hInstance,
			IntPtr lpParam
		);

		[DllImport("user32.dll")]
		private static extern bool DestroyWindow(IntPtr hWnd);


		internal struct MonitorInfo
		{
			public int Size;
			public RectStruct Monitor;
			public RectStruct WorkArea;
			public uint Flags;

			public void Init()
			{
				// 40 is the sum of the fields: 4 for Size, 16 for each RectStruct and 4 for Flags;
				// Open sets Size with Marshal.SizeOf instead.
				this.Size = 40;
			}
		}

		public struct RectStruct
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		public struct Point
		{
			public int x;
			public int y;

			public Point(int x, int y)
			{
				this.x = x;
				this.y = y;
			}
		}

		public struct Size
		{
			public int cx;
			public int cy;

			public Size(int cx, int cy)
			{
				this.cx = cx;
				this.cy = cy;
			}
		}

		/// <summary>
		/// Written at the start of the block that CreateBitmapBits builds and directly followed by
		/// the pixel rows, which forms the packed DIB handed to CreateDIBPatternBrush.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct BITMAPINFOHEADER
		{
			public uint biSize;
			public int biWidth;
			public int biHeight;
			public short biPlanes;
			public short biBitCount;
			public int biCompression;
			public uint biSizeImage;
			public int biXPelsPerMeter;
			public int biYPelsPerMeter;
			public int biClrUsed;
			public int biClrImportant;
		}

		private enum MonitorOptions : uint
		{
			MONITOR_DEFAULTTONULL = 0x00000000,
			MONITOR_DEFAULTTOPRIMARY = 0x00000001,
			MONITOR_DEFAULTTONEAREST = 0x00000002
		}

		[DllImport("user32.dll", SetLastError = true)]
		private static extern IntPtr MonitorFromPoint(
			[In] Point pt, [In] MonitorOptions dwFlags);


		[DllImport("user32.dll")]
		private static extern bool GetMonitorInfo(
			IntPtr hMonitor, ref MonitorInfo lpmi);

		[DllImport("user32.dll", EntryPoint = "RegisterClassExW", CharSet = CharSet.Unicode)]
		private static extern short RegisterClassEx(WNDCLASSEX lpWndClass);

		[DllImport("user32.dll", EntryPoint = "DefWindowProcW", CharSet = CharSet.Unicode)]
		private static extern IntPtr DefWindowProc(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", EntryPoint = "LoadCursorW", CharSet = CharSet.Unicode)]
		private static extern IntPtr LoadCursor(IntPtr hInstance, IntPtr lpCursorName);

		private delegate IntPtr WindowProc(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

		[DllImport("kernel32.dll")]
		static extern IntPtr CopyMemory(IntPtr destination, IntPtr source, uint length);

		[DllImport("kernel32.dll")]
		static extern IntPtr FindResource(IntPtr hModule, int lpName, string lpType);

		[DllImport("kernel32.dll")]
		private static extern IntPtr GlobalAlloc(uint uFlags, uint dwBytes);

		[DllImport("kernel32.dll")]
		private static extern IntPtr GlobalFree(IntPtr hMem);

		[DllImport("kernel32.dll")]
		private static extern IntPtr GlobalLock(IntPtr hMem);

		[DllImport("kernel32.dll")]
		private static extern IntPtr GlobalUnlock(IntPtr hMem);

		[DllImport("kernel32")]
		public static extern void ZeroMemory(IntPtr pointer, int size);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern IntPtr LoadResource(IntPtr hModule, IntPtr hResInfo);

		[DllImport("kernel32.dll")]
		private static extern IntPtr LockResource(IntPtr hResData);

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern uint SizeofResource(IntPtr hModule, IntPtr hResInfo);

		[DllImport("ole32.dll", SetLastError = false)]
		private static extern int CreateStreamOnHGlobal(IntPtr hGlobal, bool fDeleteOnRelease, out System.Runtime.InteropServices.ComTypes.IStream ppstm);

		/// <summary>
		/// Kept in a static field so that the delegate, and the function pointer made from it for
		/// the window class, stay alive while the class can be used; it forwards every message to
		/// DefWindowProc.
		/// </summary>
		private static readonly WindowProc _splashWndProc = new WindowProc(DefWindowProc);

		public bool Open()
		{
			try
			{
				IntPtr hInstance = Marshal.GetHINSTANCE(typeof(SplashScreen).Module);

				// Null when the file cannot be read, and Open then returns false without creating
				// anything.
				System.Runtime.InteropServices.ComTypes.IStream resourceStream = GetHBitmapFromFile(this._pngName); 
				
				if (resourceStream == null)
				{
					return false;
				}

				IntPtr hGlobal = IntPtr.Zero;

				// On failure this frees its buffer and returns hGlobal as zero.
				CreateBitmapBits(resourceStream, out hGlobal, out int cx, out int cy);

				// The brush tiles the DIB from the window origin, and the window is exactly cx by
				// cy, so one copy of the image fills it.
				IntPtr hbr = CreateDIBPatternBrush(hGlobal, 1);
				if (this.registerWndClass(hInstance, hbr))
				{
					// The point (0,0) with MONITOR_DEFAULTTOPRIMARY picks the monitor containing
					// the origin, falling back to the primary one.
					IntPtr hmon = MonitorFromPoint(new Point(), MonitorOptions.MONITOR_DEFAULTTOPRIMARY);
					MonitorInfo minfo = new MonitorInfo();
					minfo.Size = Marshal.SizeOf(typeof(MonitorInfo));
					GetMonitorInfo(hmon, ref minfo);
					RectStruct rc = minfo.WorkArea;

					Point pos = new Point();
					// Centres the image in the work area. For a work area of 0..1920 by 0..1040
					// and a 400x300 image, x = (1920 - 400) / 2 = 760 and y = (1040 - 300) / 2 =
					// 370; an image larger than the area gives a negative offset.
					pos.x = rc.Left + (rc.Right - rc.Left - cx) / 2;
					pos.y = rc.Top + (rc.Bottom - rc.Top - cy) / 2;

					// The class name must match the one registered in registerWndClass.
					this.hwndSplash = CreateWindowEx(0x80, "TigerSplash", string.Empty,
						0x90000000U, pos.x, pos.y, cx, cy, IntPtr.Zero, IntPtr.Zero, hInstance, (IntPtr.Zero));

					// Corner sizes of zero make the region a plain rectangle the size of the
					// image.
					SetWindowRgn(this.hwndSplash, CreateRoundRectRgn(0, 0, cx, cy, 0, 0), true);
					return true;
				}
			}
			catch (Exception)
			{
			}

			return false;
		}

		/// <summary>
		/// Registers the "TigerSplash" class with the given brush as background and DefWindowProc
		/// as its procedure. If this object already registered it, true is returned at once and the
		/// class keeps the brush from the first call.
		/// </summary>
		private bool registerWndClass(IntPtr hInstance, IntPtr hbr)
		{
			if (this._wndClassRregistered)
			{
				return true;
			}
			WNDCLASSEX wndClass = new WNDCLASSEX();
			wndClass.style = 0x0003;
			wndClass.lpfnWndProc = _splashWndProc;
			wndClass.cbClsExtra = 0;
			wndClass.cbWndExtra = 0;
			wndClass.hInstance = hInstance;
			wndClass.hCursor = LoadCursor(IntPtr.Zero, IDC_ARROW);
			wndClass.hbrBackground = hbr;
			wndClass.lpszClassName = "TigerSplash";
			wndClass.lpszMenuName = string.Empty;

			wndClass.style = 0x0003;

			short result = RegisterClassEx(wndClass);
			bool success = result != 0;
			if (success)
			{
				this._wndClassRregistered = true;
			}

			return success;
		}

		public void Close()
		{
			if (this.hwndSplash == IntPtr.Zero)
			{
				return;
			}
			DestroyWindow(this.hwndSplash);
			this.hwndSplash = IntPtr.Zero;
		}

		/// <summary>
		/// Builds a packed DIB in a movable global block: a BITMAPINFOHEADER followed by 32-bit
		/// BGRA rows, with cx and cy set to the image size. Each failed WIC step throws; the catch
		/// frees the block, and finally releases the COM objects in every case.
		/// </summary>
		private void CreateBitmapBits(System.Runtime.InteropServices.ComTypes.IStream resourceStream, out IntPtr hGlobal, out int cx, out int cy)
		{
			hGlobal = IntPtr.Zero;
			cx = cy = 0;

			int hr = 0;
			IntPtr wicFactory = IntPtr.Zero;
			IntPtr wicDecoder = IntPtr.Zero;
			IntPtr wicFrame = IntPtr.Zero;
			IntPtr wicConverter = IntPtr.Zero;
			IntPtr wicRotator = IntPtr.Zero;

			try
			{
				// Create ImagingFactory.
				hr = WICCodec.CreateImagingFactory(0x00000236, out wicFactory);
				if (hr < 0)
				{
					throw new Exception("Fail to create imaging factory.");
				}

				// Create a decoder from memory stream.
				Guid guid_vendor = Guid.Empty; // No vendor
				hr = WICImagingFactory.CreateDecoderFromStream(wicFactory,
					resourceStream, ref guid_vendor, WICDecodeOptions.WICDecodeMetadataCacheOnDemand,
					out wicDecoder);
				if (hr < 0)
				{
					throw new Exception("Fail to create decoder.");
				}

				// Get total frame count.
				hr = WICBitmapDecoder.GetFrameCount(wicDecoder, out var frame_count);
				if (hr < 0)
				{
					throw new Exception("Fail to get frame count.");
				}

				// Get the frame from specific frame index.
				for (uint frame_idx = 0; frame_idx < 1; frame_idx++)
				{
					hr = WICBitmapDecoder.GetFrame(wicDecoder, frame_idx,
						out wicFrame);
					if (hr < 0)
					{
						throw new Exception("Fail to read image frame.");
					}

					// Prepare for rendition of image.
					int rowbytes = 0;
					hr = WICImagingFactory.CreateFormatConverter(wicFactory,
						out wicConverter);
					if (hr < 0)
					{
						throw new Exception("Fail to create image format converter.");
					}

					// Get 32bppBGRA data.
					Guid pf_32bppBGRA = WICPixelFormatGUIDs.WICPixelFormat32bppBGRA;
					hr = WICFormatConverter.Initialize(wicConverter, wicFrame,
						ref pf_32bppBGRA, DitherType.DitherTypeNone, IntPtr.Zero,
						0.0, WICPaletteType.WICPaletteTypeCustom);
					if (hr < 0)
					{
						throw new Exception("Fail to initialize image format converter.");
					}

					// Flip vertically.
					hr = WICImagingFactory.CreateBitmapFlipRotator(wicFactory,
						out wicRotator);
					if (hr < 0)
					{
						throw new Exception("Fail to create image flipper.");
					}
					WICBitmapFlipRotator.Initialize(wicRotator, wicConverter,
						WICBitmapTransformOptions.WICBitmapTransformFlipVertical);

					// Get image size.
					hr = WICBitmapSource.GetSize(wicRotator,
						out var image_width, out var image_height);
					if (hr < 0)
					{
						throw new Exception("Fail to get image size.");
					}

					// Prepare bitmap buffer.
					rowbytes = (int)image_width * 4;
					int alignbytes = Marshal.SizeOf(typeof(int));
					rowbytes = (rowbytes + alignbytes - 1) / alignbytes * alignbytes;

					// Header plus pixels: with a 40-byte BITMAPINFOHEADER, a 300x200 image needs
					// 40 + 1200 * 200 = 240040 bytes.
					int pixel_size = Marshal.SizeOf(typeof(BITMAPINFOHEADER))
						+ rowbytes * (int)image_height;

					hGlobal = GlobalAlloc(0x2, (uint)pixel_size); // GMEM_MOVEABLE
					if (hGlobal == IntPtr.Zero)
					{
						throw new Exception("Fail to allocate bitmap buffer.");
					}

					// A movable block has to be locked to get an address to write into.
					IntPtr bmp_buffer = GlobalLock(hGlobal);
					if (bmp_buffer == IntPtr.Zero)
					{
						throw new Exception("Fail to lock bitmap buffer.");
					}

					IntPtr pixel_buf = (IntPtr)((long)bmp_buffer
						+ Marshal.SizeOf(typeof(BITMAPINFOHEADER)));

					ZeroMemory(bmp_buffer, Marshal.SizeOf(typeof(BITMAPINFOHEADER)));

					Marshal.StructureToPtr(new BITMAPINFOHEADER()
					{
						biSize = (uint)Marshal.SizeOf(typeof(BITMAPINFOHEADER)),
						biPlanes = 1,
						biBitCount = 32,
						biCompression = 0, // BI_RGB
						biWidth = (int)image_width,
						biHeight = (int)image_height,
						biSizeImage = (uint)rowbytes * image_height,
					}, bmp_buffer, false);

					// Copy bitmap data.
					Int32Rect rect = new Int32Rect() { x = 0, y = 0, width = (int)image_width, height = (int)image_height };
					cx = (int)image_width; cy = (int)image_height;
					hr = WICBitmapSource.CopyPixels(wicRotator, ref rect, (uint)rowbytes,
						(uint)rowbytes * image_height, pixel_buf);

					// Unlocked before the result check, so the block is unlocked whether or not
					// the copy succeeded; on success the caller owns the block.
					GlobalUnlock(hGlobal);

					if (hr != 0)
					{
						throw new Exception("Fail to copy flipped image.");
					}
				}
			}
			catch
			{
				// Free memory handle.
				if (hGlobal != IntPtr.Zero)
				{
					GlobalFree(hGlobal);
					hGlobal = IntPtr.Zero;
				}
			}
			finally
			{
				// Release
				Helper.ReleaseInterface(ref wicRotator);
				Helper.ReleaseInterface(ref wicConverter);
				Helper.ReleaseInterface(ref wicFrame);
				Helper.ReleaseInterface(ref wicDecoder);
				Helper.ReleaseInterface(ref wicFactory);
			}
		}

		// 读取PNG并创建内存流
		private System.Runtime.InteropServices.ComTypes.IStream GetHBitmapFromFile(string path)
		{
			// Reads the whole file into one movable global block and wraps it in an IStream.
			System.Runtime.InteropServices.ComTypes.IStream resourceStream = null;

			try
			{
				// A relative path is resolved against the process's current directory.
				path = System.IO.Path.GetFullPath(path);
				using (var fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read))
				{
					IntPtr hglobal = GlobalAlloc(0x2, (uint)fs.Length);
					if (hglobal != IntPtr.Zero)
					{
						IntPtr pbuf = GlobalLock(hglobal);
						byte[] dat = new byte[fs.Length];

						_ = fs.Read(dat, 0, (int)fs.Length);
						Marshal.Copy(dat, 0, pbuf, dat.Length);
						// With fDeleteOnRelease false, releasing the stream does not free hglobal.
						CreateStreamOnHGlobal(hglobal, false, out resourceStream);
					}
				}
			}
			catch (Exception)
			{
			}

			// Null when the file cannot be opened, when reading fails or when the block cannot be
			// allocated, since every exception is swallowed.
			return resourceStream;
		}
	}
}
