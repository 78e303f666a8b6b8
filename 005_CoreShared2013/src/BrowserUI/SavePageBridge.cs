/*
 * Connects a hosted WebBrowser to a save page script. It embeds the bridge script, exposes a
 * SavePageCallback to the page, and forwards each save option the page reports to
 * SaveOptionHandler.
 */
using System;
using System.Web;
using System.Windows.Forms;

namespace CoreShared2013.BrowserUI
{
    public class SavePageBridge : AuthenticatedPageBridge
    {
        public string CurrentFilePath { get; set; }

        public event Action<object> SaveOptionHandler;

        public SavePageBridge(WebBrowser webBrowser) : base(webBrowser)
        {
            JSEmbeddedSource = "CoreShared2013.Resources.DesktopBridgeSavePage.js";
            ObjectForScripting = new SavePageCallback(SaveFileCallBack);
            // Without an explicit address, the page URI comes from the configured SaveFileUrl.
            PageURI = CoreShared2013.TorbeTix.Core.Instance().Config.SaveFileUrl;
        }

        public SavePageBridge(WebBrowser webBrowser, string uri) : base(webBrowser)
        {
            JSEmbeddedSource = "CoreShared2013.Resources.DesktopBridgeSavePage.js";
            ObjectForScripting = new SavePageCallback(SaveFileCallBack);
            PageURI = uri;
        }

        public SavePageBridge(WebBrowser webBrowser, string uri, Action<object> onFailed) : base(webBrowser)
        {
            JSEmbeddedSource = "CoreShared2013.Resources.DesktopBridgeSavePage.js";
            // Only this overload passes a failure action on to the callback.
            ObjectForScripting = new SavePageCallback(SaveFileCallBack, onFailed);
            PageURI = uri;
        }

        void SaveFileCallBack(object saveOption)
        {
            // Copying the delegate first means that a handler removed between the check and the
            // call cannot cause a null invocation.
            var e = SaveOptionHandler;
            if (e != null)
                e(saveOption);

        }

    }
}
