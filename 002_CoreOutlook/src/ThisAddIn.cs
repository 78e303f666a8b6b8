using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using CoreShared2013;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace CoreOutlook
{
    [Microsoft.VisualStudio.Tools.Applications.Runtime.StartupObjectAttribute(0)]
    [System.Security.Permissions.PermissionSetAttribute(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public sealed partial class ThisAddIn : Microsoft.Office.Tools.AddInBase, IAppInt
    {
        private VerbManager _verbManager;

        /// <summary>
        /// Kept, so that their events stay connected.
        /// </summary>
        private Explorers _Explorers;
        private Inspectors _Inspectors;

        /// <summary>
        /// The wrapped windows by their ID; a window is dropped when it closes.
        /// </summary>
        private Dictionary<int, WrappedExplorer> _WrappedExplorers = new Dictionary<int, WrappedExplorer>();
        private Dictionary<int, WrappedInspector> _WrappedInspectors = new Dictionary<int, WrappedInspector>();
        private int _lastID = 0;

        /// <summary>
        /// Message classes of items that are not saved to Core, read from the registry at startup.
        /// </summary>
        public static StringFilter MessageClassFilter { get; private set; }

        public static Microsoft.Office.Interop.Outlook.Application OutlookApplication { get; private set; }

        /// <summary>
        /// 15 for Outlook 2013, 16 for 2016 and later.
        /// </summary>
        public static int OutlookMajorVersionNum { get; private set; }

        /// <summary>
        /// Asks the tray app whether the add-in may work (AllowApp), then redraws the ribbon.
        /// </summary>
        public static async Task<bool> CheckAppFlagAsync()
        {
            await CommandCallbackHandlerOutlookBase.TestAppFlagAsync();

            if (VerbManager.Ribbon != null)
                VerbManager.Ribbon.Invalidate();
            return true;
        }

        private void ThisAddIn_Startup(object sender, EventArgs e)
        {
            OutlookApplication = this.Application;
            OutlookMajorVersionNum = int.Parse(this.Application.Version.Split('.')[0]);
            MessageClassFilter = StringFilter.GetFiltersFromRegistry(@"Software\AlraVia\Core\Settings\Outlook\MessageClassFilter", false);

            _Explorers = this.Application.Explorers;
            foreach (Explorer explorer in _Explorers)
            {
                Explorers_NewExplorer(explorer);
            }
            _Explorers.NewExplorer += Explorers_NewExplorer;

            _Inspectors = this.Application.Inspectors;
            _Inspectors.NewInspector += Inspectors_NewInspector;

            CheckAppFlagAsync();
        }

        private void Explorers_NewExplorer(Explorer explorer)
        {
            // The object model gives no window handle: the explorer's is Outlook's main window.
            var wrappedExplorer = new WrappedExplorer(explorer, ++_lastID, Process.GetCurrentProcess().MainWindowHandle);
            wrappedExplorer.ExplorerClosedEvent += WrappedExplorer_Closed;
            wrappedExplorer.InvalidateControlEvent += Wrapped_InvalidateControl;
            _WrappedExplorers[wrappedExplorer.ID] = wrappedExplorer;
        }

        private void Inspectors_NewInspector(Inspector inspector)
        {
            MailItem mail = inspector.CurrentItem as MailItem;
            if (mail != null)
            {
                // The inspector's window is taken at its first activation (WrappedInspector_Activate).
                var wrappedInspector = new WrappedInspector(inspector, mail, ++_lastID, IntPtr.Zero);
                wrappedInspector.InspectorClosedEvent += WrappedInspector_Closed;
                wrappedInspector.InvalidateControl += Wrapped_InvalidateControl;
                _WrappedInspectors[wrappedInspector.ID] = wrappedInspector;
            }
        }

        private void WrappedExplorer_Closed(int ID)
        {
            _WrappedExplorers.Remove(ID);
        }

        private void WrappedInspector_Closed(int ID)
        {
            _WrappedInspectors.Remove(ID);
        }

        private void Wrapped_InvalidateControl(object sender, InvalidateEventArgs e)
        {
            if (VerbManager.Ribbon != null)
                VerbManager.Ribbon.InvalidateControl(e.ControlID);
        }

        /// <summary>
        /// Each window has its own handlers: a control whose context is an Inspector goes to that
        /// inspector's, one of an Explorer to that explorer's, and a context menu's (whose context
        /// is a selection) to the active explorer's.
        /// </summary>
        public IRibbonCommandCallbackBase GetCommandHandler(IRibbonControl control)
        {
            Inspector inspector = control.Context as Inspector;
            if (inspector != null)
            {
                foreach (WrappedInspector wrappedInspector in _WrappedInspectors.Values)
                {
                    if (wrappedInspector.Inspector == inspector)
                        return wrappedInspector.CommandHandlers.GetCommandHandler(control);
                }
                return null;
            }

            Explorer explorer = control.Context as Explorer ?? this.Application.ActiveExplorer();
            foreach (WrappedExplorer wrappedExplorer in _WrappedExplorers.Values)
            {
                if (wrappedExplorer.OutlookExplorer == explorer)
                    return wrappedExplorer.CommandHandlers.GetCommandHandler(control);
            }
            return null;
        }

        public string GetUIXML(string id)
        {
            string retXML = null;
            switch (id)
            {
                case "Microsoft.Outlook.Explorer":
                    retXML = global::CoreOutlook.Properties.Resources.ExplorerRibbon;
                    break;
                case "Microsoft.Outlook.Mail.Read":
                    retXML = global::CoreOutlook.Properties.Resources.ReadMailRibbon;
                    break;
                case "Microsoft.Outlook.Mail.Compose":
                    retXML = global::CoreOutlook.Properties.Resources.ComposeMailRibbon;
                    break;
            }
            return retXML;
        }

        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            if (_verbManager == null)
                _verbManager = new VerbManager(this);
            return _verbManager;
        }

        private void ThisAddIn_Shutdown(object sender, EventArgs e)
        {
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
    }
}
