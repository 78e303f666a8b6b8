/*
 * Attaches files dropped onto an Outlook inline reply, shown inside the explorer window, to the
 * reply being composed. The constructor subscribes to the explorer's inline-response open and
 * close events. Opening a mail reply registers a set of drop target handlers on the explorer
 * window, and closing it unregisters them all. Drops from a web page are downloaded to local
 * files, attached and then deleted, while drops from the file system are attached directly. The
 * To, Cc and Subject fields get handlers that refuse drags coming from Core and take no part in
 * attaching.
 */
namespace CoreOutlook
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using CoreShared2013;
    using CoreShared2013.TorbeTix;
    using OutlookApplication = Microsoft.Office.Interop.Outlook.Application;
    using OutlookAttachments = Microsoft.Office.Interop.Outlook.Attachments;
    using OutlookExplorer = Microsoft.Office.Interop.Outlook.Explorer;
    using OutlookMailItem = Microsoft.Office.Interop.Outlook.MailItem;

    public class InlineResponseDropFromCoreHelper
    {
        // Must use current explorer instance of Outlook
        private OutlookExplorer _Explorer;
        private IntPtr _ExplorerWindow;

        // DragDrop Handler
        private DropTargetHandlerForInlineRespose _DropTargetHandlerContent;
        private DropTargetHandlerForTo _DropTargetHandlerTo;
        private DropTargetHandlerForCC _DropTargetHandlerCC;
        private DropTargetHandlerForSubject _DropTargetHandlerSubject;
        private DropTargetHandlerForEnabled _DropTargetHandlerAttached;

        /// <summary>
        /// The explorer window handle is kept so that it can be passed to every handler as the root
        /// of its window search.
        /// </summary>
        public InlineResponseDropFromCoreHelper(OutlookExplorer explorer, IntPtr explorerWindow)
        {
            _Explorer = explorer;
            _ExplorerWindow = explorerWindow;
            _Explorer.InlineResponse += Explorer_InlineResponse_Event;
            _Explorer.InlineResponseClose += Explorer_InlineResponseClose_Event;
        }

        private void RegisterDropHandlerForInlineResponse()
        {
            // A null content handler means nothing is registered yet, so repeated inline-response
            // events do not register handlers twice.
            if (_DropTargetHandlerContent == null)
            {
                _DropTargetHandlerContent = new DropTargetHandlerForInlineRespose(_ExplorerWindow);
                _DropTargetHandlerContent.RegisterDropTarget();
                _DropTargetHandlerContent.FileDropedFromWebPage += new EventHandler<DropEventArgs>(this._dropTargetHandler_FileDropedFromWebPage);
                _DropTargetHandlerContent.FileDropedFromFileSystem += new EventHandler<DropEventFileListArgs>(this._DropTargetHandlerAttached_FileDropedFromFileSystem);

                // The attachment-area handler depends on the Outlook major version: version 15
                // uses one class, and 16 or later uses another.
                if (ThisAddIn.OutlookMajorVersionNum == 15)
                {
                    _DropTargetHandlerAttached = new DropTargetHandlerForAttached(_ExplorerWindow);
                }
                else if (ThisAddIn.OutlookMajorVersionNum >= 16)
                {
                    _DropTargetHandlerAttached = new DropTargetHandlerForAttachedOL2016(_ExplorerWindow);
                }

                _DropTargetHandlerAttached.RegisterDropTarget();
                _DropTargetHandlerAttached.FileDropedFromWebPage += new EventHandler<DropEventArgs>(this._dropTargetHandler_FileDropedFromWebPage);
                _DropTargetHandlerAttached.FileDropedFromFileSystem += new EventHandler<DropEventFileListArgs>(this._DropTargetHandlerAttached_FileDropedFromFileSystem);

                // These three handlers are registered, but no events are subscribed on them.
                // Through their base class they refuse drags from Core onto the To, Cc and Subject
                // boxes.
                _DropTargetHandlerTo = new DropTargetHandlerForTo(_ExplorerWindow);
                _DropTargetHandlerTo.RegisterDropTarget();

                _DropTargetHandlerCC = new DropTargetHandlerForCC(_ExplorerWindow);
                _DropTargetHandlerCC.RegisterDropTarget();

                _DropTargetHandlerSubject = new DropTargetHandlerForSubject(_ExplorerWindow);
                _DropTargetHandlerSubject.RegisterDropTarget();
            }
        }

        private void UnRegisterDropHandler()
        {
            // All five handlers are created together, so a non-null content handler stands for the
            // whole set. Unsubscribing with a freshly built delegate works because delegates
            // compare equal by target and method.
            if (_DropTargetHandlerContent != null)
            {
                _DropTargetHandlerContent.UnRegisterDropHandler();
                _DropTargetHandlerContent.FileDropedFromWebPage -= new EventHandler<DropEventArgs>(this._dropTargetHandler_FileDropedFromWebPage);
                _DropTargetHandlerContent.FileDropedFromFileSystem -= new EventHandler<DropEventFileListArgs>(this._DropTargetHandlerAttached_FileDropedFromFileSystem);
                _DropTargetHandlerContent = null;

                _DropTargetHandlerTo.UnRegisterDropHandler();
                _DropTargetHandlerTo = null;

                _DropTargetHandlerCC.UnRegisterDropHandler();
                _DropTargetHandlerCC = null;

                _DropTargetHandlerSubject.UnRegisterDropHandler();
                _DropTargetHandlerSubject = null;

                _DropTargetHandlerAttached.UnRegisterDropHandler();
                _DropTargetHandlerAttached.FileDropedFromWebPage -= new EventHandler<DropEventArgs>(this._dropTargetHandler_FileDropedFromWebPage);
                _DropTargetHandlerAttached.FileDropedFromFileSystem -= new EventHandler<DropEventFileListArgs>(this._DropTargetHandlerAttached_FileDropedFromFileSystem);
                _DropTargetHandlerAttached = null;
            }
        }

        private void _dropTargetHandler_FileDropedFromWebPage(object sender, DropEventArgs e)
        {
            // ActiveInlineResponse is read by reflection as a late-bound property. The cast yields
            // null if the result is not a mail item.
            OutlookMailItem currentItem = _Explorer.GetType().InvokeMember(
                          "ActiveInlineResponse",
                          BindingFlags.Instance
                          | BindingFlags.Public
                          | BindingFlags.GetProperty,
                          null,
                          _Explorer,
                          null) as OutlookMailItem;

            // The download runs asynchronously, but this handler blocks until it finishes,
            // sleeping 3000 ms before each check. Even a download that completes at once therefore
            // holds the handler for at least 3 seconds, with the wait cursor shown throughout.
            var downloadTask = CoreShared2013.TorbeTix.Core.Instance().DownloadFilesAsync(e.UriFileDrop);
            Cursor.Current = Cursors.WaitCursor;
            do
            {
                System.Threading.Thread.Sleep(3000);
            }
            while (!(downloadTask.IsCompleted));
            Cursor.Current = Cursors.Default;
            var results = downloadTask.Result;

            // Attach the file to the email
            OutlookItem oItem = OutlookItem.Alloc(currentItem);
            OutlookAttachments attachments = oItem.Attachments as OutlookAttachments;

            // Empty names in the results are skipped, and the rest are attached by value, which
            // stores a copy of each file in the item.
            foreach (var filename in results)
            {
                if (!string.IsNullOrEmpty(filename))
                {
                    attachments.Add(filename,
                        Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue,
                        System.Reflection.Missing.Value,
                        System.Reflection.Missing.Value
                    );
                }
            }

            // Because each attachment holds its own copy, the downloaded files are removed
            // afterwards. Names that no longer exist on disk, including empty ones, are passed
            // over.
            foreach (var filename in results)
            {
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
            }
        }

        private void _DropTargetHandlerAttached_FileDropedFromFileSystem(object sender, DropEventFileListArgs e)
        {
            if (e.FileList.Count > 0)
            {
                // The dropped names are copied into an array first, and the attachments are added
                // from that copy. An empty list attaches nothing.
                string[] copyOfFileList = new string[e.FileList.Count];
                e.FileList.CopyTo(copyOfFileList, 0);

                // Unlike the web-page path, the active inline response is read here through the
                // typed property.
                OutlookMailItem currentItem = _Explorer.ActiveInlineResponse;

                // Attach the file to the email
                OutlookItem oItem = OutlookItem.Alloc(currentItem);
                OutlookAttachments attachments = oItem.Attachments as OutlookAttachments;

                foreach (var filename in copyOfFileList)
                {
                    if (!string.IsNullOrEmpty(filename))
                    {
                        attachments.Add(filename,
                            Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue,
                            System.Reflection.Missing.Value,
                            System.Reflection.Missing.Value
                        );
                    }
                }
            }
        }

        private void Explorer_InlineResponse_Event(object Item)
        {
            // Only mail items trigger registration; any other inline item leaves the handlers as
            // they are.
            if (Item is OutlookMailItem)
            {
                RegisterDropHandlerForInlineResponse();
            }
        }

        private void Explorer_InlineResponseClose_Event()
        {
            UnRegisterDropHandler();
        }
    }
}
