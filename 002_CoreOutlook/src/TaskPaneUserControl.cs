/*
 * Hosts an embedded WebBrowser in an Outlook task pane. It first shows an unsupported-browser page
 * or a connecting page, and later shows the configured landing page. On each completed document it
 * wires a click handler and sets up both page bridges, and the first completion also registers a
 * native drop target whose dropped files and drag-from-Outlook signals go to the landing-page
 * bridge. On pages whose address contains the page-name field, it injects small JavaScript helpers
 * into the head so the host can read the access token and base address and build document content
 * links. It re-raises StartDrop and EndDrop from the landing-page bridge to this control's
 * subscribers.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CoreShared2013.TorbeTix;
using CoreShared2013;
using CoreShared2013.BrowserUI;
using Microsoft.Win32;

namespace CoreOutlook
{
    public class TaskPaneUserControl : UserControl
    {

        /// <summary>
        /// True once the helper scripts are in the current document; cleared on every completed
        /// document and whenever InjectJavascript sees an address without the page name.
        /// </summary>
        bool _bJSinjected = false;
        LoginPageBridge _loginPageBridge;
        CoreLandingPageBridge _coreLandingPageBridge;

        /// <summary>
        /// Re-raised from the landing-page bridge's own events, so code that holds only this
        /// control can react to a drop starting or ending.
        /// </summary>
        public event Action StartDrop;
        public event Action EndDrop;

        /// <summary>
        /// Created on the first DocumentCompleted and then kept, because registration happens once;
        /// released in Dispose through UnRegisterDropHandler.
        /// </summary>
        DropTargetHandler _dropTargetHandler = null;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.WebBrowser webBrowserCtrl;
        private System.Windows.Forms.Panel panel1;

        /// <summary>
        /// While this is non-empty, every navigation of the browser is cancelled in
        /// webBrowserCtrl_Navigating.
        /// </summary>
        public string NameOfDroppingFile { get; set; }

        /// <summary>
        /// Substring that marks the page where scripts are injected and where the token or base
        /// address can be read; any URL containing it qualifies.
        /// </summary>
        private string _sPageName = "files";

        /// <summary>
        /// The optional provider goes only to the landing-page bridge. Handlers are attached after
        /// InitializeComponent because the browser control exists only from then on.
        /// </summary>
        public TaskPaneUserControl(VerbProvider provider = null)
        {
            InitializeComponent();
            webBrowserCtrl.DocumentCompleted += webBrowserCtrl_DocumentCompleted;
            webBrowserCtrl.FileDownload += webBrowserCtrl_FileDownload; // event won't be triggered from IE

            webBrowserCtrl.Navigating += webBrowserCtrl_Navigating;

            this.DragEnter += TaskPaneUserControl_DragEnter; // Needed to get it to allow drop
            this.DragOver += TaskPaneUserControl_DragOver;

            // Both bridges wrap the same browser control and are set up again on every completed
            // document.
            _loginPageBridge = new LoginPageBridge(webBrowserCtrl, true);
            _coreLandingPageBridge = new CoreLandingPageBridge(webBrowserCtrl, provider);

            _coreLandingPageBridge.StartDrop += _coreLandingPageBridge_StartDrop;
            _coreLandingPageBridge.EndDrop += _coreLandingPageBridge_EndDrop;
        }

        /// <summary>
        /// Forwards the bridge's event only when this control has subscribers, so a drop with no
        /// listener raises nothing.
        /// </summary>
        private void _coreLandingPageBridge_StartDrop()
        {
            if (this.StartDrop != null)
            {
                this.StartDrop();
            }
        }

        private void _coreLandingPageBridge_EndDrop()
        {
            if (this.EndDrop != null)
            {
                this.EndDrop();
            }
        }


        /// <summary>
        /// Engines below major version 10 get a static unsupported-browser page and nothing more;
        /// otherwise a connecting page stays until LoadLandingPage navigates away. Example: version
        /// 9.x shows the unsupported page.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            Version v = webBrowserCtrl.Version;
            if (v.Major < 10)
            {
                string messageBody = SharedResources.GetUnsupportedBrowserHTML();
                webBrowserCtrl.DocumentText = messageBody;

                return;
            }

            string connectingMessage = SharedResources.GetConnectingHTML();
            webBrowserCtrl.DocumentText = connectingMessage;

            return;
        }
        /// <summary>
        /// Called by TaskPaneWrapper once attaching to CORE succeeds. It repeats the version check
        /// so an old engine never loads the landing page; the configured URL must be absolute, or
        /// the Uri constructor throws UriFormatException.
        /// </summary>
        public void LoadLandingPage()
        {
            Version v = webBrowserCtrl.Version;
            if (v.Major < 10)
            {
                string messageBody = SharedResources.GetUnsupportedBrowserHTML();
                webBrowserCtrl.DocumentText = messageBody;
                return;
            }
            else
            {
               string landingPageUrl = Core.Instance().Config.OutlookLandingPageUrl;

                webBrowserCtrl.Url = new Uri(landingPageUrl, UriKind.Absolute);
            }
        }

        /// <summary>
        /// Returns the pane to its pre-login look after a failed attach, a tray app exit or a
        /// session-end notification. On an old engine the current document is first overwritten
        /// with an empty string before the unsupported page is set.
        /// </summary>
        public void ResetLandingPage()
        {
            Version v = webBrowserCtrl.Version;
            if (v.Major < 10)
            {
                HtmlDocument doc = webBrowserCtrl.Document;
                doc?.Write(string.Empty);
                string messageBody = SharedResources.GetUnsupportedBrowserHTML();
                webBrowserCtrl.DocumentText = messageBody;
            }
            else
            {
                string connectingMessage = SharedResources.GetConnectingHTML();
                webBrowserCtrl.DocumentText = connectingMessage;
            }
        }

        /// <summary>
        /// Besides repainting, this compares the browser's path part (AbsolutePath) with the
        /// configured URL string and navigates there when they differ. Nothing happens while the
        /// browser has no Url.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();

            // FileBrowser has a state and we need to reset the page.
            if (webBrowserCtrl != null)
            {
                string url = Core.Instance().Config.OutlookLandingPageUrl;
                if ((webBrowserCtrl.Url != null) && (webBrowserCtrl.Url.AbsolutePath != url))
                {
                    webBrowserCtrl.Url = new Uri(url, UriKind.Absolute);
                    webBrowserCtrl.Refresh();
                }
            }
        }

        /// <summary>
        /// Starts Core initialisation and, only when the browser has no URL yet, shows the
        /// connecting page. Once the init task finishes with true, it navigates to the server URL.
        /// A false result leaves the connecting page in place, and reading Result rethrows if the
        /// task faulted.
        /// </summary>
        private void LoadCore()
        {
            Task<bool> SetupTask = Core.Instance().Init(true);
            if (webBrowserCtrl.Url == null)
            {
                string connectingMessage = SharedResources.GetConnectingHTML();
                webBrowserCtrl.DocumentText = connectingMessage;

                SetupTask.ContinueWith(
                    (parentTask) =>
                    {
                        if (parentTask.Result == true)
                        {
                            // navigate to server landing page.
                            string server_url = Core.Instance().Config.ServerUrl;
                            webBrowserCtrl.Url = new Uri(server_url, UriKind.Absolute);
                        }
                    });
            }
        }

        #region drag and drop

        /// <summary>
        /// Empty; drops onto the browser are handled by the native drop target registered in
        /// RegisterDropHandler.
        /// </summary>
        private void TaskPaneUserControl_DragOver(object sender, DragEventArgs e)
        {
        }

        private void TaskPaneUserControl_DragLeave(object sender, EventArgs e)
        {
        }

        private void TaskPaneUserControl_DragEnter(object sender, DragEventArgs e)
        {
        }
        #endregion // drag and drop

        #region Browser Event handling

        /// <summary>
        /// Runs for every completed document. Order: focus-on-click wiring, bridge setup for the
        /// completed document's URI, drop registration, then the synchronization context for this
        /// UI thread.
        /// </summary>
        private void webBrowserCtrl_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            HtmlDocument doc = webBrowserCtrl.Document;
            // A new document holds none of the injected scripts, so they are injected again.
            _bJSinjected = false;

            // A click in the page moves keyboard focus into the clicked element; see doc_Click.
            doc.Click += new HtmlElementEventHandler(doc_Click);
          
            _loginPageBridge.SetUpBridge(e.Url.AbsoluteUri);
            _coreLandingPageBridge.SetUpBridge(e.Url.AbsoluteUri);
            _coreLandingPageBridge.SessionSetUp(e.Url.AbsoluteUri);

            // Only the first completion creates the drop target; later calls find the field set
            // and do nothing.
            RegisterDropHandler();

            // set ISynchronizeInvoke of the current thread if it is not.
            UISynchronizationContext.SetThreadContext();
        }

        private void RegisterDropHandler()
        {
            // RegisterDragDrop can be called once only, somehow.  If there is a way to UnRegisterDragDrop with 
            // interface pointer, we don't have to preserve dropTargetHandler.
            if (this._dropTargetHandler == null)
            {
                // The target is tied to the browser's window handle; reading Handle creates that
                // handle if it does not exist yet.
                _dropTargetHandler = new DropTargetHandlerWebBrowser(this.webBrowserCtrl.Handle);
                _dropTargetHandler.RegisterDropTarget();
                ((DropTargetHandlerWebBrowser)_dropTargetHandler).FilesDropped += TaskPaneUserControl_FilesDropped;
                ((DropTargetHandlerWebBrowser)_dropTargetHandler).DragFromOutlook += TaskPaneUserControl_DragFromOutlook;
            }
        }

        /// <summary>
        /// The flag from the drop target is passed unchanged to the landing-page bridge.
        /// </summary>
        private void TaskPaneUserControl_DragFromOutlook(object sender, bool e)
        {
            _coreLandingPageBridge.SetDragFromOutlookStart(e);
        }

        /// <summary>
        /// The dropped file list goes unchanged to the landing-page bridge.
        /// </summary>
        private void TaskPaneUserControl_FilesDropped(object sender, List<SimpleFileInfo> e)
        {
            _coreLandingPageBridge.SetDroppedEmailFiles(e);
        }

        /// <summary>
        /// Revokes the drop target, detaches both handlers and clears the field, so a later
        /// RegisterDropHandler would create a new target; it does nothing when none is registered.
        /// </summary>
        private void UnRegisterDropHandler()
        {
            if (_dropTargetHandler != null)
            {
                _dropTargetHandler.UnRegisterDropHandler();
                ((DropTargetHandlerWebBrowser)_dropTargetHandler).FilesDropped -= TaskPaneUserControl_FilesDropped;
                ((DropTargetHandlerWebBrowser)_dropTargetHandler).DragFromOutlook -= TaskPaneUserControl_DragFromOutlook;
                _dropTargetHandler = null;
            }
        }

        /// <summary>
        /// Adds three functions (getToken, getClientId, getBaseUri) as script elements to the page
        /// head and invokes each once. Example: with the flag set on a files page it returns at
        /// once; on a login page it clears the flag and injects nothing, so the next files page
        /// injects again.
        /// </summary>
        private void InjectJavascript(Uri targetUri)
        {
            if (_bJSinjected == true && targetUri.AbsoluteUri.Contains(_sPageName))
                return; // already done.

            if (!targetUri.AbsoluteUri.Contains(_sPageName))
            {
                _bJSinjected = false; // we need to inject again the javascript when a user navigate to _sPageName.
                return;
            }

            _bJSinjected = true;

            // inject javascript for getToken().
            // unlike ie7, we have to inject javascript first.
            string getTokenJsString = @"getToken = function() {
                                            if (localStorage && localStorage.token) {
                                                return (localStorage.token) ? localStorage.token.replace('Bearer ', '') : '';
                                            }

                                            return null;
                                         }
                  ";

            // getToken is assigned as a global. It returns the stored token without its Bearer
            // prefix ('Bearer abc' gives 'abc'), an empty string when the stored token is empty,
            // and null when there is none.
            InjectJavascriptHelper(getTokenJsString);
            webBrowserCtrl.Document.InvokeScript("getToken");

            // Parses the stored user as JSON and returns the localStorage value stored under a
            // fixed prefix joined with the user's email; returns null when no user is stored.
            string getClientIdJsString = @"function getClientId() { 
                                            if (localStorage && localStorage.user) {
                                                var user = JSON.parse(localStorage.user);
                                                var clientIdKey = '__CLIENT__ID__' + user.email;
                                                // alert(localStorage[clientIdKey]);
                                                return localStorage[clientIdKey];
                                            }

                                            return null;
                                         }
                 ";

            InjectJavascriptHelper(getClientIdJsString);
            webBrowserCtrl.Document.InvokeScript("getClientId"); // this can be called in the future, the first time is just to inject the script.

            string getBaseUriJSString = @"function getBaseUri() {
                                           return window.location.protocol + '//' + window.location.hostname + (window.location.port ? (':' + window.location.port) : '');
                                         }
                 ";

            InjectJavascriptHelper(getBaseUriJSString);
            webBrowserCtrl.Document.InvokeScript("getBaseUri");

            _bJSinjected = true;
        }

        /// <summary>
        /// Returns an empty string off the page-name page. Otherwise it makes sure the helpers
        /// exist and returns getToken's result, which becomes null when the script yields null or a
        /// non-string.
        /// </summary>
        public string GetAuthorizationTokenFromCurrentPage() // this might be called multiple times, but js injection should be done only once.
        {
            if (!webBrowserCtrl.Document.Url.AbsoluteUri.Contains(_sPageName))
            {
                return string.Empty;
            }

            if (_bJSinjected == false)
            {
                InjectJavascript(webBrowserCtrl.Document.Url);
            }

            return webBrowserCtrl.Document.InvokeScript("getToken") as string;
        }

        /// <summary>
        /// Same page check and lazy injection as the token getter, returning getBaseUri's string.
        /// </summary>
        public string GetBaseUri()
        {
            if (!webBrowserCtrl.Document.Url.AbsoluteUri.Contains(_sPageName))
            {
                return string.Empty;
            }

            if (_bJSinjected == false)
            {
                InjectJavascript(webBrowserCtrl.Document.Url);
            }

            return webBrowserCtrl.Document.InvokeScript("getBaseUri") as string;
        }

        public Uri BuildDocUri(string docIDapi)
        {
            string strHref = GetBaseUri() + docIDapi + "/contents?access_token=" + GetAuthorizationTokenFromCurrentPage();
            Uri uri = new Uri(strHref);

            return uri;
        }

        /// <summary>
        /// Uses the first head element of the current document. Setting the text attribute gives
        /// the script element its source, and appending it to the head makes the engine run it.
        /// </summary>
        private void InjectJavascriptHelper(string javascriptString)
        {
            HtmlElement head = webBrowserCtrl.Document.GetElementsByTagName("head")[0];
            HtmlElement scriptEl = webBrowserCtrl.Document.CreateElement("script");

            scriptEl.SetAttribute("text", javascriptString); // This can't inject html element itself.
            head.AppendChild(scriptEl);
        }

        /// <summary>
        /// Any non-empty NameOfDroppingFile cancels all navigation, including navigation started by
        /// LoadLandingPage or Refresh, until it is cleared.
        /// </summary>
        private void webBrowserCtrl_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            if (NameOfDroppingFile != null && NameOfDroppingFile.Length > 0)
            {
                e.Cancel = true;
            }
        }

        private void client_DownloadFileCompleted(Object sender, AsyncCompletedEventArgs e)
        {
            MessageBox.Show("File downloaded");
        }

        /// <summary>
        /// Only calls ToString on the arguments, so downloads go ahead unchanged.
        /// </summary>
        private void webBrowserCtrl_FileDownload(object sender, System.EventArgs e)
        {
            e.ToString();
        }
      
        #endregion // Browser Event handling

        /// <summary>
        /// The drop target is revoked only on explicit disposal, before the designer components and
        /// the base control are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnRegisterDropHandler();
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The browser fills a panel with 5-pixel padding, and the panel fills the control. Script
        /// errors are suppressed so page errors show no dialogs.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.webBrowserCtrl = new System.Windows.Forms.WebBrowser();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.webBrowserCtrl);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(5);
            this.panel1.Size = new System.Drawing.Size(244, 150);
            this.panel1.TabIndex = 0;
            // 
            // webBrowserCtrl
            // 
            this.webBrowserCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowserCtrl.Location = new System.Drawing.Point(0, 0);
            this.webBrowserCtrl.MinimumSize = new System.Drawing.Size(10, 10);
            this.webBrowserCtrl.Name = "webBrowser1";
            this.webBrowserCtrl.ScriptErrorsSuppressed = true;
            this.webBrowserCtrl.Size = new System.Drawing.Size(234, 140);
            this.webBrowserCtrl.TabIndex = 0;
            // 
            // TaskPaneUserControl
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.Name = "TaskPaneUserControl";
            this.Size = new System.Drawing.Size(244, 150);
            this.DragEnter += new System.Windows.Forms.DragEventHandler(this.TaskPaneUserControl_DragEnter);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #region event handlers for css with browser control

        /// <summary>
        /// Focuses this control first and then the element under the mouse, so keyboard input
        /// reaches the page after a click; a click that hits no element leaves focus on the
        /// control.
        /// </summary>
        private void doc_Click(object sender, HtmlElementEventArgs e)
        {
            this.Focus();
            HtmlElement elFromPoint = webBrowserCtrl.Document.GetElementFromPoint(e.ClientMousePosition);

            if (elFromPoint != null)
                elFromPoint.Focus();
        }

        private void webBrowser1_GotFocus(object sender, EventArgs e)
        {

        }

        private void TaskPaneUserControl_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        private void TaskPaneUserControl_GotFocus(object sender, EventArgs e)
        {
        }

        private void TaskPaneUserControl_Click(object sender, EventArgs e)
        {

        }

        private void webBrowser1_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
        }

        private void webBrowser1_LostFocus(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
