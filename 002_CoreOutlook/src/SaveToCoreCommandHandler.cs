/*
 * Ribbon command handler whose enabled and visible state come from the selection given to the base
 * class. OnGetEnabled requires AllowApp, no run in progress, and a non-empty NonDMItem selection.
 * It then checks the message class of the inspector's open item, or of each selected explorer
 * item, against ThisAddIn.MessageClassFilter; a single filtered item disables the command.
 * OnGetVisible starts from the base result and hides the command in a window showing an
 * appointment that has no EntryID yet.
 */
using System;
using System.Windows;
using CoreShared2013;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace CoreOutlook
{
    public class SaveToCoreCommandHandler : CommandCallbackHandlerOutlookBase
    {
        public SaveToCoreCommandHandler(CommandCallbackConfigParameters config, ISelection sel) : base(config, sel) { }

        bool OnGetEnabledInspector(Inspector inspector)
        {
            var retVal = true;
            var miscItem = inspector.CurrentItem;
            // A null wrapper skips the filter check and leaves the command enabled.
            var outItem = OutlookItem.Alloc(miscItem);

            if (outItem != null)
            {
                if (ThisAddIn.MessageClassFilter.IsFiltered(outItem.MessageClass))
                {
                    retVal = false;
                }
            }

            return retVal;
        }

        bool OnGetEnabledExplorer(Explorer explorer)
        {
            var retVal = true;

            // If Selection is null or cannot be read, the command stays enabled; a read failure is
            // logged.
            try
            {
                if (explorer.Selection == null)
                {
                    return retVal;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                return retVal;
            }


            try
            {
                OutlookItem outItem;

                // Stops at the first filtered item. An exception during the loop keeps the current
                // retVal, so it stays true unless a filtered item was already found.
                foreach (var miscItem in explorer.Selection)
                {
                    outItem = OutlookItem.Alloc(miscItem);

                    if (outItem != null)
                    {
                        if (ThisAddIn.MessageClassFilter.IsFiltered(outItem.MessageClass))
                        {
                            retVal = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return retVal;
        }

        protected override bool OnGetEnabled(int count, DMSelectionType selType)
        {
            if (!AllowApp) return false;
            if (IsExecuting) return false;

            var retVal = true;
            var viewer = _selection.Viewer;

            // A viewer that is neither Inspector nor Explorer keeps retVal true.
            if (count > 0 && selType == DMSelectionType.NonDMItem)
            {
                if (viewer is Inspector)
                {
                    retVal = OnGetEnabledInspector(viewer as Inspector);
                }
                else if (viewer is Explorer)
                {
                    retVal = OnGetEnabledExplorer(viewer as Explorer);
                }
            }
            else
            {
                retVal = false;
            }

            return retVal;
        }

        public override bool OnGetVisible(int count, DMSelectionType selType)
        {
            var retVal = base.OnGetVisible(count, selType);
            var viewer = _selection.Viewer;
            var insp = viewer as Inspector;

            if (insp != null)
            {
                var appt = insp.CurrentItem as AppointmentItem;
                // EntryID stays null until Outlook first saves the item.
                if (appt != null && appt.EntryID == null) //newly created!
                    retVal = false;
            }
            return retVal;
        }

    }    
}
