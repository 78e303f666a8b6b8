using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using CoreShared2013;

namespace CoreOutlook
{
    /// <summary>
    /// Wraps the Explorer instance and provides the Action Pane access to it.
    /// </summary>
    public class WrappedExplorer : IWin32Window
    {
        private const uint WS_POPUP = 0x80000000;
        private const uint WS_CHILD = 0x40000000;
        private const int GWL_STYLE = -16;

        private AttachmentsWorker _attsWorker = null;
        private Explorer _Explorer = null;
        private MailItem _MailItem;
        private int _ID = 0;
        private IntPtr _ExplorerWindow;
        private Selection _selection;
        private TaskPaneWrapper _taskPane;
        private InlineResponseDropFromCoreHelper _InlineResponseDropFromCoreHelper;

        /// <summary>
        /// Callback handlers for the ribbons in the inspector.
        /// </summary>
        CommandCallbackHandlers _commandHandlers;

        public event ExplorerClosedDelegate ExplorerClosedEvent;
        public event EventHandler<InvalidateEventArgs> InvalidateControlEvent;

        public Microsoft.Office.Interop.Outlook.Explorer OutlookExplorer
        {
            get { return _Explorer; }
            set { _Explorer = value; }
        }

        public CommandCallbackHandlers CommandHandlers
        {
            get { return _commandHandlers; }
            set { _commandHandlers = value; }
        }

        public int ID { get { return _ID; } }

        public WrappedExplorer(Explorer explorer, int id, IntPtr explorerWindow)
        {
            _Explorer = explorer;
            _ID = id;
            _ExplorerWindow = explorerWindow;

            var paneControl = new TaskPaneUserControl(new OutlookVerbProvider());
            _taskPane = new TaskPaneWrapper(Globals.ThisAddIn.CustomTaskPanes.Add(paneControl, SharedResources.GetString(StringID.Core), explorer), TaskPaneWrapper.TASK_PANE_DEFAULT_WIDTH, true);
            // The pane comes back shown when it was shown as the last explorer closed (see OnClose).
            object paneState = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\AlraVia\Core\Settings\Outlook\COREPane")?.GetValue(@"COREPaneState");
            if (paneState != null && paneState.ToString() == "Show")
            {
                _taskPane.Visible = true;
            }
            _InlineResponseDropFromCoreHelper = new InlineResponseDropFromCoreHelper(explorer, explorerWindow);

            _commandHandlers = new CommandCallbackHandlers();
            _commandHandlers.AddHandler("CoreOutlookGroupMail", new CommandCallbackHandlerBase(new CommandCallbackConfigParameters() { commandIDs = { "CoreOutlookGroupMail" }, labelID = StringID.Core }));
            _commandHandlers.AddHandler("CoreOutlookGroupMail-SaveToCore", new SaveToCoreCommandHandler(new CommandCallbackConfigParameters() { commandIDs = { "CoreOutlookGroupMail-SaveToCore" }, labelID = StringID.Label_SaveToCore, imageID = ImageID.Save, screenTipID = StringID.ScreenTip_SaveToCore, asyncFunc = SaveSelectionToCoreAsync }, Selection));
            var mailItemHandler = new ContextMenuDocumentHandler(Selection);
            mailItemHandler.AddCommandAsyncFunc("ContextMenuMailItem-SaveToCore", SaveSelectionToCoreAsync);
            _commandHandlers.AddHandler("ContextMenuMailItem-SaveToCore", mailItemHandler);
            var multipleItemsHandler = new ContextMenuMultipleSelectedItemsHandler(Selection);
            multipleItemsHandler.AddCommandAsyncFunc("ContextMenuMultipleItems-SaveToCore", SaveSelectionToCoreAsync);
            _commandHandlers.AddHandler("ContextMenuMultipleItems-SaveToCore", multipleItemsHandler);
            _commandHandlers.AddHandler("ContextMenuAttachments-SaveToCore", new SaveAttachmentsToCoreCommandHandler(new CommandCallbackConfigParameters() { commandIDs = { "ContextMenuAttachments-SaveToCore" }, labelID = StringID.Label_SaveAttachmentToCore, imageID = ImageID.Save }, null));
            _commandHandlers.AddHandler("ContextMenuAttachments", new ContextMenuAttachmentsHandler());
            _commandHandlers.AddHandler("toggleButtonTaskPane", new TaskPaneToggleCommandHandler(new CommandCallbackConfigParameters() { commandIDs = { "toggleButtonTaskPane" }, imageID = ImageID.Core, funcWithBool = ShowTaskPane }, IsTaskPaneVisible));

            ((ExplorerEvents_Event)_Explorer).SelectionChange += OnSelectionChange;
            ((ExplorerEvents_Event)_Explorer).Close += OnClose;
            ((ExplorerEvents_Event)_Explorer).Activate += WrappedExplorer_Activate;
            ((ExplorerEvents_Event)_Explorer).FolderSwitch += WrappedExplorer_FolderSwitch;
            _Explorer.AttachmentSelectionChange += WrappedExplorer_AttachmentSelectionChange;
            _Explorer.InlineResponse += WrappedExplorer_InlineResponse;
        }

        public Selection Selection
        {
            get
            {
                // Created lazily on first access and kept for the life of this wrapper, so every
                // caller shares one Selection.
                if (_selection == null)
                {
                    _selection = new Selection(this);
                }
                return _selection;
            }
        }

        #region Attachments

        private void WrappedExplorer_AttachmentSelectionChange()
        {
            VerbManager.Ribbon.Invalidate();
        }

        /// <summary>
        /// A reply written in the reading pane gets its own attachments worker, as a compose
        /// window does.
        /// </summary>
        private void WrappedExplorer_InlineResponse(object Item)
        {
            _MailItem = Item as MailItem;
            if (_MailItem != null)
            {
                _attsWorker = new AttachmentsWorker(this, ref _MailItem);
                ((ItemEvents_10_Event)_MailItem).Send += WrappedExplorer_Send;
                _MailItem.BeforeAttachmentRead += _MailItem_BeforeAttachmentRead;
                _MailItem.AttachmentRemove += _attsWorker.OnRemoveAttachment;
            }
        }

        // BCGD-1015: Method redundancy fix
        private void _MailItem_BeforeAttachmentRead(Attachment Attachment, ref bool Cancel)
        {
            // A links attachment opens the links editor instead, and Cancel stops Outlook from
            // reading the attachment.
            if (
                _attsWorker != null
                && _attsWorker.IsLinksAttachment(Attachment)
            )
            {
                _attsWorker.EditLinksAttachment();
                Cancel = true;
            }
        }

        // BCGD-1016: MailItem_Send sometimes fires twice.  This is not a fix but what should be done is that attachmentsworker should be instantiated when the mail editor is opened
        // and properly disposed when it is minimized/closed for good
        private void WrappedExplorer_Send(ref bool Cancel)
        {
            _attsWorker.ProcessAttachmentsOnSend();
            // The worker decides whether sending is cancelled after it has processed the
            // attachments.
            Cancel = _attsWorker.CancelSend;
        }
        #endregion

        #region pane
        private void ShowTaskPane(bool onOff)
        {
            _taskPane.Visible = onOff;
        }

        private bool IsTaskPaneVisible()
        {
            return (_taskPane != null && _taskPane.Visible);
        }
        #endregion

        private async void WrappedExplorer_Activate()
        {
        }

        public void OnClose()
        {
            using (var trc = new MethodTracer())
            {
                // Subscribers are told of the close before the pane state is read, so the pane
                // must still exist when they return; _taskPane is read without a null check below.
                if (ExplorerClosedEvent != null)
                {
                    ExplorerClosedEvent(_ID);
                }
            }

            // Figure out whether the taskpane is open, and store the
            // value in the registry.  Read back in the constructor.
            Microsoft.Win32.RegistryKey paneKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(
              @"Software\AlraVia\Core\Settings\Outlook\COREPane");

            object regSetting = paneKey.GetValue(@"COREPaneState");
            // A setting of "Stateless" leaves the stored pane state untouched; any other value, or
            // none, is overwritten with Show or Hide below.
            if (regSetting != null && regSetting.ToString() == "Stateless")
            {
                paneKey.Close();
                return;
            }
            else if (_taskPane.Visible)
            {
                paneKey.SetValue(@"COREPaneState", "Show");
            }
            else
            {
                paneKey.SetValue(@"COREPaneState", "Hide");
            }
            paneKey.Close();
        }

        public void OnSelectionChange()
        {
            using (var trc = new MethodTracer())
            {
                Selection.RetrieveSelection(_Explorer);

                // Ribbon may be null before the ribbon has loaded; both invalidations are skipped
                // then, while the selection is still refreshed above.
                if (VerbManager.Ribbon != null)
                {
                    VerbManager.Ribbon.InvalidateControl(@"CoreOutlookGroupMail-SaveToCore");
                    VerbManager.Ribbon.Invalidate();
                }

                // BCGD-1142 fix: Don't show hidden form while the user is looking at the calendar.
                Microsoft.Office.Interop.Outlook.View oView = _Explorer.CurrentView as Microsoft.Office.Interop.Outlook.View;
                // The hidden form is shown only outside the calendar view; CurrentView is assumed
                // to be a View here, and a null cast result would throw.
                if (oView.ViewType != OlViewType.olCalendarView)
                {
                    // A zero-sized form placed at -1000,-1000 is shown and closed at once, so it
                    // never appears on screen; it is disposed right away and holds no state.
                    Form fHack = new Form();
                    fHack.StartPosition = FormStartPosition.Manual;
                    fHack.Location = new System.Drawing.Point(-1000, -1000);
                    fHack.Size = new System.Drawing.Size(0, 0);
                    fHack.Show();
                    fHack.Close();
                    fHack.Dispose();
                    fHack = null;
                }
            }
        }

        /// <summary>
        /// Saves selected emails from the Outlook's Mail and Calendar folders to Core.
        /// </summary>
        public async Task<bool> SaveSelectionToCoreAsync()
        {
            // BCGD-1124 Fix: Multiple save dialogs open from different threads.  This is a one-shot approach.
            if (_saveOpen)
                return false;
            // The flag is set before the first await, so a second call made while the upload
            // dialog is open returns false at once instead of opening another dialog.
            _saveOpen = true;

            bool retValue = false;
            List<string> tempFileList = new List<string>(), tempFileNameList = new List<string>();
            // Subjects are cut to 200 characters before ".msg" is added, so a display name is at
            // most 204 characters.
            const int MAX_FILENAME_LEN = 200;

            try
            {
                // Create MSG files based on requirement and check filenames for saving 
                // so that the end user doesn't get an error message from the Save File dialog                         
                string tempFolder = Path.GetTempPath();
                // The loop variable is typed MailItem, so the cast is made per item; a selection
                // holding a non-mail item fails the cast rather than be skipped, and the finally
                // below still frees the guard.
                foreach (MailItem email in _Explorer.Selection)
                {
                    if (email != null)
                    {
                        string filename = email.Subject;
                        // A null or empty subject falls back to a shared "not available" name, so
                        // every message still gets a display name.
                        if (string.IsNullOrEmpty(filename))
                        {
                            filename = SharedResources.GetString(StringID._NotAvailableContentName);
                        }
                        if (filename.Length > MAX_FILENAME_LEN)
                        {
                            filename = filename.Substring(0, MAX_FILENAME_LEN);
                        }
                        string messageName = filename + @".msg";
                        char[] invalidChars = Path.GetInvalidFileNameChars();
                        // Each invalid file name character becomes a space; for example "Re: Q1/Q2"
                        // becomes "Re  Q1 Q2.msg". This name is shown to the user only; the file on
                        // disk uses a random name.
                        foreach (char c in invalidChars)
                        {
                            if (messageName.Contains(c))
                                messageName = messageName.Replace(c, ' ');
                        }

                        // A random temp name avoids clashes between messages with the same subject and
                        // keeps the subject out of the path.
                        string tempName = Path.GetRandomFileName() + @".msg";
                        string tempFile = Path.Combine(tempFolder, tempName);
                        email.SaveAs(tempFile, OlSaveAsType.olMSGUnicode);
                        tempFileList.Add(tempFile);
                        tempFileNameList.Add(messageName);
                    }
                }

                // BCGD-1190: Bug: Wrong file size.  Build the SimpleFileInfo list here to override the file size calculation that happens on desktop.
                List<SimpleFileInfo> fileInfoList = new List<SimpleFileInfo>();
                // tempFileList and tempFileNameList are filled in step, so index j pairs each temp
                // file with its display name.
                int j = 0;
                foreach (string tmpFile in tempFileList)
                {
                    // Size is taken from the saved .msg file itself rather than worked out later by
                    // the upload step.
                    long fileSize = new FileInfo(tmpFile).Length;
                    fileInfoList.Add(new SimpleFileInfo()
                    {
                        FileName = tempFileNameList[j++],
                        FilePath = tmpFile,
                        Size = fileSize
                    });
                }

                if (await CoreShared2013.TorbeTix.Core.Instance().UploadFilesWithUI(fileInfoList, this, null))
                {
                    retValue = true;
                }
            }
            finally
            {
                // BCGD- 1124: Fix for not being able to save more than one mail item.  The save dialog was opening in different threads and locking up the upload, which happens in desktop.              
                _saveOpen = false;

                // Temp files are removed whether the upload succeeded, failed or threw; a failed
                // delete is only traced, so the method still returns its result.
                foreach (string tempFile in tempFileList)
                {
                    if (File.Exists(tempFile))
                    {
                        try { File.Delete(tempFile); }
                        catch (System.Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine(ex.Message);
                            System.Diagnostics.Trace.WriteLine(@"Deletion of temporary msg file failed: " + tempFile);
                        }
                    }
                }
            }
            return retValue;
        }

        private void WrappedExplorer_FolderSwitch()
        {
            MAPIFolder cFld = _Explorer.CurrentFolder;
        }
        public void InvalidateControl(string controlID)
        {
            if (InvalidateControlEvent != null)
            {
                InvalidateControlEvent(this, new InvalidateEventArgs(controlID));
            }
        }

        #region IWin32Window Members
        public IntPtr Handle => _ExplorerWindow;
        #endregion


        /// <summary>
        /// Prevents saving multiple items from Outlook simultaneously.
        /// </summary>
        bool _saveOpen = false;
    }
}
