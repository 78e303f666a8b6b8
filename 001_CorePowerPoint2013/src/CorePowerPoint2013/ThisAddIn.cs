using Microsoft.Office.Tools.Ribbon;
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using System.IO;
using System.Threading.Tasks;
using CoreShared2013;
using TorbeTix = CoreShared2013.TorbeTix;

namespace CorePowerPoint2013
{
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute(0)]
    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase, IAppInt, IAppIntOperations
    {
        public CommandCallbackHandlers CommandHandlers { get { return _commandHandlers; } set { _commandHandlers = value; } }

        public static async Task<bool> CheckRibbonFlagsAsync(Presentation pres) 
        {
            if (pres != null)
            {
                string userID = "";
                string docID = "";
                TorbeTix.Core.Instance().GetUserIDDocID(pres.Path, ref userID, ref docID);
                await CommandCallbackHandlerPPTBase.TestFileFlagAsync(docID, userID);
            }
            else
            {
                await CommandCallbackHandlerPPTBase.TestAppFlagAsync();
            }
            
            if (VerbManager.Ribbon != null)
                VerbManager.Ribbon.Invalidate();
            return true;
            
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            Config.Initialize(this.Application, "PowerPoint");
            this.Application.PresentationOpen += PowerPoint_event_PresentationOpen;
            this.Application.PresentationSave += PowerPoint_event_PresentationSave;
            this.Application.WindowActivate += PowerPoint_event_WindowActivate;

            AddLabelHandler("CorePowerPointGroup", StringID.Core);
            AddLabelHandler("CorePowerPointInfoGroup", StringID.Core);
            AddLabelHandler("OpenGroupBS", StringID.Core);
            AddLabelHandler("SaveGroupBS", StringID.Core);
            AddHandler(new[] { "CoreTabBS" }, StringID.Core, ImageID.Core, StringID.Core, null, StringID.Core);
            AddHandler(new[] { "SaveToCore", "SaveToCoreBS" }, StringID.Label_SaveToCore, ImageID.Save, StringID.ScreenTip_SaveToCore, SaveDocumentToCore);
            AddHandler(new[] { "OpenFromCore", "OpenFromCoreBS" }, StringID.Label_OpenFromCore, ImageID.Open, StringID.ScreenTip_OpenFromCore, OpenDocumentFromCore);
            AddHandler(new[] { "InsertPictureFromCore", "InsertPictureFromCoreBS" }, StringID.Label_InsertPictureFromCore, ImageID.Picture, StringID.Label_InsertPictureFromCore, InsertPictureFromCore);
            AddHandler(new[] { "CoreTags", "CoreTagsBS" }, StringID.Label_Tags, ImageID.Tags, StringID.ScreenTip_Tags, EditTags);
            AddHandler(new[] { "CoreCollaborators", "CoreCollaboratorsBS" }, StringID.Label_Collaborators, ImageID.Collaborators, StringID.ScreenTip_Collaborators, EditCollaborators);
            AddHandler(new[] { "CoreComments", "CoreCommentsBS" }, StringID.Label_Comments, ImageID.Comments, StringID.ScreenTip_Comments, EditComments);
            AddHandler(new[] { "CoreMetaData", "CoreMetaDataBS" }, StringID.Label_MetaData, ImageID.MetaData, StringID.ScreenTip_MetaData, EditMetaData);
            AddHelperTextHandler("CoreTagsGroupBS", StringID.Label_Tags, StringID.HelperText_Tags);
            AddHelperTextHandler("CoreCollabGroupBS", StringID.Label_Collaborators, StringID.HelperText_Collaborators);
            AddHelperTextHandler("CoreCommentsGroupBS", StringID.Label_Comments, StringID.HelperText_Comments);
            AddHelperTextHandler("CoreMetaDataGroupBS", StringID.Label_MetaData, StringID.HelperText_MetaData);

            CheckRibbonFlagsAsync(null);
        }

        private void AddLabelHandler(string id, StringID labelID)
        {
            CommandHandlers.AddHandler(id, new CommandCallbackHandlerBase(new CommandCallbackConfigParameters() { commandIDs = { id }, labelID = labelID }));
        }

        private void AddHelperTextHandler(string id, StringID labelID, StringID helperTextID)
        {
            CommandHandlers.AddHandler(id, new CommandCallbackHandlerPPTBase(new CommandCallbackConfigParameters() { commandIDs = { id }, labelID = labelID, helperTextID = helperTextID }));
        }

        private void AddHandler(string[] ids, StringID labelID, ImageID imageID, StringID screenTipID, AsyncFunc<bool> asyncFunc, StringID titleID = StringID.UNDEFINED)
        {
            var config = new CommandCallbackConfigParameters() { labelID = labelID, imageID = imageID, screenTipID = screenTipID, titleID = titleID, asyncFunc = asyncFunc };
            config.commandIDs.AddRange(ids);
            CommandHandlers.AddHandler(ids[0], new CommandCallbackHandlerPPTBase(config));
        }

        public IRibbonCommandCallbackBase GetCommandHandler(IRibbonControl control)
        {
            return _commandHandlers.GetCommandHandler(control);
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
            
        }

        public async Task<bool> SaveDocumentToCore()
        {
            bool retval = false;
            try
            {
                var activePresentation = Globals.ThisAddIn.Application.ActivePresentation;
                string fileType = "pptx"; // Default for a new document
                string fileName = activePresentation.FullName;

                string directoryName = Path.GetDirectoryName(fileName);
                // existing file
                if ((directoryName != null) && (directoryName.Length > 0))
                {
                    fileType = Path.GetExtension(fileName);
                    fileType = fileType.Trim(new char[] { '.' });
                    fileName = Path.GetFileNameWithoutExtension(fileName);
                }

                // Do not sync ribbon toggle files, just save them
                if (activePresentation.Path.Contains(".otcoresettings"))
                {
                    activePresentation.Save();
                    retval = true;
                }
                else
                    retval = await TorbeTix.Core.Instance().SaveFile(this, fileName, fileType, new WindowWrapper(new IntPtr(Globals.ThisAddIn.Application.ActiveWindow.HWND)), null);

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }

            return retval;
        }


        public async Task<bool> OpenDocumentFromCore()
        {
            Logger.Info("PPT: Calling OpenDocumentFromCore");

            bool retval = false;
            long windowHandle = 0;
            if(Application.Presentations.Count>0) 
                windowHandle = Application.ActiveWindow.HWND;
            OpenFileInfo fileInfo = await TorbeTix.Core.Instance().OpenFile(new WindowWrapper(new IntPtr(windowHandle)));

            if (fileInfo.FilePath != null && fileInfo.FilePath.Length > 0 && File.Exists(fileInfo.FilePath))
            {

                retval = true;

                var openedPresentation = Globals.ThisAddIn.Application.Presentations.Open(fileInfo.FilePath, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
                CheckRibbonFlagsAsync(openedPresentation);
            }

            return retval;
        }

        public async Task<bool> InsertPictureFromCore()
        {
            var retval = false;
            var sourceFiles = await TorbeTix.Core.Instance().DownloadFiles(new WindowWrapper(new IntPtr(Globals.ThisAddIn.Application.ActiveWindow.HWND)));

            if (sourceFiles.Count > 0)
            {
                retval = true;
                foreach (string newFullName in sourceFiles)
                {
                    if (Globals.ThisAddIn.Application.ActiveWindow.ActivePane.ViewType == PpViewType.ppViewSlideMaster)
                    {
                        Globals.ThisAddIn.Application.ActiveWindow.Presentation.SlideMaster.Shapes.AddPicture(newFullName, MsoTriState.msoFalse, MsoTriState.msoTrue, 0, 0, -1, -1);
                    }
                    else
                    {
                        Globals.ThisAddIn.Application.ActiveWindow.Selection.SlideRange.Shapes.AddPicture(newFullName, MsoTriState.msoFalse, MsoTriState.msoTrue, 0, 0, -1, -1).Select(MsoTriState.msoTrue);
                    }
                }
            }

            return retval;
        }


        public async Task<bool> EditTags()
        {
            var activePresentation = Globals.ThisAddIn.Application.ActivePresentation;
            return await TorbeTix.Core.Instance().EditTags(new WindowWrapper(new IntPtr(Globals.ThisAddIn.Application.ActiveWindow.HWND)), activePresentation.Path);
        }


        public async Task<bool> EditCollaborators()
        {
            var activePresentation = Globals.ThisAddIn.Application.ActivePresentation;
            return await TorbeTix.Core.Instance().EditCollaborators(new WindowWrapper(new IntPtr(Globals.ThisAddIn.Application.ActiveWindow.HWND)), activePresentation.Path);
        }


        public async Task<bool> EditComments()
        {
            var activePresentation = Globals.ThisAddIn.Application.ActivePresentation;
            return await TorbeTix.Core.Instance().EditComments(new WindowWrapper(new IntPtr(Globals.ThisAddIn.Application.ActiveWindow.HWND)), activePresentation.Path);
        }


        public async Task<bool> EditMetaData()
        {
            var activePresentation = Globals.ThisAddIn.Application.ActivePresentation;
            return await TorbeTix.Core.Instance().EditMetaData(new WindowWrapper(new IntPtr(Globals.ThisAddIn.Application.ActiveWindow.HWND)), activePresentation.Path);
        }

        void PowerPoint_event_PresentationSave(Presentation Pres)
        {
            CleanRecent.RemoveFileFromRecent(Pres);
        }

        private void PowerPoint_event_PresentationOpen(Presentation Pres)
        {
            try
            {
                CleanRecent.RemoveFileFromRecent(Pres);
                CheckRibbonFlagsAsync(Pres);
            }
            catch (Exception)
            {
            }
        }

        private void PowerPoint_event_WindowActivate(Presentation Pres, DocumentWindow wnd)
        {
            try
            {
                CheckRibbonFlagsAsync(Pres);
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
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }
        
        #endregion

        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            CommandHandlers.AddHandler("Core", new CommandCallbackHandlerBase(new CommandCallbackConfigParameters() { commandIDs = { "Core" }, labelID = StringID.Core }));
            if (_verbManager == null)
                _verbManager = new VerbManager(this);
            return _verbManager;
        }



        public void OpenFile(string path)
        {
            Application.Presentations.Open(path, MsoTriState.msoFalse, MsoTriState.msoFalse, MsoTriState.msoTrue);
        }


        public void SaveFile(string path)
        {
            try
            {
                var activePresentation = Application.ActivePresentation;

                //If the active file is PowerPoint is don't have a path (new file) or is not part of CoreCloud in progress then just save it.
                // Path in the case of a CoreCloud PowerPoint is https://.... This is hard coded here frankly and should probably be changed at some point
                if (activePresentation.Path.Length > 0 && !activePresentation.Path.StartsWith("https://"))
                    activePresentation.Save();
                else
                    activePresentation.SaveAs(Path.Combine(path, Guid.NewGuid().ToString()), PpSaveAsFileType.ppSaveAsDefault, MsoTriState.msoTriStateMixed);
            }
            catch (Exception e)
            {
                // The caller uploads the saved file next, so a failed save goes on to it.
                Logger.Error(e.Message);
                throw;
            }
        }

        public void InsertPicture(string path)
        {
            if (Application.ActiveWindow.ActivePane.ViewType == PpViewType.ppViewSlideMaster)
            {
                Application.ActiveWindow.Presentation.SlideMaster.Shapes.AddPicture(path, MsoTriState.msoFalse, MsoTriState.msoTrue, 0, 0, -1, -1);
            }
            else
            {
                Application.ActiveWindow.Selection.SlideRange.Shapes.AddPicture(path, MsoTriState.msoFalse, MsoTriState.msoTrue, 0, 0, -1, -1).Select(MsoTriState.msoTrue);
            }
        }

        public string GetFileDirectory()
        {
            return Application.ActivePresentation.Path;
        }

        public void CloseFile()
        {
            Application.ActivePresentation.Close();
        }

        public string GetFilePath()
        {
            return Application.ActivePresentation.FullName;
        }

        public void InsertFile(string path)
        {
            throw new NotSupportedException();
        }

        public string GetUIXML(string id)
        {
            string retXML = null;
            switch (id)
            {
                case "Microsoft.PowerPoint.Presentation":
                    retXML = global::CorePowerPoint2013.Properties.Resources.PowerPointRibbon;
                    break;
            }
            return retXML;
        }

        #region VSTO Designer generated code

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void Initialize()
        {
            base.Initialize();
            this.Application = this.GetHostItem<Microsoft.Office.Interop.PowerPoint.Application>(typeof(Microsoft.Office.Interop.PowerPoint.Application), "Application");
            Globals.ThisAddIn = this;
            System.Windows.Forms.Application.EnableVisualStyles();
            this.InitializeCachedData();
            this.InitializeControls();
            this.InitializeComponents();
            this.InitializeData();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void FinishInitialization()
        {
            this.InternalStartup();
            this.OnStartup();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void InitializeDataBindings()
        {
            this.BeginInitialization();
            this.BindToData();
            this.EndInitialization();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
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

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeData()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void BindToData()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StartCaching(string MemberName)
        {
            this.DataHost.StartCaching(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private void StopCaching(string MemberName)
        {
            this.DataHost.StopCaching(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool IsCached(string MemberName)
        {
            return this.DataHost.IsCached(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void BeginInitialization()
        {
            this.BeginInit();
            this.CustomTaskPanes.BeginInit();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void EndInitialization()
        {
            this.CustomTaskPanes.EndInit();
            this.EndInit();
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeControls()
        {
            this.CustomTaskPanes = Globals.Factory.CreateCustomTaskPaneCollection(null, null, "CustomTaskPanes", "CustomTaskPanes", this);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        private void InitializeComponents()
        {
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        private bool NeedsFill(string MemberName)
        {
            return this.DataHost.NeedsFill(this, MemberName);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        protected override void OnShutdown()
        {
            this.CustomTaskPanes.Dispose();
            base.OnShutdown();
        }

        #endregion

    }
}
