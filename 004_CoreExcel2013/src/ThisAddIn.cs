using System;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using CoreShared2013;
using TorbeTix = CoreShared2013.TorbeTix;

namespace CoreExcel2013
{
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute(0)]
    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase, IAppInt, IAppIntOperations
    {

        private CommandCallbackHandlers _commandHandlers = new CommandCallbackHandlers();
        private VerbManager _verbManager;

        object missing = System.Type.Missing;

        public xlEvents m_xlAppEvents;
        public Microsoft.Office.Interop.Excel.Application m_application;

        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;
        internal Microsoft.Office.Tools.SmartTagCollection VstoSmartTags;

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        internal Microsoft.Office.Interop.Excel.Application Application;

        public CommandCallbackHandlers CommandHandlers
        {
            get
            {
                return _commandHandlers;
            }
            set
            {
                _commandHandlers = value;
            }
        }

        public static async System.Threading.Tasks.Task<bool> CheckRibbonFlagsAsync(Microsoft.Office.Interop.Excel.Workbook wb)
        {
            try
            {
                if (wb == null)
                {
                    await CommandCallbackHandlerExcelBase.TestAppFlagAsync();
                }
                else
                {
                    string userID = "";
                    string documentID = "";
                    CoreShared2013.TorbeTix.Core.Instance().GetUserIDDocID(wb.Path, ref userID, ref documentID);
                    await CommandCallbackHandlerExcelBase.TestFileFlagAsync(documentID, userID);
                }
            }
            catch (Exception e)
            {
                // Callers start this without awaiting it, so a failed check is logged here and the
                // ribbon is still refreshed.
                CoreShared2013.Logger.Error(e.Message);
            }

            if (VerbManager.Ribbon != null)
            {
                VerbManager.Ribbon.Invalidate();
            }
            return true;
        }

        void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            Config.Initialize(this.Application, "Excel");
            this.m_application = this.Application;
            m_xlAppEvents = new xlEvents(this.Application);
            m_xlAppEvents.DisableEventsIfEmbedded = true;
            this.m_xlAppEvents.SetupConnection(this.m_application);

            this.CommandHandlers.AddHandler("CoreExcelGroup", new CommandCallbackHandlerBase(new CommandCallbackConfigParameters()
            {
                commandIDs = { "CoreExcelGroup" },
                labelID = StringID.Core
            }));

            this.CommandHandlers.AddHandler("SaveToCore", new CommandCallbackHandlerExcelBase(new CommandCallbackConfigParameters()
            {
                commandIDs = { "SaveToCore", "SaveToCoreBS" },
                labelID = StringID.Label_SaveToCore,
                imageID = ImageID.Save,
                screenTipID = StringID.ScreenTip_SaveToCore,
                asyncFunc = SaveDocumentToCore
            }));

            this.CommandHandlers.AddHandler("OpenFromCore", new CommandCallbackHandlerExcelBase(new CommandCallbackConfigParameters()
            {
                commandIDs = { "OpenFromCore", "OpenFromCoreBS" },
                labelID = StringID.Label_OpenFromCore,
                imageID = ImageID.Open,
                screenTipID = StringID.ScreenTip_OpenFromCore,
                asyncFunc = OpenDocumentFromCore
            }));

            this.CommandHandlers.AddHandler("InsertPictureFromCore", new CommandCallbackHandlerExcelBase(new CommandCallbackConfigParameters()
            {
                commandIDs = { "InsertPictureFromCore", "InsertPictureFromCoreBS" },
                labelID = StringID.Label_InsertPictureFromCore,
                imageID = ImageID.Picture,
                screenTipID = StringID.Label_InsertPictureFromCore,
                asyncFunc = InsertPictureFromCore
            }));

            //Core Collaboration
            this.CommandHandlers.AddHandler("CoreExcelInfoGroup", new CommandCallbackHandlerBase(new CommandCallbackConfigParameters()
            {
                commandIDs = { "CoreExcelInfoGroup" },
                labelID = StringID.Core
            }));

            this.CommandHandlers.AddHandler("CoreTags", new CommandCallbackHandlerExcelBase(new CommandCallbackConfigParameters()
            {
                commandIDs = { "CoreTags", "CoreTagsBS" },
                labelID = StringID.Label_Tags,
                imageID = ImageID.Tags,
                screenTipID = StringID.ScreenTip_Tags,
                asyncFunc = EditTags
            }));

            this.CommandHandlers.AddHandler("CoreCollaborators", new CommandCallbackHandlerExcelBase(new CommandCallbackConfigParameters()
            {
                commandIDs = { "CoreCollaborators", "CoreCollaboratorsBS" },
                labelID = StringID.Label_Collaborators,
                imageID = ImageID.Collaborators,
                screenTipID = StringID.ScreenTip_Collaborators,
                asyncFunc = EditCollaborators
            }));

            this.CommandHandlers.AddHandler("CoreComments", new CommandCallbackHandlerExcelBase(new CommandCallbackConfigParameters()
            {
                commandIDs = { "CoreComments", "CoreCommentsBS" },
                labelID = StringID.Label_Comments,
                imageID = ImageID.Comments,
                screenTipID = StringID.ScreenTip_Comments,
                asyncFunc = EditComments
            }));

            this.CommandHandlers.AddHandler("SaveTask", new CommandCallbackHandlerBase(new CommandCallbackConfigParameters()
            {
                commandIDs = { "SaveTask" },
                labelID = StringID.Core,
                imageID = ImageID.Core
            }));

            this.CommandHandlers.AddHandler("SaveGroupBS", new CommandCallbackHandlerBase(new CommandCallbackConfigParameters()
            {
                commandIDs = { "SaveGroupBS" },
                labelID = StringID.Core
            }));

            this.CommandHandlers.AddHandler("OpenTask", new CommandCallbackHandlerBase(new CommandCallbackConfigParameters()
            {
                commandIDs = { "OpenTask" },
                labelID = StringID.Core,
                imageID = ImageID.Core
            }));

            this.CommandHandlers.AddHandler("OpenGroupBS", new CommandCallbackHandlerBase(new CommandCallbackConfigParameters()
            {
                commandIDs = { "OpenGroupBS" },
                labelID = StringID.Core
            }));

            this.CommandHandlers.AddHandler("CoreTabBS", new CommandCallbackHandlerExcelBase(new CommandCallbackConfigParameters()
            {
                commandIDs = { "CoreTabBS" },
                labelID = StringID.Core,
                imageID = ImageID.Core,
                titleID = StringID.Core
            }));

            this.CommandHandlers.AddHandler("CoreTagsGroupBS", new CommandCallbackHandlerExcelBase(new CommandCallbackConfigParameters()
            {
                commandIDs = { "CoreTagsGroupBS" },
                labelID = StringID.Label_Tags,
                helperTextID = StringID.HelperText_Tags
            }));

            this.CommandHandlers.AddHandler("CoreCollabGroupBS", new CommandCallbackHandlerExcelBase(new CommandCallbackConfigParameters()
            {
                commandIDs = { "CoreCollabGroupBS" },
                labelID = StringID.Label_Collaborators,
                helperTextID = StringID.HelperText_Collaborators
            }));

            this.CommandHandlers.AddHandler("CoreCommentsGroupBS", new CommandCallbackHandlerExcelBase(new CommandCallbackConfigParameters()
            {
                commandIDs = { "CoreCommentsGroupBS" },
                labelID = StringID.Label_Comments,
                helperTextID = StringID.HelperText_Comments
            }));

            this.CommandHandlers.AddHandler("CoreMetaData", new CommandCallbackHandlerExcelBase(new CommandCallbackConfigParameters()
            {
                commandIDs = { "CoreMetaData", "CoreMetaDataBS" },
                labelID = StringID.Label_MetaData,
                imageID = ImageID.MetaData,
                screenTipID = StringID.ScreenTip_MetaData,
                asyncFunc = EditMetaData
            }));

            this.CommandHandlers.AddHandler("CoreMetaDataGroupBS", new CommandCallbackHandlerExcelBase(new CommandCallbackConfigParameters()
            {
                commandIDs = { "CoreMetaDataGroupBS" },
                labelID = StringID.Label_MetaData,
                helperTextID = StringID.HelperText_MetaData
            }));

            CheckRibbonFlagsAsync(null);
        }

        public IRibbonCommandCallbackBase GetCommandHandler(IRibbonControl control)
        {
            return _commandHandlers.GetCommandHandler(control);
        }

        void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
        }

        public async System.Threading.Tasks.Task<bool> SaveDocumentToCore()
        {
            try
            {
                var activeWorkbook = this.Application.ActiveWorkbook;

                var fname = activeWorkbook.Name;
                var fileType = "xlsx";
                string wpath = activeWorkbook.Path;
                if (wpath != null && wpath.Length > 0)
                {
                    wpath = activeWorkbook.FullName;
                    fileType = System.IO.Path.GetExtension(wpath);
                    fileType = fileType.Trim('.');
                    fname = System.IO.Path.GetFileNameWithoutExtension(wpath);
                }

                if (activeWorkbook.Path.Contains(".otcoresettings"))
                {
                    activeWorkbook.Save();
                    return true;
                }


                return await TorbeTix.Core.Instance().SaveFile(this, fname, fileType, new WindowWrapper(new System.IntPtr(this.Application.ActiveWindow.Hwnd)), null);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
            }
            return false;
        }

        public async System.Threading.Tasks.Task<bool> OpenDocumentFromCore()
        {
            CoreShared2013.Logger.Info("Excel: Calling OpenDocumentFromCore");
            bool fileOpened = false;

            int wndHandle = 0;
            if (this.Application.Workbooks.Count > 0)
            {
                wndHandle = this.Application.ActiveWindow.Hwnd;
            }

            var fResult = await TorbeTix.Core.Instance().OpenFile(new WindowWrapper(new System.IntPtr(wndHandle)));
            if (fResult.FilePath != null && fResult.FilePath.Length > 0)
            {
                if (System.IO.File.Exists(fResult.FilePath))
                {
                    fileOpened = true;

                    CoreShared2013.Logger.Info("Excel: Opening File: " + fResult.FilePath);
                    var wb = this.Application.Workbooks.Open(fResult.FilePath);
                    CheckRibbonFlagsAsync(wb);
                }
            }

            return fileOpened;
        }

        public async System.Threading.Tasks.Task<bool> InsertPictureFromCore()
        {
            bool fileInserted = false;

            var paths = await TorbeTix.Core.Instance().DownloadFiles(new WindowWrapper(new System.IntPtr(this.Application.ActiveWindow.Hwnd)));
            if (paths.Count > 0)
            {
                fileInserted = true;
                // A chart sheet holds shapes too, so the active sheet is not cast to a worksheet.
                dynamic activeSheet = this.Application.ActiveWorkbook.ActiveSheet;
                foreach (string path in paths)
                {
                    activeSheet.Shapes.AddPicture(path, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue, 10, 10, 300, 300);
                }
            }

            return fileInserted;
        }

        public void OpenFile(string path)
        {
            this.Application.Workbooks.Open(path,
                                            missing, missing, missing, missing, missing, missing,
                                            missing, missing, missing, missing, missing, missing,
                                            missing, missing);

        }

        public void SaveFile(string path)
        {
            Workbook activeWorkbook = this.Application.ActiveWorkbook;

            if (activeWorkbook.Path.Length > 0 && !activeWorkbook.Path.StartsWith("https://"))
            {
                activeWorkbook.Save();
            }
            else
            {
                activeWorkbook.SaveAs(System.IO.Path.Combine(path, System.Guid.NewGuid().ToString()));
            }
        }

        public void InsertPicture(string path)
        {
            dynamic activeSheet = this.Application.ActiveWorkbook.ActiveSheet;
            activeSheet.Shapes.AddPicture(path, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue, 10, 10, 300, 300);
        }

        public void InsertFile(string path)
        {
            throw new NotSupportedException();
        }

        public string GetFileDirectory()
        {

            return this.Application.ActiveWorkbook.Path;

        }

        public void CloseFile()
        {
            this.Application.ActiveWorkbook.Close();

        }

        public string GetFilePath()
        {
            return this.Application.ActiveWorkbook.FullName;

        }

        public string GetUIXML(string id)
        {
            string uixml = null;
            if (id == "Microsoft.Excel.Workbook")
            {
                uixml = CoreExcel2013.Properties.Resources.ExcelRibbon;
            }

            return uixml;
        }

        public async System.Threading.Tasks.Task<bool> EditTags()
        {
            var activeWb = this.Application.ActiveWorkbook;
            return await TorbeTix.Core.Instance().EditTags(new WindowWrapper(new System.IntPtr(this.Application.ActiveWindow.Hwnd)), activeWb.Path);
        }

        public async System.Threading.Tasks.Task<bool> EditCollaborators()
        {
            var activeWb = this.Application.ActiveWorkbook;
            return await TorbeTix.Core.Instance().EditCollaborators(new WindowWrapper(new System.IntPtr(this.Application.ActiveWindow.Hwnd)), activeWb.Path);
        }

        public async System.Threading.Tasks.Task<bool> EditComments()
        {
            var activeWb = this.Application.ActiveWorkbook;
            return await TorbeTix.Core.Instance().EditComments(new WindowWrapper(new System.IntPtr(this.Application.ActiveWindow.Hwnd)), activeWb.Path);
        }

        public async System.Threading.Tasks.Task<bool> EditMetaData()
        {
            var activeWb = this.Application.ActiveWorkbook;
            return await TorbeTix.Core.Instance().EditMetaData(new WindowWrapper(new System.IntPtr(this.Application.ActiveWindow.Hwnd)), activeWb.Path);
        }

        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion

        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            this.CommandHandlers.AddHandler("Core", new CommandCallbackHandlerBase(new CommandCallbackConfigParameters() { commandIDs = { "Core" }, labelID = StringID.Core }));

            if (_verbManager == null)
            {
                _verbManager = new VerbManager(this);
            }
            return _verbManager;
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public ThisAddIn(Microsoft.Office.Tools.Excel.ApplicationFactory factory, System.IServiceProvider serviceProvider) :
                base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            Globals.Factory = factory;
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<Microsoft.Office.Interop.Excel.Application>(typeof(Microsoft.Office.Interop.Excel.Application), "Application");
            Globals.ThisAddIn = this;
            System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeCachedData();
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void InitializeDataBindings()
        {
            this.BeginInitialization();
            this.BindToData();
            this.EndInitialization();
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeCachedData()
        {
            if (this.DataHost == null)
            {
                return;
            }
            if (this.DataHost.IsCacheInitialized)
            {
                this.DataHost.FillCachedData(this);
            }
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeData()
        {
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void BindToData()
        {
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName)
        {
            this.DataHost.StartCaching(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName)
        {
            this.DataHost.StopCaching(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool IsCached(string MemberName)
        {
            return this.DataHost.IsCached(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void BeginInitialization()
        {
            this.BeginInit();
            this.CustomTaskPanes.BeginInit();
            this.VstoSmartTags.BeginInit();
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void EndInitialization()
        {
            this.VstoSmartTags.EndInit();
            this.CustomTaskPanes.EndInit();
            this.EndInit();
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeControls()
        {
            this.CustomTaskPanes = Globals.Factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
            this.VstoSmartTags = Globals.Factory.CreateSmartTagCollection(null, null, "VstoSmartTags", "VstoSmartTags", this);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeComponents()
        {
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool NeedsFill(string MemberName)
        {
            return this.DataHost.NeedsFill(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            this.VstoSmartTags.Dispose();
            this.CustomTaskPanes.Dispose();
            base.OnShutdown();
        }
    }
}
