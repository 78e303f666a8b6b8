using System;
using Microsoft.Office.Interop.Excel;
using CoreShared2013;

namespace CoreExcel2013
{
    /// <summary>
    /// Follows the Excel application's workbooks: internal settings workbooks leave the recently
    /// used files after they open or save, and the ribbon flags follow the workbook that opens or
    /// whose window is activated.
    /// </summary>
    public class xlEvents
    {
        Application _application;

        public xlEvents(Application application)
        {
            _application = application;
        }

        /// <summary>
        /// Workbooks that are embedded objects, edited in place in another document, are skipped.
        /// </summary>
        public bool DisableEventsIfEmbedded { get; set; }

        public void SetupConnection(Application application)
        {
            _application = application;
            _application.WorkbookOpen += Excel_event_WorkbookOpen;
            _application.WorkbookBeforeSave += Excel_event_WorkbookBeforeSave;
            _application.WindowActivate += Excel_event_WindowActivate;
        }

        bool IsSkipped(Workbook Wb)
        {
            return DisableEventsIfEmbedded && Wb.IsInplace;
        }

        void Excel_event_WorkbookOpen(Workbook Wb)
        {
            try
            {
                if (IsSkipped(Wb))
                    return;
                CleanRecent.RemoveFileFromRecent(Wb);
                ThisAddIn.CheckRibbonFlagsAsync(Wb);
            }
            catch (Exception)
            {
            }
        }

        void Excel_event_WorkbookBeforeSave(Workbook Wb, bool SaveAsUI, ref bool Cancel)
        {
            if (IsSkipped(Wb))
                return;
            CleanRecent.RemoveFileFromRecent(Wb);
        }

        void Excel_event_WindowActivate(Workbook Wb, Window Wn)
        {
            try
            {
                if (IsSkipped(Wb))
                    return;
                ThisAddIn.CheckRibbonFlagsAsync(Wb);
            }
            catch (Exception)
            {
            }
        }
    }
}
