/*
 * On drop, raises events for two kinds of dragged data before deciding whether the replaced drop
 * target also gets the drop. Unicode text containing "/api/" raises FileDropedFromWebPage with
 * that text and then blanks the text; a non-Outlook drop carrying a file list raises
 * FileDropedFromFileSystem. In DropTargetHandlerForAttached and DropTargetHandlerForAttachedOL2016
 * a handled drop ends there; in all other cases the drop goes to the original target. A static
 * search also finds the compose window host that those subclasses use as their search root.
 */
using System;
using System.Collections.Specialized;

using System.Windows.Forms;

using CoreShared2013;

using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Remoting.Services;

namespace CoreOutlook
{
    class DropTargetHandlerCoreToOutlook : DropTargetHandler
    {
        /// <summary>
        /// Win32 GetWindow command for a window's first child.
        /// </summary>
        private const int GW_CHILD = 5;

        public event System.EventHandler<DropEventArgs> FileDropedFromWebPage;
        public event System.EventHandler<DropEventFileListArgs> FileDropedFromFileSystem;
        public DropTargetHandlerCoreToOutlook(IntPtr wndSearchRoot, string grandParentWndClsName,
            string parentWndClsName, string targetWndClsName, int matchIndex = 0) : base (wndSearchRoot, grandParentWndClsName,
            parentWndClsName,  targetWndClsName,  matchIndex)
        {}

        public DropTargetHandlerCoreToOutlook(IntPtr wndSearchRoot, string grandParentWndClsName,
            string parentWndClsName, string targetWndClsName, string captionOfPreviousSibWnd) : base(wndSearchRoot, grandParentWndClsName,
            parentWndClsName, targetWndClsName, captionOfPreviousSibWnd)
        {}

        public override int DragDrop(IntPtr pDataObj, Win32.MK grfKeyState, Win32.POINT pt, ref DragDropEffects pdwEffect)
        {
            int result = Win32.S_OK;

            object nativeObj = System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(pDataObj);

            System.Runtime.InteropServices.ComTypes.IDataObject iDataObject = (System.Runtime.InteropServices.ComTypes.IDataObject)nativeObj;
            Boolean handled = false;

            // The "/api/" text check is made first, so such a drop is never also treated as a file
            // drop.
            if(IsFromCore(pDataObj))
            {
                string text =  GetTextFromIDataObject(pDataObj);
                FileDropedFromWebPage?.Invoke(this, new DropEventArgs(text));
                // Overwrites the Unicode text with an empty string, so a target that later gets
                // this drop sees no text.
                SetTextToIDataObject(pDataObj, null);
                handled = true;
            }
            else if(!IsFromOutlook(pDataObj))
            {
                StringCollection files = GetDataFileDropList(pDataObj);
                if (files!=null && files.Count>0)
                {
                    FileDropedFromFileSystem?.Invoke(this, new DropEventFileListArgs(files));
                    handled = true;
                }
            }

            // Compares the runtime class name, so only these two subclasses keep handled drops
            // from the original target; other subclasses raise the event and still forward.
            Type type = this.GetType();
            if (type.Name == "DropTargetHandlerForAttached" || type.Name == "DropTargetHandlerForAttachedOL2016")
            {
                if (handled)
                {
                    return result;
                }
            }

            if (_OriginalDropTargetInterface != null)
            {
                result = _OriginalDropTargetInterface.DragDrop(pDataObj, grfKeyState, pt, ref pdwEffect);
            }
            return result;
        }

        /// <summary>
        /// Accepts a "#32770" window with "AfxWndW" parent and grandparent whose first child's
        /// caption is exactly "DAL=on"; IntPtr.Zero comes back from FindWindow's search otherwise.
        /// </summary>
        public static IntPtr FindOutlookComposingWindowHost(IntPtr hWndSearchRoot)
        {
            IntPtr foundTarget;
            foundTarget = SubclassedWindow.FindWindow(hWndSearchRoot,
                delegate (IntPtr Window)
                {
                    if (SubclassedWindow.IsTargetWindow(Window, "AfxWndW", "AfxWndW", "#32770"))
                    {
                        IntPtr childHWnd = Win32.GetWindow(Window, GW_CHILD);
                        string captionOftheComposeWindow = GetCaptionOfWindow(childHWnd);
                        if(captionOftheComposeWindow== "DAL=on")
                        {
                            return true;
                        }
                    }
                    return false;
                }
            );

            return foundTarget;
        }
    }
}
