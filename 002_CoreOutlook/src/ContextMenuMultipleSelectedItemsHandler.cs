/*
 * Shows its commands for a multiple selection only when the selection type is NonDMItem. It reads
 * _selection without a null test, so it needs a selection from its constructor.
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
    public class ContextMenuMultipleSelectedItemsHandler : CommandCallbackHandlerOutlookBase
    {
        public ContextMenuMultipleSelectedItemsHandler(Selection sel) : base(new CommandCallbackConfigParameters(), sel)
        {
        }

        public override bool GetVisible(IRibbonControl control)
        {
            if (_selection.SelectedType == DMSelectionType.NonDMItem)
            {
                return true;
            }
            return false;
        }

    }
}
