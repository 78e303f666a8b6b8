/*
 * Connects Word to the shared TorbeTix core. Startup initializes Config, subscribes to
 * DocumentOpen, registers the OpenFromCore and SaveToCore handlers, then tests the
 * application-wide flag. Each opened document is removed from the recent list and has its file
 * flags tested, after which the ribbon is invalidated. CreateRibbonExtensibilityObject registers
 * the Core handler and returns the one VerbManager, and GetCommandHandler resolves ribbon controls
 * against the registered handlers. The remaining methods expose Word's open, save, close and path
 * operations through IAppInt, and SaveDocumentToCore passes the add-in itself to the core.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using CoreShared2013;
using TorbeTix = CoreShared2013.TorbeTix;

namespace CoreWord2013
{
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute(0)]
    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase, IAppInt, IAppIntOperations
    {
        /// <summary>
        /// With a document, looks up the user and document IDs from its folder path and tests that
        /// file's flag. With null, it tests the application-wide flag instead. Either way the
        /// ribbon is then invalidated so Office re-queries its callbacks, and the result is always
        /// true.
        /// </summary>
        public static async Task<bool> CheckRibbonFlagsAsync(Document doc)
        {
            if (doc != null)
            {
                string userID = "";
                string docID = "";
                TorbeTix.Core.Instance().GetUserIDDocID(doc.Path, ref userID, ref docID);
                await CommandCallbackHandlerWordBase.TestFileFlagAsync(docID, userID);
            }
            else
            {
                await CommandCallbackHandlerWordBase.TestAppFlagAsync();
            }

            // Ribbon stays null until the ribbon has been loaded, and before then there is nothing
            // to refresh.
            if (VerbManager.Ribbon != null)
                VerbManager.Ribbon.Invalidate();
            return true;
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            Config.Initialize(this.Application, "Word");
            this.Application.DocumentOpen += Word_event_DocumentOpen;

            // Stored under these keys, which GetCommandHandler later resolves for the clicked
            // ribbon control.
            _commandHandlers.AddHandler("OpenFromCore", new OpenFromCoreCommandHandler(OpenDocumentFromCore));
            _commandHandlers.AddHandler("SaveToCore", new SaveToCoreCommandHandler(SaveDocumentToCore));

            // Not awaited: startup returns while the flag test runs, and its exceptions are not
            // observed here.
            CheckRibbonFlagsAsync(null);
        }

        public IRibbonCommandCallbackBase GetCommandHandler(IRibbonControl control)
        {
            return _commandHandlers.GetCommandHandler(control);
        }

        public async Task<bool> SaveDocumentToCore()
        {
            try
            {
                // Word throws when no document is open, which lands in the catch below and yields
                // false.
                var activeDocument = Application.ActiveDocument;

                // Do not sync ribbon toggle files, just save them
                if (activeDocument.Path.Contains(".otcoresettings"))
                {
                    activeDocument.Save();
                    return true;
                }

                string fileType = "docx"; // Default for a new document
                string fileName = activeDocument.FullName;
                // An unsaved document has an empty Path and keeps the docx default with its
                // FullName as the name. For C:\a\report.docm the values become "docm" and
                // "report".
                if (activeDocument.Path.Length > 0)
                {
                    fileType = Path.GetExtension(fileName).Trim('.');
                    fileName = Path.GetFileNameWithoutExtension(fileName);
                }

                // The active window's handle becomes the owner for whatever the core shows.
                return await TorbeTix.Core.Instance().SaveFile(this, fileName, fileType, new WindowWrapper(new IntPtr(Application.ActiveWindow.Hwnd)), null);
            }
            catch (Exception ex)
            {
                // Any failure is only traced, and the method returns false.
                Trace.WriteLine(ex.Message);
            }
            return false;
        }

        public async Task<bool> OpenDocumentFromCore()
        {
            // With no document open there is no active window to ask, so handle 0 is passed
            // instead.
            int windowHandle = 0;
            if (Application.Documents.Count > 0)
                windowHandle = Application.ActiveWindow.Hwnd;
            OpenFileInfo fileInfo = await TorbeTix.Core.Instance().OpenFile(new WindowWrapper(new IntPtr(windowHandle)));

            // The document's open event checks its flags
            if (fileInfo.FilePath != null && fileInfo.FilePath.Length > 0 && File.Exists(fileInfo.FilePath))
            {
                // Returns false when the core gives a null or empty path or the file does not
                // exist.
                Application.Documents.Open(fileInfo.FilePath);
                return true;
            }
            return false;
        }

        private void Word_event_DocumentOpen(Document Doc)
        {
            try
            {
                // Exceptions from the recent-list cleanup are swallowed. The flag check is not
                // awaited, so its failures are not caught here.
                CleanRecent.RemoveFileFromRecent(Doc);
                CheckRibbonFlagsAsync(Doc);
            }
            catch (Exception)
            {
            }
        }

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            // FinishInitialization calls this before OnStartup, so the handler is attached in
            // time.
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
        }

        #endregion

        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            // Runs on every call, while the VerbManager is built only once and then returned
            // again.
            _commandHandlers.AddHandler("Core", new CommandCallbackHandlerBase(new CommandCallbackConfigParameters() { commandIDs = { "Core", "CoreWordGroup", "CoreTabBS", "SaveGroupBS" }, labelID = StringID.Core }));
            if (_verbManager == null)
                _verbManager = new VerbManager(this);
            return _verbManager;
        }

        public void OpenFile(string path)
        {
            Application.Documents.Open(path);
        }

        /// <summary>
        /// The path argument is used only when the document needs a new name.
        /// </summary>
        public void SaveFile(string path)
        {
            var activeDocument = Application.ActiveDocument;

            // A new document (no path) or one kept online is saved under a fresh name in the given folder
            if (activeDocument.Path.Length > 0 && !activeDocument.Path.StartsWith("https://"))
                activeDocument.Save();
            else
                activeDocument.SaveAs2(Path.Combine(path, Guid.NewGuid().ToString()));
        }

        public void InsertPicture(string path)
        {
            throw new NotSupportedException();
        }

        public void InsertFile(string path)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the folder only, which is empty for an unsaved document; GetFilePath returns the
        /// full name.
        /// </summary>
        public string GetFileDirectory()
        {
            return Application.ActiveDocument.Path;
        }

        public void CloseFile()
        {
            Application.ActiveDocument.Close();
        }

        public string GetFilePath()
        {
            return Application.ActiveDocument.FullName;
        }

        /// <summary>
        /// Only the document ribbon has markup, so any other id yields null.
        /// </summary>
        public string GetUIXML(string id)
        {
            string retXML = null;
            switch (id)
            {
                case "Microsoft.Word.Document":
                    retXML = global::CoreWord2013.Properties.Resources.WordRibbon;
                    break;
            }
            return retXML;
        }
    }
}
