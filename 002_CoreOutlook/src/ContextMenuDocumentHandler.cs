/*
 * Shows its context-menu commands only when a selection was supplied and its type is NonDMItem; in
 * every other case, including no selection, they are hidden.
 */
using System;
using System.Windows.Forms;
using CoreShared2013;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using Exception = System.Exception;

namespace CoreOutlook
{
    public class ContextMenuDocumentHandler : CommandCallbackHandlerOutlookBase
    {
        public ContextMenuDocumentHandler(Selection sel) : base(new CommandCallbackConfigParameters(), sel)
        {
        }

        public override bool GetVisible(IRibbonControl control)
        {
            if (_selection != null && _selection.SelectedType == DMSelectionType.NonDMItem)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
