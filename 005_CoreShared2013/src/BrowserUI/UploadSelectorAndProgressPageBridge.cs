/*
 * Connects the selector-and-progress page to its scripting callback, passes the completion action
 * through, and forwards the file list so the page can read it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CoreShared2013.BrowserUI
{
    class UploadSelectorAndProgressPageBridge : PageBridge
    {
        public UploadSelectorAndProgressPageBridge(WebBrowser webBrowser, string uri, Action<object> action)
            : base(webBrowser)
        {
            ObjectForScripting = new UploadSelectorAndProgressPageCallback(action);
            PageURI = uri;
        }

        public void SetUploadFiles(List<SimpleFileInfo> fileList)
        {
            ((UploadSelectorAndProgressPageCallback)ObjectForScripting).SetUploadFiles(fileList);
        }
    }
}
