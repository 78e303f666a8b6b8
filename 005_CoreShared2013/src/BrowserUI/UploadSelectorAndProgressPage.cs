/*
 * Browser dialog that hands a list of file descriptions to its page through a bridge, and sets
 * DialogResult to OK when the page reports completion through OnComplete.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;


namespace CoreShared2013.BrowserUI
{
    public class UploadSelectorAndProgressPage : BrowserWindow
    {
        public UploadSelectorAndProgressPage(string uri, List<SimpleFileInfo> fileInfoList)
        {
            Uri = new System.Uri(uri);

            UploadSelectorAndProgressPageBridge bridge = new UploadSelectorAndProgressPageBridge(Browser, uri, OnComplete);
            bridge.SetUploadFiles(fileInfoList);
            this.AddPageBridge(bridge);
        }

        private void OnComplete(object obj)
        {
            this.DialogResult = DialogResult.OK;
        }
    }
}
