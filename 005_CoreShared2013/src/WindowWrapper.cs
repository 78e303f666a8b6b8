/*
 * Wraps a raw window handle as an IWin32Window so that WinForms calls that take an owner window
 * can use it.
 */
using Microsoft.Office.Core;
using System.Windows.Forms;

namespace CoreShared2013
{
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        public System.IntPtr Handle {get;private set;}

        public WindowWrapper(System.IntPtr hwnd)
        {
            this.Handle = hwnd;
        }
    }

}
