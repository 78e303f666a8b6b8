namespace CorePowerPoint2013 {
    using System;
    
    
    /// <summary>
    ///    Represents the strongly named DataDocument class.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class Globals {
        
        private Globals() {
        }
        
        internal static global::CorePowerPoint2013.ThisAddIn ThisAddIn {
            get {
                return global::CorePowerPoint2013.ThisAddIn._ThisAddIn;
            }
            set {
                if ((global::CorePowerPoint2013.ThisAddIn._ThisAddIn == null)) {
                    global::CorePowerPoint2013.ThisAddIn._ThisAddIn = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static global::Microsoft.Office.Tools.Factory Factory {
            get {
                return global::CorePowerPoint2013.ThisAddIn._factory;
            }
            set {
                if ((global::CorePowerPoint2013.ThisAddIn._factory == null)) {
                    global::CorePowerPoint2013.ThisAddIn._factory = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static global::CorePowerPoint2013.ThisRibbonCollection Ribbons {
            get {
                if ((global::CorePowerPoint2013.ThisAddIn._ThisRibbonCollection == null)) {
                    global::CorePowerPoint2013.ThisAddIn._ThisRibbonCollection = new global::CorePowerPoint2013.ThisRibbonCollection(global::CorePowerPoint2013.ThisAddIn._factory.GetRibbonFactory());
                }
                return global::CorePowerPoint2013.ThisAddIn._ThisRibbonCollection;
            }
        }
    }
}
