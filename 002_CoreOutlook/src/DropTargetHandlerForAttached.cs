/*
 * Drop target found by AfxWndW/#32770/RichEdit20WPT at match index 4, searched under the compose
 * host.
 */
using System;

namespace CoreOutlook
{
    class DropTargetHandlerForAttached : DropTargetHandlerForEnabled
    {
        public DropTargetHandlerForAttached(IntPtr hWndSearchRoot) : base(hWndSearchRoot, "AfxWndW", "#32770", "RichEdit20WPT", 4)
        {
            WndSearchRoot = FindOutlookComposingWindowHost(hWndSearchRoot);
        }
    }
}
