/*
 * Wraps one Outlook mail item. It gives the item's subject as a file name and saves the item as a
 * .msg file, named by a fresh GUID, in the user's temp folder. The caller gets back that path and
 * is left with the file.
 */
namespace CoreOutlook
{
    using System;
    using System.IO;
    using Microsoft.Office.Interop.Outlook;

    internal class FileSaver
    {
        private MailItem _mail = null;

        public FileSaver(MailItem mail)
        {
            _mail = mail;
        }

        public string getFileName()
        {
            try
            {
                if (_mail != null)
                {
                    return _mail.Subject;
                }
                else
                {
                    return null;
                }
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public bool quickSave()
        {
            return false;
        }

        private string saveFile(object currentFile)
        {
            string guidfilename = Guid.NewGuid().ToString();
            guidfilename = guidfilename + ".msg";
            string tempfilename = Path.GetTempPath();
            tempfilename = Path.Combine(tempfilename + guidfilename);
            ((dynamic)currentFile).SaveAs(tempfilename);
            return tempfilename;
        }

        public string saveToNimbus()
        {
            string fullFileName = null;

            fullFileName = this.saveFile(this._mail);

            return fullFileName;
        }
    }
}
