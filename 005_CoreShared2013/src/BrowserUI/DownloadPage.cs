/*
 * Hosts a modal browser window for picking or opening remote files, and collects the result from
 * socket events rather than from the page itself. The constructor subscribes to either the open
 * events or the download event, points the window at the given URL and attaches a
 * DownloadPageBridge that injects the page script and reports failures to OnFailed. SelectFiles
 * shows the dialog. A socket handler then stores Path and Flags, or PathList, and closes the
 * dialog by setting DialogResult on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using CoreShared2013.TorbeTix;


namespace CoreShared2013.BrowserUI
{
    public class DownloadPage : BrowserWindow
    {
        private string _url = string.Empty;
        /// <summary>
        /// Starts empty so PathList is not null before a FilesDownloaded event replaces it.
        /// </summary>
        private List<string> _pathList = new List<string>();

        private DownloadPageBridge _dlPageBridge;
        private TaskCompletionSource<object> _tcs;

        public string Path { get; set; }
        public object Flags { get; set; }
        public List<string> PathList
        {
            get
            {
                return _pathList;
            }
            private set
            {
                _pathList = value;
            }
        }

        public DownloadPage(string url, SocketIO socket, bool bOpen = false)
        {
            // bOpen picks the event set: true listens for FileOpened and FileOpenedEdit, false
            // listens only for FilesDownloaded.
            if (bOpen)
            {
                socket.On("FileOpened", data =>
                {
                    dynamic message = data;
                    string transactionID = message.transactionId;
                    Path = message.latestPath;
                    Flags = message.flags;
                    // Echoes the received message back as OpenDone with an added action of Open;
                    // FileOpenedEdit sends no such reply.
                    var jo = Newtonsoft.Json.Linq.JObject.Parse(data.ToString());
                    jo.Add("action", "Open");
                    socket.Emit("OpenDone", jo, null);
                    // The handler runs outside the form's own message handling, so the
                    // DialogResult change is posted to the form; setting it ends the modal
                    // ShowDialog call.
                    this.BeginInvoke(new Action(() => DialogResult = System.Windows.Forms.DialogResult.OK));
                });

                socket.On("FileOpenedEdit", data =>
                {
                    dynamic message = data;
                    string transactionID = message.transactionId;
                    Path = message.latestPath;
                    Flags = message.flags;
                    this.BeginInvoke(new Action(() => DialogResult = System.Windows.Forms.DialogResult.OK));
                });
            }
            else
            {
                socket.On("FilesDownloaded", data =>
                {
                    dynamic message = Newtonsoft.Json.JsonConvert.DeserializeObject(data.ToString());
                    string transactionID = message.transactionId;
                    Newtonsoft.Json.Linq.JArray filePaths = message.filePaths;
                    // Replaces the whole list, so a second event overwrites the paths rather than
                    // appending to them.
                    PathList = filePaths.ToObject<List<String>>();
                    this.BeginInvoke(new Action(() => DialogResult = System.Windows.Forms.DialogResult.OK));
                });
            }

            _url = url;
            this.Uri = new Uri(url);

            _dlPageBridge = new DownloadPageBridge(this.Browser, url, OnFailed);
            AddPageBridge(_dlPageBridge);
        }

        public Task<object> SelectFiles(IWin32Window parentWnd)
        {
            _tcs = new TaskCompletionSource<object>();

            // ShowDialog blocks until a socket handler or the user closes the window, so the task
            // is handed back only afterwards.
            ShowDialog(parentWnd);

            return _tcs.Task;
        }

        protected override void Cleanup()
        {
        }
    }

    public class DownloadPageBridge : AuthenticatedPageBridge
    {
        /// <summary>
        /// With no URI given, the page address comes from the configured OpenFileUrl and the
        /// callback has neither a success nor a failure action.
        /// </summary>
        public DownloadPageBridge(System.Windows.Forms.WebBrowser webBrowser) :
            base(webBrowser)
        {
            this.JSEmbeddedSource = "CoreShared2013.Resources.DesktopBridgeDownloadPage.js";
            this.ObjectForScripting = new DownloadPageCallback(null, null);
            this.PageURI = TorbeTix.Core.Instance().Config.OpenFileUrl;

        }

        public DownloadPageBridge(System.Windows.Forms.WebBrowser webBrowser, string uri, Action<object> actionFailed) :
            base(webBrowser)
        {
            this.JSEmbeddedSource = "CoreShared2013.Resources.DesktopBridgeDownloadPage.js";
            this.ObjectForScripting = new DownloadPageCallback(null, actionFailed);
            this.PageURI = uri;
        }
    }
}
