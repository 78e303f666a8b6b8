/*
 * Event argument types for drop handling: one carries a single dropped URI or file string, the
 * other a StringCollection of dropped files. Both values can be replaced after construction.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Forms;
using CoreShared2013;
using Forms = System.Windows.Forms;
using Exception = System.Exception;
using Microsoft.Office.Interop.Outlook;

namespace CoreOutlook
{
    public class DropEventArgs : EventArgs
    {
        public string UriFileDrop { get; set; }

        public DropEventArgs(string uriFileDroped)
        {
            UriFileDrop = uriFileDroped;
        }
    }

    public class DropEventFileListArgs : EventArgs
    {
        public StringCollection FileList { get; set; }

        public DropEventFileListArgs(StringCollection fileList)
        {
            FileList = fileList;
        }
    }
}
