/*
 * Wraps one Outlook mail window. It builds the window's Core task pane and ribbon command
 * handlers, hooks the window and mail events, and hands attachment work to an attachments worker.
 * Activation registers drop targets on unsent items and asks for the task-pane toggle button to be
 * redrawn; closing removes the targets and reports the ID to listeners. The task pane's StartDrop
 * and EndDrop events set a flag that Send waits on. Files dropped from web pages are downloaded,
 * attached and their downloaded copies deleted; files dropped from disk are attached as they are.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CoreShared2013;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using OSI = Microsoft.Office.Core;
using System.Windows.Forms;

namespace CoreOutlook
{
    /// <summary>
    /// Wraps the Outlook Inspector interface and provides Inspector specific functionality
    /// </summary>
    public class WrappedInspector : IWin32Window
    {
        /// <summary>
        /// Built once in the constructor and shared by Send, BeforeAttachmentRead,
        /// AttachmentRemove, the compose-ribbon commands and both file-drop handlers.
        /// </summary>
        private AttachmentsWorker _attsWorker = null;
        private Microsoft.Office.Interop.Outlook.Inspector _Inspector = null;
        private MailItem _MailItem;
        /// <summary>
        /// Starts as the handle passed in, but RegisterDropHandler replaces it with the active
        /// window on first activation; Handle returns whichever value is current, so windows owned
        /// by this wrapper follow that change.
        /// </summary>
        private IntPtr _InspectorWindow;
        /// <summary>
        /// Non-null exactly while drop targets are registered; RegisterDropHandler and
        /// UnRegisterDropHandler use it as the guard for all five handlers.
        /// </summary>
        private DropTargetHandlerForInspectorEditor _dropTargetHandlerContent;
        private DropTargetHandlerForTo _DropTargetHandlerTo = null;
        private DropTargetHandlerForCC _DropTargetHandlerCC = null;
        private DropTargetHandlerForSubject _DropTargetHandlerSubject = null;
        private DropTargetHandlerForEnabled _DropTargetHandlerAttached = null;
        private TaskPaneWrapper _taskPane;
        /// <summary>
        /// Set by the pane's StartDrop and cleared by EndDrop; WrappedInspector_Send keeps pumping
        /// messages until it is false again.
        /// </summary>
        private bool _droppingFromOutlookTOCore = false;

        /// <summary>
        /// Callback handlers for the ribbons in the inspector.
        /// </summary>
        CommandCallbackHandlers _commandHandlers;
        public event InspectorClosedDelegate InspectorClosedEvent;
        public event EventHandler<InvalidateEventArgs> InvalidateControl;

        public CommandCallbackHandlers CommandHandlers
        {
            get { return _commandHandlers; }
            set { _commandHandlers = value; }
        }

        /// <summary>
        /// Wraps the window of one mail; the read ribbon's and the compose ribbon's handlers are
        /// both registered, the ribbon shown picks its own.
        /// </summary>
        public WrappedInspector(Microsoft.Office.Interop.Outlook.Inspector inspector, MailItem mail, int id, IntPtr inspectorWindow)
        {
            _Inspector = inspector;
            _MailItem = mail;
            ID = id;
            _InspectorWindow = inspectorWindow;
            // The worker must exist before the handler table, because the compose commands below
            // bind its InsertFromCORE, InsertLinkFromCORE and EditLinksAttachment methods as
            // delegates; the field is passed by ref, so the worker may reassign it.
            _attsWorker = new AttachmentsWorker(this, ref _MailItem);

            var paneControl = new TaskPaneUserControl();
            // These two events drive the flag that Send waits on before processing attachments.
            paneControl.StartDrop += TaskPaneUserControl_StartDrop;
            paneControl.EndDrop += TaskPaneUserControl_EndDrop;
            _taskPane = new TaskPaneWrapper(Globals.ThisAddIn.CustomTaskPanes.Add(paneControl, SharedResources.GetString(StringID.Core), inspector));

            _commandHandlers = new CommandCallbackHandlers();
            // One group handler is listed under both the read and compose group IDs, so either
            // ribbon gets the Core label.
            _commandHandlers.AddHandler("CoreOutlookGroups", new CommandCallbackHandlerBase(new CommandCallbackConfigParameters() { commandIDs = { "CoreOutlookGroupRead", "CoreOutlookGroupCompose" }, labelID = StringID.Core }));
            _commandHandlers.AddHandler("CoreOutlookGroupRead-SaveToCore", new SaveToCoreCommandHandler(new CommandCallbackConfigParameters() { commandIDs = { "CoreOutlookGroupRead-SaveToCore" }, labelID = StringID.Label_SaveToCore, imageID = ImageID.Save, screenTipID = StringID.ScreenTip_SaveToCore, asyncFunc = SaveItemToCoreAsync }, new InspectorSelection(inspector)));
            _commandHandlers.AddHandler("CoreOutlookGroupRead-SaveAttachmentsToCore", new SaveAttachmentsToCoreCommandHandler(new CommandCallbackConfigParameters() { commandIDs = { "CoreOutlookGroupRead-SaveAttachmentsToCore" }, labelID = StringID.Label_SaveAttachmentToCore, imageID = ImageID.Save }, inspector));
            _commandHandlers.AddHandler("CoreOutlookGroupCompose-InsertFromCore", new InsertFromCoreCommandHandler(new CommandCallbackConfigParameters() { commandIDs = { "CoreOutlookGroupCompose-InsertFromCore" }, labelID = StringID.Label_InsertFromCore, imageID = ImageID.Open, asyncFunc = _attsWorker.InsertFromCORE }, inspector));
            _commandHandlers.AddHandler("CoreOutlookGroupCompose-InsertLinkFromCore", new InsertFromCoreCommandHandler(new CommandCallbackConfigParameters() { commandIDs = { "CoreOutlookGroupCompose-InsertLinkFromCore" }, labelID = StringID.Label_InsertLinkFromCore, imageID = ImageID.Link, asyncFunc = _attsWorker.InsertLinkFromCORE }, inspector));
            _commandHandlers.AddHandler("CoreOutlookGroupCompose-EditLinks", new EditLinksAttachmentHandler(new CommandCallbackConfigParameters() { commandIDs = { "CoreOutlookGroupCompose-EditLinks" }, labelID = StringID.Label_EditLinksAttachment, imageID = ImageID.EditLinks, func = _attsWorker.EditLinksAttachment }));
            _commandHandlers.AddHandler("toggleButtonTaskPane", new TaskPaneToggleCommandHandler(new CommandCallbackConfigParameters() { commandIDs = { "toggleButtonTaskPane" }, imageID = ImageID.Core, funcWithBool = ShowTaskPane }, IsTaskPaneVisible));

            ((InspectorEvents_Event)_Inspector).Activate += WrappedInspector_Activate;
            ((InspectorEvents_Event)_Inspector).Close += WrappedInspector_Close;
            // Any change in the selected attachments invalidates the whole ribbon so attachment
            // commands are asked for their state again.
            _Inspector.AttachmentSelectionChange += WrappedInspector_AttachmentSelectionChange;
            ((ItemEvents_10_Event)_MailItem).Send += WrappedInspector_Send;
            // Links attachments are intercepted before Outlook reads them; the handler below opens
            // the links editor in their place.
            _MailItem.BeforeAttachmentRead += _MailItem_BeforeAttachmentRead;
            _MailItem.AttachmentRemove += _attsWorker.OnRemoveAttachment;
        }

        #region Attachments

        /// <summary>
        /// When the attachment about to be read is a links attachment, the worker's editor opens
        /// and setting Cancel stops Outlook's own read; other attachments pass through with Cancel
        /// untouched.
        /// </summary>
        private void _MailItem_BeforeAttachmentRead(Attachment Attachment, ref bool Cancel)
        {
            if (
                _attsWorker != null
                && _attsWorker.IsLinksAttachment(Attachment)
            )
            {
                _attsWorker.EditLinksAttachment();
                Cancel = true;
            }
        }

        private void WrappedInspector_AttachmentSelectionChange()
        {
            VerbManager.Ribbon.Invalidate();
        }

        // BCGD-1016: MailItem_Send sometimes fires twice.  This is not a fix but what should be done is that attachmentsworker should be instantiated when the mail editor is opened
        // and properly disposed when it is minimized/closed for good

        private void WrappedInspector_Send(ref bool Cancel)
        {
            // Attachments are processed only when the window still has a current item; otherwise
            // Cancel stays as Outlook passed it.
            if (_Inspector.CurrentItem != null)
            {
                UISynchronizationContext.SetThreadContext();
                // The loop body runs before the test, so Send always pumps messages and sleeps at
                // least once, about 50 ms, even with no drop; during a pane drop it repeats in 50
                // ms steps so EndDrop can run and clear the flag.
                do
                {
                    System.Windows.Forms.Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                } while (_droppingFromOutlookTOCore);
                      
                // The worker decides whether the send goes ahead; its CancelSend becomes Outlook's
                // Cancel.
                _attsWorker.ProcessAttachmentsOnSend();
                Cancel = _attsWorker.CancelSend;
            }
        }
        #endregion


        #region pane
        private void TaskPaneUserControl_EndDrop()
        {
            _droppingFromOutlookTOCore = false;
        }

        private void TaskPaneUserControl_StartDrop()
        {
            _droppingFromOutlookTOCore = true;
        }

        private void ShowTaskPane(bool onOff)
        {
            _taskPane.Visible = onOff;
        }

        private bool IsTaskPaneVisible()
        {
            return _taskPane.Visible;
        }
        #endregion

        private void WrappedInspector_Activate()
        {
            // Drop targets are registered only on items not yet sent; the toggle-button redraw
            // runs on every activation so the button reflects this window's pane.
            if (_Inspector != null && _Inspector.CurrentItem.Sent == false)
            {
                RegisterDropHandler();
            }
            RaiseInvalidateControl("toggleButtonTaskPane");
        }

        private void WrappedInspector_Close()
        {
            // Drop targets are removed before listeners hear of the close, which they learn
            // through the ID given at construction.
            UnRegisterDropHandler();
            if (InspectorClosedEvent != null)
            {
                InspectorClosedEvent(ID);
            }
        }

        /// <summary>
        /// Saves the open mail to a temporary .msg file and uploads it to Core as the explorer does
        /// with its selection; the file is deleted afterwards.
        /// </summary>
        public async Task<bool> SaveItemToCoreAsync()
        {
            // The item is written to a temporary file whose path saveToNimbus returns; the display
            // name comes separately from getFileName and falls back to the not-available string
            // when empty.
            var fileSaver = new FileSaver(_MailItem);
            string tempFile = fileSaver.saveToNimbus();
            string fileName = fileSaver.getFileName();
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = SharedResources.GetString(StringID._NotAvailableContentName);
            }
            var fileInfoList = new List<SimpleFileInfo>();
            // Splitting on invalid file-name characters and joining with spaces turns each one
            // into a space, e.g. "Q1/Q2" gives "Q1 Q2.msg"; the size is read from the file just
            // written.
            fileInfoList.Add(new SimpleFileInfo() { FileName = string.Join(" ", (fileName + @".msg").Split(Path.GetInvalidFileNameChars())), FilePath = tempFile, Size = new FileInfo(tempFile).Length });

            bool retValue = await CoreShared2013.TorbeTix.Core.Instance().UploadFilesWithUI(fileInfoList, this, null);

            // The temporary file is deleted once the upload call returns, whether it reported
            // success or not.
            File.Delete(tempFile);
            return retValue;
        }

        private void RegisterDropHandler()
        {
            // Repeated activations register only once per open window, until close sets the field
            // back to null.
            if (_dropTargetHandlerContent == null)
            {
                // Both the active window and the stored handle are logged, then the active window
                // replaces the stored handle for every target below.
                IntPtr wHandle = Win32.GetActiveWindow();
                CoreShared2013.Logger.Info("WindowFind:" + wHandle.ToString());
                CoreShared2013.Logger.Info("ActiveWindow:" + _InspectorWindow.ToString());
                _InspectorWindow = wHandle;

                _dropTargetHandlerContent = new DropTargetHandlerForInspectorEditor(_InspectorWindow);
                _dropTargetHandlerContent.RegisterDropTarget();
                _dropTargetHandlerContent.FileDropedFromWebPage += new EventHandler<DropEventArgs>(_dropTargetHandler_FileDropedFromWebPage);
                _dropTargetHandlerContent.FileDropedFromFileSystem += new EventHandler<DropEventFileListArgs>(_dropTargetHandler_FileDropedFromFileSystem);

                // Versions up to 15 get one attached-area handler and 16 onward another; together
                // the two branches cover every version number.
                if (ThisAddIn.OutlookMajorVersionNum <= 15)
                {
                    _DropTargetHandlerAttached = new DropTargetHandlerForAttached(_InspectorWindow);
                }
                else if (ThisAddIn.OutlookMajorVersionNum >= 16)
                {
                    _DropTargetHandlerAttached = new DropTargetHandlerForAttachedOL2016(_InspectorWindow);
                }
                _DropTargetHandlerAttached.RegisterDropTarget();
                _DropTargetHandlerAttached.FileDropedFromWebPage += new EventHandler<DropEventArgs>(_dropTargetHandler_FileDropedFromWebPage);
                _DropTargetHandlerAttached.FileDropedFromFileSystem += new EventHandler<DropEventFileListArgs>(_dropTargetHandler_FileDropedFromFileSystem);

                // The To, CC and Subject targets are registered without file-drop events being
                // subscribed here.
                _DropTargetHandlerTo = new DropTargetHandlerForTo(_InspectorWindow);
                _DropTargetHandlerTo.RegisterDropTarget();

                _DropTargetHandlerCC = new DropTargetHandlerForCC(_InspectorWindow);
                _DropTargetHandlerCC.RegisterDropTarget();

                _DropTargetHandlerSubject = new DropTargetHandlerForSubject(_InspectorWindow);
                _DropTargetHandlerSubject.RegisterDropTarget();

            }
        }

        /// <summary>
        /// Starts the download, then blocks this thread under a wait cursor, polling every 250 ms
        /// until the task completes, so Result below does not wait; a faulted download surfaces as
        /// an exception from Result. Downloaded files are attached, then deleted if they still
        /// exist.
        /// </summary>
        private void _dropTargetHandler_FileDropedFromWebPage(object sender, DropEventArgs e)
        {
            System.Threading.Tasks.Task<string[]> adTask = CoreShared2013.TorbeTix.Core.Instance().DownloadFilesAsync(e.UriFileDrop);

            Cursor.Current = Cursors.WaitCursor;
            do
            {
                System.Threading.Thread.Sleep(250);
            } while (adTask.IsCompleted == false);
            Cursor.Current = Cursors.Default;

            string[] downList = adTask.Result;
            _attsWorker.InsertAsAttachment(downList);

            foreach (string file in downList)
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
        }

        private void _dropTargetHandler_FileDropedFromFileSystem(object sender, DropEventFileListArgs e)
        {
            // An empty drop does nothing; otherwise the list is copied into an array for
            // InsertAsAttachment, and the dropped files are left where they are.
            if (e.FileList.Count > 0)
            {
                string[] fileArray = new string[e.FileList.Count];
                e.FileList.CopyTo(fileArray, 0);
                _attsWorker.InsertAsAttachment(fileArray);
            }
        }

        private void UnRegisterDropHandler()
        {
            // All five handlers are torn down together, keyed on the content handler as in
            // RegisterDropHandler; each unsubscribe passes a new delegate for the same method,
            // which still removes the earlier one because delegates compare by target and method.
            if (_dropTargetHandlerContent != null)
            {
                _dropTargetHandlerContent.UnRegisterDropHandler();
                _dropTargetHandlerContent.FileDropedFromWebPage -= new EventHandler<DropEventArgs>(_dropTargetHandler_FileDropedFromWebPage);
                _dropTargetHandlerContent.FileDropedFromFileSystem -= new EventHandler<DropEventFileListArgs>(_dropTargetHandler_FileDropedFromFileSystem);
                _dropTargetHandlerContent = null;

                _DropTargetHandlerTo.UnRegisterDropHandler();
                _DropTargetHandlerTo = null;

                _DropTargetHandlerCC.UnRegisterDropHandler();
                _DropTargetHandlerCC = null;

                _DropTargetHandlerSubject.UnRegisterDropHandler();
                _DropTargetHandlerSubject = null;

                _DropTargetHandlerAttached.UnRegisterDropHandler();
                _DropTargetHandlerAttached.FileDropedFromWebPage -= new EventHandler<DropEventArgs>(_dropTargetHandler_FileDropedFromWebPage);
                _DropTargetHandlerAttached.FileDropedFromFileSystem -= new EventHandler<DropEventFileListArgs>(_dropTargetHandler_FileDropedFromFileSystem);
                _DropTargetHandlerAttached = null;
            }
        }

        private void RaiseInvalidateControl(string controlID)
        {
            // The tracer scope wraps only raising the event; listeners get the ID of the control
            // to redraw.
            using (var trc = new MethodTracer())
            {
                if (InvalidateControl != null)
                {
                    InvalidateControl(this, new InvalidateEventArgs(controlID));
                }
            }
        }

        /// <summary>
        /// Gives other classes in the assembly the wrapped Inspector.
        /// </summary>
        internal Microsoft.Office.Interop.Outlook.Inspector Inspector { get { return _Inspector; } }

        #region IWin32Window Members
        public IntPtr Handle => _InspectorWindow;
        #endregion

        /// <summary>
        /// Set from the constructor and passed to InspectorClosedEvent when the window closes.
        /// </summary>
        public int ID { get; set; } = 0;
    }
}
