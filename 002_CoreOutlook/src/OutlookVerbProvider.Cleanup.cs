using Microsoft.Office.Interop.Outlook;

namespace CoreOutlook
{
    public partial class OutlookVerbProvider
    {
        /// <summary>
        /// The downloaded files are deleted after the displayed mail's window closes, when Outlook
        /// lets go of them (DelayedFileCleanup.Start).
        /// </summary>
        private void DelayedDeleteFilesAfterInspectorClosed(string[] fileNames, MailItem downloadEmail, MailItem displayMail)
        {
            var cleanup = new DelayedFileCleanup() { fileNames = fileNames, downloadEmail = downloadEmail, displayMail = displayMail };
            ((ItemEvents_10_Event)displayMail).Close += cleanup.Start;
        }
    }
}
