/*
 * Takes over Outlook's built-in attachment context-menu commands and hides them when any selected
 * attachment is marked as a link attachment through a custom named property. In every other
 * attachment context the commands stay visible, and other contexts use the base rule. GetEnabled
 * always returns false, so these commands stay visible but disabled.
 */
using System;
using CoreShared2013;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using Exception = System.Exception;

namespace CoreOutlook
{
    public class ContextMenuAttachmentsHandler : CommandCallbackHandlerOutlookBase
    {
        public ContextMenuAttachmentsHandler() : base(new CommandCallbackConfigParameters())
        {
            // Field initializers run before the constructor body, so the id array is already
            // filled here.
            foreach (string id in _defaultAttachmentIds)
                AddCommandID(id);
        }

        string[] _defaultAttachmentIds = { "OpenAttach", "PrintAttach", "SaveAttachAs", "CutAttach", "CopyAttach", "RemoveAttach" };

        public override bool GetVisible(IRibbonControl control)
        {
            if (control.Context as AttachmentSelection != null)
            {
                AttachmentSelection attSel = (control.Context as AttachmentSelection);
                bool res = true;

                // One link attachment is enough to hide the menu; the loop keeps going, but res
                // never turns back to true.
                foreach (Attachment attachment in attSel)
                {
                    dynamic custProp = null;
                    try
                    {
                        custProp = attachment.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/string/{FFF40745-D92F-4C11-9E14-92701F001EB3}/AlraVia.Core");
                    }
                    catch (Exception) // Not a big problem, it means the attachment is not a link attachment
                    {
                    }

                    // custProp is dynamic, so this compares it as a string against the marker
                    // value.
                    if (custProp != null && custProp == "AlraVia.Core.Links")
                    {
                        // If this menu is being shown for a link attachment, do not show this menu
                        res = false;
                    }
                }

                return res;
            }

            return base.GetVisible(control);
        }

        public override bool GetEnabled(IRibbonControl control)
        {
            return false;
        }
    }
}
