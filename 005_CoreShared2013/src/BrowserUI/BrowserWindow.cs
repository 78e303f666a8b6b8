/*
 * Hosts a WebBrowser control in a form and drives a list of page bridges from its navigation
 * events. On each navigation, every authenticated bridge gets the new URL so it can push session
 * data into the page. Once a document completes and its layout stops changing, every bridge may
 * attach its script and scripting object. Setting Uri navigates the control, unless it reports a
 * major version below 10.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;

namespace CoreShared2013.BrowserUI
{
    public partial class BrowserWindow : Form
    {
        public BrowserWindow()
            : this(null)
        {
            this.SuccessCallBack = false;
        }

        public WebBrowser Browser 
        {
            get 
            {
                return webBrowserCtrl;
            }
        }
        List<PageBridge> _pageBridges = new List<PageBridge>();
        bool _jsInjected = false;
        
        private Uri _pageURI;
        public bool SuccessCallBack { get; set; }
        public void AddPageBridge(PageBridge bridge)
        {
            _pageBridges.Add(bridge);
        }

        /// <summary>
        /// Returns the first added bridge that is a T, or null when none matches.
        /// </summary>
        public PageBridge GetPageBridge<T>()
        {
            return _pageBridges.Find(x => x is T);
        }
        public BrowserWindow(Uri uri)
        {
            InitializeComponent();

            this.webBrowserCtrl.Navigated += new WebBrowserNavigatedEventHandler(webBrowser1_Navigated);
            this.webBrowserCtrl.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
            this.FormClosed += new FormClosedEventHandler(BrowserWindow_FormClosed);
            _pageURI = uri;
            // A null Uri means a blank page, as the control on Windows takes it.
            this.webBrowserCtrl.Url = uri ?? new Uri("about:blank");
            this.Icon = CoreShared2013.Properties.Resources.app;
        }


        /// <summary>
        /// Hook for subclasses, run when the form closes and before it is disposed.
        /// </summary>
        protected virtual void Cleanup() { } 

        private void BrowserWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.Cleanup();
            // Disposes the form once it is closed, after Cleanup has run, so the window cannot be
            // shown again; posted, so that it runs once the closing is done.
            this.BeginInvoke(new Action(this.Dispose));
        }

        private void webBrowser1_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            /*This is because session is setup after the resource.dll getting the toke and clientId
             * which's actually after the webbrowser setup
             */
            foreach (PageBridge channel in _pageBridges)
                if (channel is AuthenticatedPageBridge)
                    (channel as AuthenticatedPageBridge).SessionSetUp(e.Url.AbsoluteUri);
        }

        public Object ObjectForScripting { get; set; }

        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            HtmlDocument doc = this.webBrowserCtrl.Document;
            doc.GetElementsByTagName("HTML")[0].ScrollIntoView(false);
            int yScroll = doc.GetElementsByTagName("HTML")[0].ScrollTop;
            System.Drawing.Rectangle oldRect = doc.GetElementsByTagName("HTML")[0].ScrollRectangle;
            // Zeroing the size makes the first comparison fail for any page with a non-empty
            // layout, so such pages are read at least twice.
            oldRect.Width = 0;
            oldRect.Height = 0;

            // Polls every 50 ms and pumps messages so the page keeps rendering, until the HTML
            // element's scroll rectangle is equal on two reads in a row.
            while (true)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(50);
                System.Drawing.Rectangle newRect = doc.GetElementsByTagName("HTML")[0].ScrollRectangle;
                if (newRect == oldRect)
                    break;
                oldRect = newRect;
            } 

            // Each bridge checks the URL itself and sets up only once while the browser stays on
            // its pages.
            foreach (PageBridge bridge in _pageBridges)
                bridge.SetUpBridge(e.Url.AbsoluteUri);
        }


        public string JSEmbeddedSource { get; set; }
         

        public Uri Uri
        {
            get { return _pageURI; }
            set 
            {
                Version v = this.webBrowserCtrl.Version;
                if (v.Major < 10)
                {
                    // The current document is blanked and the unsupported-browser page is shown,
                    // while _pageURI keeps its previous value.
                    this.webBrowserCtrl.Document?.Write(string.Empty);
                    string uic = CoreShared2013.SharedResources.GetUnsupportedBrowserHTML();
                    webBrowserCtrl.DocumentText = uic;
                    return;
                }
                _pageURI = value; 
                this.webBrowserCtrl.Url = value; 
            }
        }

        public void OnFailed(object obj)
        {
            // Setting DialogResult closes the form when it was shown modally.
            Logger.Warn("BrowserWindow: " + obj + ", Task interrupted");
            this.DialogResult = DialogResult.Cancel;
        } 
    }
}
