/*
 * Handler that only passes its configuration to the shared base class. It derives from
 * CommandCallbackHandlerBase, not the Outlook base, so it does not track the selection.
 */
using System;
using CoreShared2013;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using MailItem = Microsoft.Office.Interop.Outlook.MailItem;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Exception = System.Exception;

namespace CoreOutlook
{
    public class EditLinksAttachmentHandler : CommandCallbackHandlerBase
    {
        public EditLinksAttachmentHandler(CommandCallbackConfigParameters config) : base (config)
        {
        }
    }
}
