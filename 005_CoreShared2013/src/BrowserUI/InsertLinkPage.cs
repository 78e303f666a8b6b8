/*
 * Shows a web page in a modal dialog and collects the links it reports back over the socket. A
 * "LinksCreated" message holds a transaction id and an array of links, each with a name and a
 * shareViewLink. Each new link is stored in URLMap, keyed by its share link, and then the dialog
 * closes with OK. Callers call SelectFiles, which returns only after the dialog closes, and then
 * read URLMap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CoreShared2013.BrowserUI
{
    public class InsertLinkPage : BrowserWindow
    {
        private  string _url = string.Empty;
        private InsertLinkPageBridge _ilPageBridge;
        private TaskCompletionSource<object> _tcs;
        public string Path { get; set; }
        public object Flags { get; set; }
        private Dictionary<string, string> _urlMap = new Dictionary<string, string>();

        public Dictionary<string, string> URLMap
        {
            get { return _urlMap; }
            private set { _urlMap = value; }
        }

        public InsertLinkPage(string url, SocketIO socket)
        {
            // The handler is registered before the page loads, so it can fire at any point while
            // the dialog is open.
            socket.On("LinksCreated", (data) =>
            {
                dynamic message = JsonConvert.DeserializeObject(data.ToString());
                string transactionID = message.transactionId;
                JArray links = (JArray)message.links;
                try
                {
                    // If an entry is not an object, or lacks "name" or "shareViewLink", an
                    // exception ends the loop. Entries added before it are kept, and the dialog
                    // still closes with OK.
                    foreach (JObject obj in links)
                    {
                        var name = obj.GetValue("name").ToString();
                        var shareViewLink = obj.GetValue("shareViewLink").ToString();
                        // For a repeated link the first name wins: the entries ("x", "a") and then
                        // ("x", "b") leave x mapped to "a".
                        if (URLMap.ContainsKey(shareViewLink) == false)
                        {
                            URLMap[shareViewLink] = name;
                        }
                    }
                }
                catch (Exception)
                {
                }
                // BeginInvoke moves the DialogResult assignment onto the form's thread. Setting
                // DialogResult on a modal form closes it, which lets ShowDialog in SelectFiles
                // return.
                this.BeginInvoke(new Action(() => DialogResult = DialogResult.OK));

            });
            _url = url;
            this.Uri = new Uri(url);
            _ilPageBridge = new InsertLinkPageBridge(Browser, url, OnFailed);
            AddPageBridge(_ilPageBridge);
        }

        public Task<object> SelectFiles(IWin32Window parentWnd)
        {
            _tcs = new TaskCompletionSource<object>();
            this.ShowDialog(parentWnd);

            return _tcs.Task;
        }

        protected override void Cleanup()
        {

        }
    }
}
