/*
 * Connects the upload-and-link page to an UploadAndLinkPageCallback that wraps the given action.
 * SetUploadFiles passes the file list to that callback, so ObjectForScripting must still be that
 * type when it is called.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CoreShared2013.BrowserUI
{
    public class UploadAndLinkPageBridge : AuthenticatedPageBridge
    {
        public UploadAndLinkPageBridge(WebBrowser webBrowser, String uri, Action<object> action) : base(webBrowser)
        {
            this.ObjectForScripting = new UploadAndLinkPageCallback(action);
            PageURI = uri;
        }

        public void SetUploadFiles(List<SimpleFileInfo> fileList)
        {
            ((UploadAndLinkPageCallback)ObjectForScripting).SetUploadFiles(fileList);
        }

    }
}
