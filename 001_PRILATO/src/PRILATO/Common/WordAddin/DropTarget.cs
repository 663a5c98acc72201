using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// An OLE drop target for a window that is not a WinForms control (Word's document area): it
    /// hands the drag events on as WinForms DragEventArgs. Only drags carrying data of the given
    /// type are accepted.
    /// </summary>
    public class DropTarget : IOleDropTarget
    {
        private const int S_OK = 0;

        private readonly Type dataType;
        private DragDropEffects effect = DragDropEffects.None;

        public event Action<DragEventArgs> OnDragEnter;
        public event Action<DragEventArgs> OnDragOver;
        public event Action<DragEventArgs> OnDragDrop;

        public DropTarget(IntPtr hwnd, Type dataType)
        {
            this.dataType = dataType;
        }

        [DllImport("ole32.dll")]
        public static extern int RegisterDragDrop(IntPtr hwnd, IOleDropTarget target);

        [DllImport("ole32.dll")]
        public static extern int RevokeDragDrop(IntPtr hwnd);

        private IDataObject data;

        int IOleDropTarget.OleDragEnter(object pDataObj, int grfKeyState, POINTL pt, ref int pdwEffect)
        {
            // A raw COM data object is wrapped so it can be queried through WinForms.
            data = pDataObj as IDataObject ?? new DataObject(pDataObj);
            // When the data has the wanted type, the starting effect is everything the source
            // allows; otherwise it is None.
            effect = data.GetDataPresent(dataType) ? (DragDropEffects)pdwEffect : DragDropEffects.None;
            pdwEffect = (int)Raise(OnDragEnter, grfKeyState, pt, pdwEffect);
            // S_OK is always returned; the chosen effect goes back through pdwEffect.
            return S_OK;
        }

        int IOleDropTarget.OleDragOver(int grfKeyState, POINTL pt, ref int pdwEffect)
        {
            pdwEffect = (int)Raise(OnDragOver, grfKeyState, pt, pdwEffect);
            return S_OK;
        }

        int IOleDropTarget.OleDragLeave()
        {
            // Clearing the data makes any later event before a new enter return None.
            data = null;
            return S_OK;
        }

        int IOleDropTarget.OleDrop(object pDataObj, int grfKeyState, POINTL pt, ref int pdwEffect)
        {
            data = pDataObj as IDataObject ?? new DataObject(pDataObj);
            pdwEffect = (int)Raise(OnDragDrop, grfKeyState, pt, pdwEffect);
            data = null;
            return S_OK;
        }

        private DragDropEffects Raise(Action<DragEventArgs> handler, int keyState, POINTL pt, int allowed)
        {
            // Without data of the wanted type, the handler is not called and the effect is None.
            if (data == null || !data.GetDataPresent(dataType))
                return DragDropEffects.None;
            var args = new DragEventArgs(data, keyState, pt.X, pt.Y, (DragDropEffects)allowed, effect);
            handler?.Invoke(args);
            // The handler's choice becomes the starting effect of the next event.
            effect = args.Effect;
            return args.Effect;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct POINTL
    {
        public int X;
        public int Y;
    }

    /// <summary>
    /// This is the IID of OLE's IDropTarget. The method order must match its vtable.
    /// </summary>
    [ComImport, Guid("00000122-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleDropTarget
    {
        /// <summary>
        /// PreserveSig returns the HRESULT as an int instead of turning it into an exception.
        /// </summary>
        [PreserveSig]
        int OleDragEnter([MarshalAs(UnmanagedType.Interface)] object pDataObj, int grfKeyState, POINTL pt, ref int pdwEffect);

        [PreserveSig]
        int OleDragOver(int grfKeyState, POINTL pt, ref int pdwEffect);

        [PreserveSig]
        int OleDragLeave();

        [PreserveSig]
        int OleDrop([MarshalAs(UnmanagedType.Interface)] object pDataObj, int grfKeyState, POINTL pt, ref int pdwEffect);
    }
}
