/*
 * Shows a modal browser page that uploads the given files and creates share links, filling URLMap
 * from a LinksCreated socket event before closing the dialog. The bridge receives the file list
 * and is attached to the window in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using CoreShared2013.TorbeTix;

namespace CoreShared2013.BrowserUI
{
    public class UploadAndLinkPage : BrowserWindow
    {
        private string _url = string.Empty;
        private Dictionary<string, string> _urlMap = new Dictionary<string, string>();

        private UploadAndLinkPageBridge _ualPageBridge;
        private TaskCompletionSource<object> _tcs;

        public string Path { get; set; }
        public object Flags { get; set; }

        public Dictionary<string, string> URLMap
        {
            get
            {
                return _urlMap;
            }
            private set
            {
                _urlMap = value;
            }
        }



        public UploadAndLinkPage(string url, List<SimpleFileInfo> fileInfoList, SocketIO socket)
        {
            socket.On("LinksCreated", data =>
                {
                    dynamic message = Newtonsoft.Json.JsonConvert.DeserializeObject(data.ToString());
                    string transactionID = message.transactionId;
                    Newtonsoft.Json.Linq.JArray links = message.links;
                    try
                    {
                        // If any entry lacks name or shareViewLink, the resulting exception ends
                        // the loop; links already added stay, and the dialog still closes with OK.
                        foreach (Newtonsoft.Json.Linq.JObject obj in links)
                        {
                            var fileName = obj.GetValue("name").ToString();
                            var link = obj.GetValue("shareViewLink").ToString();

                            // Keyed by link, so a repeated link keeps the first file name: two
                            // entries with the same link map to the name of the first.
                            if (!URLMap.ContainsKey(link))
                            {
                                URLMap[link] = fileName;
                            }
                        }
                    }
                    catch
                    {
                    }

                    this.BeginInvoke(new Action(() => DialogResult = System.Windows.Forms.DialogResult.OK));
                }
            );

            _url = url;
            this.Uri = new Uri(url);

            _ualPageBridge = new UploadAndLinkPageBridge(this.Browser, url, OnComplete);
            // The files are handed to the bridge before AddPageBridge registers it with the
            // window.
            _ualPageBridge.SetUploadFiles(fileInfoList);

            AddPageBridge(_ualPageBridge);
        }

        private void OnComplete(object obj)
        {
        }

        protected override void Cleanup()
        {
        }
    }
}
