/*
 * Defines drop targets hooked into Outlook compose windows, each identified by a chain of window
 * class names under a search root. DropTargetHandlerForDisabled refuses drags from Core across
 * DragEnter, DragOver and DragLeave, and the To, Cc and Subject handlers apply this to the edit
 * box after each label. The inline-response and inspector editor handlers pass every drag to their
 * base class. The web browser handler reports dropped files and drags from Outlook through events,
 * then hands each drop to the original target.
 */
namespace CoreOutlook
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using CoreShared2013;
    using Newtonsoft.Json;

    /// <summary>
    /// This class refuses drops of items dragged from Core onto a window of the
    /// Outlook Composing Window; all other drags go to DropTargetHandlerCoreToOutlook.
    /// </summary>
    internal class DropTargetHandlerForDisabled : DropTargetHandlerCoreToOutlook
    {
        /// <summary>
        /// The flag is set in DragEnter when the drag comes from Core and cleared in DragLeave.
        /// While it is set, DragOver reports no effect without consulting the base class.
        /// </summary>
        private bool _disable = false;

        public DropTargetHandlerForDisabled(IntPtr hWndSearchRoot, string grandParentWndClsName, string parentWndClsName, string targetWndClsName, int matchIndex)
          : base(hWndSearchRoot, grandParentWndClsName, parentWndClsName, targetWndClsName, matchIndex)
        {
        }

        public DropTargetHandlerForDisabled(IntPtr hWndSearchRoot, string grandParentWndClsName, string parentWndClsName, string targetWndClsName, string captionOfPreviousSibWnd)
          : base(hWndSearchRoot, grandParentWndClsName, parentWndClsName, targetWndClsName, captionOfPreviousSibWnd)
        {
        }

        public override int DragEnter(IntPtr pDataObj, Win32.MK grfKeyState, Win32.POINT pt, ref DragDropEffects pdwEffect)
        {
            int retVal = Win32.S_OK;

            if (IsFromCore(pDataObj))
            {
                _disable = true;

                // Returning S_OK with an effect of None tells the source that the drop is not
                // accepted here, without signalling an error.
                pdwEffect = DragDropEffects.None;
            }
            else
            {
                retVal = base.DragEnter(pDataObj, grfKeyState, pt, ref pdwEffect);
            }

            return retVal;
        }

        public override int DragOver(Win32.MK grfKeyState, Win32.POINT pt, ref DragDropEffects pdwEffect)
        {
            int retVal = Win32.S_OK;

            if (_disable)
            {
                pdwEffect = DragDropEffects.None;
            }
            else
            {
                retVal = base.DragOver(grfKeyState, pt, ref pdwEffect);
            }

            return retVal;
        }

        public override int DragLeave()
        {
            if (_disable)
            {
                // A refused drag never reached the base handler's DragEnter, so the base DragLeave
                // is skipped as well.
                _disable = false;
                return Win32.S_OK;
            }

            return base.DragLeave();
        }
    }

    internal class DropTargetHandlerForTo : DropTargetHandlerForDisabled
    {
        /// <summary>
        /// The three class arguments name the grandparent, parent and target windows, and the last
        /// argument is the caption of the target's previous sibling. Together they match the edit
        /// box that follows the "To" label.
        /// </summary>
        public DropTargetHandlerForTo(IntPtr hWndSearchRoot)
          : base(hWndSearchRoot,
          "AfxWndW",
          "#32770",
          "RichEdit20WPT",
          "To")
        {
            // The search root given to the base constructor is replaced by the compose window host
            // found from it.
            WndSearchRoot = FindOutlookComposingWindowHost(hWndSearchRoot);
        }
    }

    internal class DropTargetHandlerForCC : DropTargetHandlerForDisabled
    {
        public DropTargetHandlerForCC(IntPtr hWndSearchRoot)
          : base(hWndSearchRoot,
          "AfxWndW",
          "#32770",
          "RichEdit20WPT",
          "Cc")
        {
            WndSearchRoot = FindOutlookComposingWindowHost(hWndSearchRoot);
        }
    }

    internal class DropTargetHandlerForSubject : DropTargetHandlerForDisabled
    {
        /// <summary>
        /// This works like the To and Cc handlers, but matches by the caption "S&amp;ubject",
        /// ampersand included.
        /// </summary>
        public DropTargetHandlerForSubject(IntPtr hWndSearchRoot)
          : base(hWndSearchRoot,
          "AfxWndW",
          "#32770",
          "RichEdit20WPT",
          "S&ubject")
        {
            WndSearchRoot = FindOutlookComposingWindowHost(hWndSearchRoot);
        }
    }

    internal class DropTargetHandlerForInlineRespose : DropTargetHandlerCoreToOutlook
    {
        /// <summary>
        /// A match index of 0 is passed instead of a sibling caption. The inspector editor handler
        /// below uses the same class chain and differs only in keeping the given search root.
        /// </summary>
        public DropTargetHandlerForInlineRespose(IntPtr hWndSearchRoot)
          : base(hWndSearchRoot,
          "AfxWndA",
          "_WwB",
          "_WwG",
          0)
        {
            WndSearchRoot = FindOutlookComposingWindowHost(hWndSearchRoot);
        }
    }

    internal class DropTargetHandlerForInspectorEditor : DropTargetHandlerCoreToOutlook
    {
        public DropTargetHandlerForInspectorEditor(IntPtr hWndSearchRoot)
          : base(hWndSearchRoot,
          "AfxWndA",
          "_WwB",
          "_WwG",
          0)
        {
        }
    }

    /// <summary>
    /// Drop Target Handler for Outlook Composer Window hosting Web Browser if any email contain Image
    /// </summary>
    internal class DropTargetHandlerWebBrowser : DropTargetHandler
    {
        /// <summary>
        /// Raised from DragDrop with the files found in the data object, and only when there is at
        /// least one.
        /// </summary>
        public event EventHandler<List<SimpleFileInfo>> FilesDropped;
        /// <summary>
        /// Raised with true on DragEnter when the data comes from Outlook, and with false on every
        /// DragLeave whatever the source.
        /// </summary>
        public event EventHandler<Boolean> DragFromOutlook;

        public DropTargetHandlerWebBrowser()
        {
            // These class names describe an embedded web browser control. This constructor leaves
            // the search root unset, so the caller must assign it.
            GrandParentWndClsName = "Shell Embedding";
            ParentWndClsName = "Shell DocObject View";
            TargetWndClsName = "Internet Explorer_Server";
        }

        public DropTargetHandlerWebBrowser(IntPtr hWndSearchRoot)
          : this()
        {
            WndSearchRoot = hWndSearchRoot;
        }

        /// <summary>
        /// This method raises FilesDropped with the dropped files and passes the drop on to the original target.
        /// </summary>
        /// <param name="pDataObj">The data object of this drag n drop operation.</param>
        /// <returns>HRESULT</returns>
        public override int DragDrop(IntPtr pDataObj, Win32.MK grfKeyState, Win32.POINT pt, ref DragDropEffects pdwEffect)
        {
            int retVal = Win32.S_OK;
            Logger.Info("DropTargetHandlerWebBrowser::DragDrop pDataObject:" + pDataObj);
            List<SimpleFileInfo> fileDrop = this.GetFileInfo(pDataObj);
            Logger.Info("Retrieved file info list:" + JsonConvert.SerializeObject(fileDrop));

            if (fileDrop != null && fileDrop.Count > 0)
            {
                if (this.FilesDropped != null)
                {
                    this.FilesDropped(this, fileDrop);
                }
            }

            // Without an original target, the drop still returns S_OK and pdwEffect keeps the
            // value passed in.
            if (this._OriginalDropTargetInterface != null)
            {
                // The effect the original target picks is passed back to the source.
                DragDropEffects effect = pdwEffect;
                retVal = this._OriginalDropTargetInterface.DragDrop(pDataObj, grfKeyState, pt, ref effect);
                pdwEffect = effect;
            }

            return retVal;
        }

        public override int DragEnter(IntPtr pDataObj, Win32.MK grfKeyState, Win32.POINT pt, ref DragDropEffects pdwEffect)
        {
            if (this.IsFromOutlook(pDataObj))
            {
                if (this.DragFromOutlook != null)
                {
                    this.DragFromOutlook(this, true);
                }
            }

            // The event is raised before the base handler sees the drag, and a drag not from
            // Outlook raises nothing here.
            return base.DragEnter(pDataObj, grfKeyState, pt, ref pdwEffect);
        }

        public override int DragLeave()
        {
            if (this.DragFromOutlook != null)
            {
                this.DragFromOutlook(this, false);
            }

            return base.DragLeave();
        }
    }
}
