/*
 * Keeps the add-in instance and the VSTO factory as static properties that take one assignment
 * each. The setters store a value only while the backing field on ThisAddIn is still null and
 * throw NotSupportedException on any later set. The add-in's constructor fixes the factory and
 * Initialize fixes the add-in.
 */
namespace CoreWord2013 {
    
    
    /// <summary>
    ///    Represents the strongly named DataDocument class.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Tools.Office.ProgrammingModel.dll", "11.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal sealed class Globals {
        
        /// <summary>
        /// Private, so the class is never instantiated and only its static members are used.
        /// </summary>
        private Globals() {
        }
        
        internal static global::CoreWord2013.ThisAddIn ThisAddIn {
            get {
                return global::CoreWord2013.ThisAddIn._ThisAddIn;
            }
            set {
                // Setting null while the field is still null leaves it null, so a later non-null
                // set still succeeds.
                if ((global::CoreWord2013.ThisAddIn._ThisAddIn == null)) {
                    global::CoreWord2013.ThisAddIn._ThisAddIn = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
        
        internal static global::Microsoft.Office.Tools.Factory Factory {
            get {
                return global::CoreWord2013.ThisAddIn._factory;
            }
            set {
                if ((global::CoreWord2013.ThisAddIn._factory == null)) {
                    global::CoreWord2013.ThisAddIn._factory = value;
                }
                else {
                    throw new System.NotSupportedException();
                }
            }
        }
    }
}
