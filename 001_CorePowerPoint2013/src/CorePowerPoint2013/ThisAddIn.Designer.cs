namespace CorePowerPoint2013
{
    public sealed partial class ThisAddIn
    {
        internal static ThisAddIn _ThisAddIn;
        internal static Microsoft.Office.Tools.Factory _factory;
        internal static ThisRibbonCollection _ThisRibbonCollection;

        private CoreShared2013.CommandCallbackHandlers _commandHandlers = new CoreShared2013.CommandCallbackHandlers();
        private CoreShared2013.VerbManager _verbManager;

        internal Microsoft.Office.Tools.CustomTaskPaneCollection CustomTaskPanes;

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
        internal Microsoft.Office.Interop.PowerPoint.Application Application;

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public ThisAddIn(Microsoft.Office.Tools.Factory factory, System.IServiceProvider serviceProvider) :
                base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            Globals.Factory = factory;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
    internal sealed partial class ThisRibbonCollection : Microsoft.Office.Tools.Ribbon.RibbonCollectionBase
    {
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal ThisRibbonCollection(Microsoft.Office.Tools.Ribbon.RibbonFactory factory) :
                base(factory)
        {
        }
    }
}
