using System;
using System.Windows.Forms;

namespace CoreOutlook
{
    /// <summary>
    /// Accepts web-app links as moves without asking the original target, which may refuse that
    /// drag.
    /// </summary>
    class DropTargetHandlerForEnabled : DropTargetHandlerCoreToOutlook
    {
        bool _enable;
        public DropTargetHandlerForEnabled(IntPtr hWndSearchRoot, string grandParentWndClsName,
            string parentWndClsName, string targetWndClsName, int matchIndex) : base (hWndSearchRoot,  grandParentWndClsName,
            parentWndClsName,  targetWndClsName,  matchIndex)
        {        }

        public override int DragEnter(IntPtr pDataObj, Win32.MK grfKeyState, Win32.POINT pt, ref DragDropEffects pdwEffect)
        {
            int result = Win32.S_OK;
            if (IsFromCore(pDataObj))
            {
                // Remembered so DragOver and DragLeave for the same drag skip the original target,
                // which never received DragEnter.
                _enable = true;
                pdwEffect = DragDropEffects.Move;
            }
            else
            {
                // A drop ends a drag without DragLeave, so a flag left by a dropped link is
                // cleared here.
                _enable = false;
                return base.DragEnter(pDataObj, grfKeyState, pt, ref pdwEffect);
            }
            return result;
        }

        public override int DragOver(Win32.MK grfKeyState, Win32.POINT pt, ref DragDropEffects pdwEffect)
        {
            int result = Win32.S_OK;
            if (_enable)
            {
                pdwEffect = DragDropEffects.Move;
            }
            else
            {
                return base.DragOver(grfKeyState, pt, ref pdwEffect);
            }
            return result;
        }

        public override int DragLeave()
        {
            if (_enable)
            {
                // Cleared on leave so the next drag is checked again; after a drop the next
                // DragEnter decides it afresh.
                _enable = false;
                return Win32.S_OK;
            }
            return base.DragLeave();
        }
    }
}
