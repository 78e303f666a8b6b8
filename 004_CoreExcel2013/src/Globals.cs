namespace CoreExcel2013
{
    /// <summary>
    /// The add-in and the factory the VSTO runtime started it with.
    /// </summary>
    internal sealed partial class Globals
    {
        private Globals()
        {
        }

        internal static ThisAddIn ThisAddIn { get; set; }

        internal static Microsoft.Office.Tools.Excel.ApplicationFactory Factory { get; set; }
    }
}
