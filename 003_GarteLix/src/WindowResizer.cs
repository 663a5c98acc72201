using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shapes;

namespace GarteLix
{
    /// <summary>
    /// Lets a borderless window be resized by dragging the rectangles along its edges: pressing the
    /// mouse on one hands the drag to the system's sizing loop for that edge or corner.
    /// </summary>
    public class WindowResizer
    {
        private const int WM_SYSCOMMAND = 0x112;
        /// <summary>
        /// The low bits of wParam pick the edge: SC_SIZE + 8 = 0xF008 sizes from the bottom-right
        /// corner.
        /// </summary>
        private const int SC_SIZE = 0xF000;

        /// <summary>
        /// The values are the WMSZ_ edge codes Windows expects; renumbering makes a different edge
        /// move.
        /// </summary>
        private enum Edge { Left = 1, Right = 2, Top = 3, TopLeft = 4, TopRight = 5, Bottom = 6, BottomLeft = 7, BottomRight = 8 }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        private readonly Window window;

        public WindowResizer(Window window)
        {
            this.window = window;
        }

        public void addResizerRight(Rectangle r) => Add(r, Edge.Right);
        public void addResizerLeft(Rectangle r) => Add(r, Edge.Left);
        public void addResizerUp(Rectangle r) => Add(r, Edge.Top);
        public void addResizerDown(Rectangle r) => Add(r, Edge.Bottom);
        public void addResizerLeftUp(Rectangle r) => Add(r, Edge.TopLeft);
        public void addResizerRightUp(Rectangle r) => Add(r, Edge.TopRight);
        public void addResizerLeftDown(Rectangle r) => Add(r, Edge.BottomLeft);
        public void addResizerRightDown(Rectangle r) => Add(r, Edge.BottomRight);

        private void Add(Rectangle rect, Edge edge)
        {
            // A null rectangle adds nothing instead of throwing.
            if (rect == null)
                return;
            rect.MouseLeftButtonDown += (s, e) =>
            {
                // Maximized or minimized windows are not resized.
                if (window.WindowState != WindowState.Normal)
                    return;
                IntPtr hwnd = new WindowInteropHelper(window).Handle;
                // Returns only when the system's sizing loop ends, on mouse release.
                SendMessage(hwnd, WM_SYSCOMMAND, (IntPtr)(SC_SIZE + (int)edge), IntPtr.Zero);
            };
        }
    }
}
