/*
 * Value structs whose fields follow the Win32 POINT, SIZE and SHDRAGIMAGE layouts in order; C#
 * structs are sequential by default, so field order matters.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace DragDropLib
{
    public struct Win32Point
    {
        public Int32 x;
        public Int32 y;
    }

    public struct Win32Size
    {
        public Int32 cx;
        public Int32 cy;
    }

    public struct ShDragImage
    {
        public Win32Size sizeDragImage;
        public Win32Point ptOffset;
        public IntPtr hbmpDragImage;
        public Int32 crColorKey;
    }
}
