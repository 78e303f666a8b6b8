/*
 * Scripting object for the selector-and-progress page: the host stores the file list, and the page
 * reads it back as JSON and signals completion.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.Collections.Generic;
using CoreShared2013.TorbeTix;
using CoreShared2013;

namespace CoreShared2013.BrowserUI
{
    [ComVisible(true)]
    public class UploadSelectorAndProgressPageCallback : PageCallback
    {
        private List<SimpleFileInfo> m_files;
        private bool m_bFileAvailable;

        public UploadSelectorAndProgressPageCallback(Action<object> action)
            : base(action)
        { }

        public string GetUploadFiles()
        {
            // Until SetUploadFiles runs, the page gets an empty string instead of JSON; after that
            // it gets an object such as {"source":"Outlook","files":[...]}.
            if (!m_bFileAvailable)
            {
                return "";
            }
            dynamic files = new System.Dynamic.ExpandoObject();
            files.source = "Outlook";
            files.files = m_files;
            return JsonConvert.SerializeObject(files);
        }

        public void UploadComplete()
        {
            ResponseSuccess(null);
        }

        public void SetUploadFiles(List<SimpleFileInfo> files)
        {
            m_bFileAvailable = true;
            m_files = files;
        }
    }
}
