/*
 * A resizable dialog form that shows one web page in its browser control and lets the page's
 * script close it by passing close to the scripting callback.
 */
using System;
using System.Windows.Forms;

namespace CoreShared2013.BrowserUI
{
    public partial class GenericBrowserHost : Form
    {
        private Uri _pageURI;

        public Uri URI
        {
            get { return _pageURI; }
            set { _pageURI = value; }
        }

        public GenericBrowserHost(string Uri, string path, int width=900, int height=600, int maxWidth=0, int maxHeight=0)
        {
            // Parsing before InitializeComponent means a malformed address throws before any
            // control is created.
            Uri uri = new Uri(Uri);
            InitializeComponent();
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.GenericBrowserHost_FormClosed);
            this.URI = uri;
            this.webBrowserCtrl.Url = uri;
            this.webBrowserCtrl.ObjectForScripting = new PageCallback(obj =>
            {
                string str = obj as string;
                // Any other string, or a value that is not a string, is ignored.
                if (str != null && str == "close")
                {
                    this.Close();
                }
            });
            this.Width = width;
            this.Height = height;
            // Zero or less means no limit: maxWidth 0 gives Int32.MaxValue, while maxWidth 1200
            // caps the width at 1200.
            this.MaximumSize = new System.Drawing.Size(maxWidth > 0? maxWidth : Int32.MaxValue, maxHeight > 0? maxHeight : Int32.MaxValue);
        }

        /// <summary>
        /// Disposes the form on close so the browser control is released right after the window
        /// goes; posted, so that it runs once the closing is done.
        /// </summary>
        private void GenericBrowserHost_FormClosed(object sender, FormClosedEventArgs e)
        {
            BeginInvoke(new Action(Dispose));
        }

        public WebBrowser Browser
        {
            get { return webBrowserCtrl; }
        }
    }

}
