/*
 * Sets up the page bridge for the insert-link page. Both constructors load the same embedded
 * script and use a callback object with no success action. They differ only in where the page
 * address comes from: the config's OpenFileUrl, or a caller-given uri along with a failure action.
 */
using System;
using System.Windows.Forms;

namespace CoreShared2013.BrowserUI
{
    public class InsertLinkPageBridge : AuthenticatedPageBridge
    {
      
        public InsertLinkPageBridge(WebBrowser webBrowser) : base(webBrowser)
        {
            this.JSEmbeddedSource = "CoreShared2013.Resources.DesktopBridgeInsertLinkPage.js";
            this.ObjectForScripting = new InsertLinkPageCallback(null, null);
            PageURI = TorbeTix.Core.Instance().Config.OpenFileUrl;
        }

        public InsertLinkPageBridge(WebBrowser webBrowser, String uri, Action<object> actionFailed) : base(webBrowser)
        {
            this.JSEmbeddedSource = "CoreShared2013.Resources.DesktopBridgeInsertLinkPage.js";
            this.ObjectForScripting = new InsertLinkPageCallback(null, actionFailed);
            PageURI = uri;
        }
    }
}
