/*
 * Drop target found by rctrl_renwnd32/NetUINativeHWNDHost/NetUIHWND at match index 1, searched
 * under the compose host.
 */
using System;

namespace CoreOutlook
{
    class DropTargetHandlerForAttachedOL2016 : DropTargetHandlerForEnabled
    {
        public DropTargetHandlerForAttachedOL2016(IntPtr hWndSearchRoot) : base(hWndSearchRoot, "rctrl_renwnd32", "NetUINativeHWNDHost", "NetUIHWND", 1)
        {
            WndSearchRoot = FindOutlookComposingWindowHost(hWndSearchRoot);
        }
    }
}
