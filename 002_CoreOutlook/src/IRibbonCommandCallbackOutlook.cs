/*
 * Extends the shared ribbon callback contract with an Outlook command handler that can set
 * CancelDefault, plus a visibility query.
 */
using CoreShared2013;

namespace CoreOutlook
{
    public interface IRibbonCommandCallbackOutlook : IRibbonCommandCallbackBase
    {
        void OnActionOLCommand(Microsoft.Office.Core.IRibbonControl control, ref bool CancelDefault);
        bool GetVisibleOLContextCommand(Microsoft.Office.Core.IRibbonControl control);
    }
}
