/*
 * Callback signature taking a window handle and returning a bool.
 */
using System;

namespace CoreOutlook
{
    public delegate bool FindWindowDelegate(IntPtr Window);
}
