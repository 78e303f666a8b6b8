/*
 * Hands host-supplied files to page script and reports when the upload is done. The host calls
 * SetUploadFiles first. Until then, GetUploadFiles returns an empty string; after it, the method
 * returns JSON tagged with source "Outlook". UploadComplete reports success through the base
 * ResponseSuccess, with no payload.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace CoreShared2013.BrowserUI
{
    [ComVisible(true)]
    public class UploadAndLinkPageCallback : PageCallback
    {
        private List<SimpleFileInfo> m_files;
        /// <summary>
        /// Nothing clears this flag once it is set, so every later GetUploadFiles call returns the
        /// most recent list.
        /// </summary>
        private bool m_bFileAvailable = false;

        public UploadAndLinkPageCallback(Action<object> action) : base(action)
        {
        }

        public string GetUploadFiles()
        {
            if (!m_bFileAvailable)
            {
                return "";
            }
            dynamic metadata = new ExpandoObject();
            metadata.source = "Outlook";
            metadata.files = m_files;
            return JsonConvert.SerializeObject(metadata);
        }

        public void UploadComplete()
        {
            this.ResponseSuccess(null);
        }

        public void SetUploadFiles(List<SimpleFileInfo> files)
        {
            m_bFileAvailable = true;
            m_files = files;
        }
    }
}
