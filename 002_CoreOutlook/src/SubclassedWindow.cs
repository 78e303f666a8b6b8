using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using CoreShared2013;

namespace CoreOutlook
{
    /// <summary>
    /// Replaces a native window's procedure with MyWndProc, raises an event for selected messages
    /// and passes each message on to the previous procedure unless a subscriber sets Handled.
    /// </summary>
    public class SubclassedWindow : System.Windows.Forms.IWin32Window
    {
        private delegate IntPtr Win32WndProc(IntPtr hWnd, UIntPtr Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The delegate must stay referenced while the window is subclassed; if it were collected,
        /// the native pointer given to SetWindowLongPtr would point to freed code.
        /// </summary>
        private Win32WndProc _MyWndProc;
        /// <summary>
        /// Keeps every instance reachable, so the finalizer cannot run while it is registered.
        /// </summary>
        private static HashSet<SubclassedWindow> s_activeObjects = new HashSet<SubclassedWindow>();

        //events fired whenever the corresponding messages are encountered
        public event EventHandler<WindowMessageEventArgs> MoveEvent;

        public event EventHandler<WindowMessageEventArgs> LButtonUpEvent;

        public event EventHandler<WindowMessageEventArgs> LButtonDownEvent;

        public event EventHandler<WindowMessageEventArgs> LButtonDblClickEvent;

        public event EventHandler<WindowMessageEventArgs> RButtonUpEvent;

        public event EventHandler<WindowMessageEventArgs> RButtonDownEvent;

        public event EventHandler<WindowMessageEventArgs> ContextMenuEvent;

        public event EventHandler<WindowMessageEventArgs> MouseMoveEvent;

        public event EventHandler<WindowMessageEventArgs> PaintEvent;

        public event EventHandler<WindowMessageEventArgs> KeyDownEvent;

        public event EventHandler<WindowMessageEventArgs> SetFocusEvent;

        public event EventHandler<WindowMessageEventArgs> KillFocusEvent;

        public event EventHandler<WindowMessageEventArgs> SizeEvent;

        public event EventHandler<WindowMessageEventArgs> WindowPosChangedEvent;

        private IntPtr _hWindow = IntPtr.Zero;
        private IntPtr _OldWndProc = IntPtr.Zero;

        public IntPtr Handle
        {
            get { return _hWindow; }
        }

        public SubclassedWindow()
        {
            using (var _ = new MethodTracer())
            {
                s_activeObjects.Add(this);
            }
        }

        public SubclassedWindow(IntPtr hWindow)
        {
            using (var _ = new MethodTracer())
            {
                s_activeObjects.Add(this);
                Subclass(hWindow);
            }
        }

        /// <summary>
        /// Could only run after the instance is removed from s_activeObjects, which happens on
        /// Unsubclass or WM_DESTROY; both suppress it, so it never touches a restored or destroyed
        /// window.
        /// </summary>
        ~SubclassedWindow()
        {
            using (var _ = new MethodTracer())
            {
                Unsubclass();
            }
        }

        // Subclass an existing window
        public void Subclass(IntPtr hWindow)
        {
            using (var _ = new MethodTracer())
            {
                _hWindow = hWindow;

                // Make delegate that calls WndProc()
                _MyWndProc = MyWndProc;
                // The returned previous procedure is kept so that unhandled messages can be
                // forwarded and the procedure restored later.
                _OldWndProc = Win32.SetWindowLongPtr(
                    hWindow,
                    Win32.WindowLongFlags.GWL_WNDPROC,
                    Marshal.GetFunctionPointerForDelegate(_MyWndProc));
            }
        }

        // Unsubclass our window.
        // It is safe to call this method if we aren't subclassed.
        public void Unsubclass()
        {
            using (var _ = new MethodTracer())
            {
                // Zero means Subclass was never called, so there is nothing to restore.
                if (_OldWndProc == IntPtr.Zero)
                {
                    Logger.Warn("Tried to unsubclass a window that was not subclassed");
                }
                else
                {
                    Win32.SetWindowLongPtr(_hWindow, Win32.WindowLongFlags.GWL_WNDPROC, _OldWndProc);
                }

                _OldWndProc = IntPtr.Zero;
                _hWindow = IntPtr.Zero;
                _MyWndProc = null;
                // Removing the registration lets the instance be collected once no other
                // references remain.
                s_activeObjects.Remove(this);
                GC.SuppressFinalize(this);
            }
        }

        // WndProc()
        // -----------
        // Called by Windows when our subclassed window is responding to events.
        // 
        // Inputs : [WCF] IntPtr hWnd - Window ccontext receiving handling this
        //			message
        //			[WCF] uint Msg - Message being sent to us
        //			[WCF] IntPtr wParam - Optional first parameter
        //			[WCF] IntPtr lParam - Optional last parameter			
        //
        // Outputs  :[WCF] IntPtr - return value of message being processed, 
        //			(if message was handled)
        private IntPtr MyWndProc(IntPtr hWnd, UIntPtr Msg, IntPtr wParam, IntPtr lParam)
        {
            // Arguments to pass to event subscribers
            var args = new WindowMessageEventArgs(hWnd, Msg, wParam, lParam);

            // Of these messages, only WM_DESTROY is required in all subclassers in order to allow *us* to cleanup.
            // The messages are still relayed, even if they aren't handled.
            switch ((Win32.WM)Msg)
            {
                case Win32.WM.MOVE:
                    MoveEvent?.Invoke(this, args);
                    break;
                case Win32.WM.LBUTTONUP:
                    LButtonUpEvent?.Invoke(this, args);
                    break;
                case Win32.WM.LBUTTONDOWN:
                    LButtonDownEvent?.Invoke(this, args);
                    break;
                case Win32.WM.LBUTTONDBLCLK:
                    LButtonDblClickEvent?.Invoke(this, args);
                    break;
                case Win32.WM.RBUTTONUP:
                    RButtonUpEvent?.Invoke(this, args);
                    break;
                case Win32.WM.RBUTTONDOWN:
                    RButtonDownEvent?.Invoke(this, args);
                    break;
                case Win32.WM.CONTEXTMENU:
                    ContextMenuEvent?.Invoke(this, args);
                    break;
                case Win32.WM.MOUSEMOVE:
                    MouseMoveEvent?.Invoke(this, args);
                    break;
                case Win32.WM.PAINT:
                    PaintEvent?.Invoke(this, args);
                    break;
                case Win32.WM.KEYDOWN:
                    KeyDownEvent?.Invoke(this, args);
                    break;
                case Win32.WM.SETFOCUS:
                    SetFocusEvent?.Invoke(this, args);
                    break;
                case Win32.WM.KILLFOCUS:
                    KillFocusEvent?.Invoke(this, args);
                    break;
                case Win32.WM.SIZE:
                    SizeEvent?.Invoke(this, args);
                    break;
                case Win32.WM.WINDOWPOSCHANGED:
                    WindowPosChangedEvent?.Invoke(this, args);
                    break;
				case Win32.WM.DESTROY:
                    // Unregisters only; the procedure is not restored here, and WM_DESTROY itself
                    // is still forwarded to the old procedure below. The handle dies with the
                    // window, so the finalizer must not restore it later.
                    s_activeObjects.Remove(this);
                    GC.SuppressFinalize(this);
                    break;
            }
            if (!args.Handled)
            {
                return Win32.CallWindowProc(_OldWndProc, hWnd, Msg, wParam, lParam);
            }
            else
            {
                // A handled message returns 0 to Windows without reaching the previous procedure.
                return IntPtr.Zero;
            }
        }

        // Tests to see if the class names of Window, its parent, and its grandparent
        // are targetWndClsName, parentWndClsName, and grandParentWndClsName respectively.
        public static bool IsTargetWindow(IntPtr Window, string grandParentWndClsName, string parentWndClsName, string targetWndClsName)
        {
            bool found = false;

            var windowClassName = new StringBuilder(256);
            var directParentWindowClassName = new StringBuilder(256);
            var grandparentWindowClassName = new StringBuilder(256);
            Win32.GetClassName(Window, windowClassName, 256);
            IntPtr directParentHandle = Win32.GetParent(Window);
            Win32.GetClassName(directParentHandle, directParentWindowClassName, 256);
            IntPtr grandparentHandle = Win32.GetParent(directParentHandle);
            Win32.GetClassName(grandparentHandle, grandparentWindowClassName, 256);

            if (directParentWindowClassName.ToString() == parentWndClsName &&
                windowClassName.ToString() == targetWndClsName &&
                grandparentWindowClassName.ToString() == grandParentWndClsName)
            {
                found = true;
            }

            return found;
        }

        // Walks through the children of a window until the given window proc returns true
        public static IntPtr FindWindow(IntPtr ParentWindow, FindWindowDelegate findWindow)
        {
            var enumWindowParam = new EnumWindowParms(findWindow);

            // The handle lets the managed parameter object pass through the native LPARAM and be
            // recovered in EnumWindow.
            var enumWindowParamHandle = GCHandle.Alloc(enumWindowParam);
            try
            {
                // The local delegate stays alive for the whole call because enumeration is
                // synchronous.
                Win32.EnumWindowProc enumWindowProc = EnumWindow;
                Win32.EnumChildWindows(ParentWindow, enumWindowProc, GCHandle.ToIntPtr(enumWindowParamHandle));
            }
            finally
            {
                // Don't forget to release this handle
                if (enumWindowParamHandle.IsAllocated) enumWindowParamHandle.Free();
            }

            return enumWindowParam.Result;
        }

        private static bool EnumWindow(IntPtr hWnd, IntPtr parameter)
        {
            // Get the parameters to use for this call
            GCHandle gch = GCHandle.FromIntPtr(parameter);
            if (!(gch.Target is EnumWindowParms p))
            {
                Logger.Error("SubclassedWindow.EnumWindow : Unable to cast parameter to EnumWindowParms");
                return false;
            }

            // Call the method to see if this is the window
            bool found = p.FindWindow(hWnd);

            // If we got a hit save it
            if (found)
            {
                p.Result = hWnd;
            }

            // Return false indicates we've found our match and want to stop
            return !found;
        }
    }

    // Public class to contain the parameters of the window enumeration
    public class EnumWindowParms
    {
        private IntPtr _Result;
        private FindWindowDelegate _FindWindow;

        public EnumWindowParms(FindWindowDelegate findWindow)
        {
            _Result = IntPtr.Zero;
            _FindWindow = findWindow;
        }

        // Public getter/setters
        public IntPtr Result
        {
            get { return _Result; }
            set { _Result = value; }
        }

        public FindWindowDelegate FindWindow
        {
            get { return _FindWindow; }
        }
    }

    /// <summary>
    /// Subscribers set Handled to stop the message from reaching the previous window procedure; the
    /// wrapper then returns 0.
    /// </summary>
    public class WindowMessageEventArgs : EventArgs
    {
        private IntPtr _Window;
        private UIntPtr _Msg;
        private IntPtr _wParam;
        private IntPtr _lParam;
        private bool _bHandled;

        public WindowMessageEventArgs(IntPtr hWindow, UIntPtr Msg, IntPtr wParam, IntPtr lParam)
        {
            _Window = hWindow;
            _Msg = Msg;
            _wParam = wParam;
            _lParam = lParam;
        }

        public bool Handled
        {
            get { return _bHandled; }
            set { _bHandled = value; }
        }

        public IntPtr Window
        {
            get { return _Window; }
        }

        public UIntPtr Msg
        {
            get { return _Msg; }
        }

        public IntPtr wParam
        {
            get { return _wParam; }
        }

        public IntPtr lParam
        {
            get { return _lParam; }
        }
    }
}
