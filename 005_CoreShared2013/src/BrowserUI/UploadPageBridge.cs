/*
 * Page bridge that loads the embedded save-page script into a browser control and passes values
 * reported through its scripting object on to subscribers of SaveOptionHandler. The first
 * constructor points the page at the configured save-file URL with a SavePageCallback, and the
 * second uses the caller's URI with an UploadPageCallback. Both callbacks invoke
 * UploadFileCallBack, which calls the subscribed delegates.
 */
using System;
using System.Windows.Forms;

namespace CoreShared2013.BrowserUI
{
    public class UploadPageBridge : AuthenticatedPageBridge
    {
        public string CurrentFilePath { get; set; }

        private Action<object> SaveOptionChanged;
        public event Action<object> SaveOptionHandler
        { 
            add
            {
                // Lock-free add: the loop keeps combining onto the latest delegate until
                // CompareExchange confirms that no other thread replaced the field in between.
                Action<object> current = SaveOptionChanged;
                Action<object> previous;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref SaveOptionChanged, (Action<object>)Delegate.Combine(previous, value), previous);
                } while (current != previous);
            }
            remove
            {
                Action<object> current = SaveOptionChanged;
                Action<object> previous;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange(ref SaveOptionChanged, (Action<object>)Delegate.Remove(previous, value), previous);
                } while (current != previous);
            }
        }

        public UploadPageBridge(WebBrowser webBrowser)
            : base(webBrowser)
        {
            base.JSEmbeddedSource = "CoreShared2013.Resources.DesktopBridgeSavePage.js";
            ObjectForScripting = new SavePageCallback(UploadFileCallBack);
            PageURI = TorbeTix.Core.Instance().Config.SaveFileUrl;
        }

        public UploadPageBridge(WebBrowser webBrowser, string uri)
            : base(webBrowser)
        {
            base.JSEmbeddedSource = "CoreShared2013.Resources.DesktopBridgeSavePage.js";
            ObjectForScripting = new UploadPageCallback(UploadFileCallBack);
            PageURI = uri;
        }

        private void UploadFileCallBack(object saveOption)
        {
           // The field is copied first so that a concurrent remove cannot set it to null between
           // the check and the call.
           Action<object> handler = SaveOptionChanged;
           if (handler != null)
           {
               handler(saveOption);
           }
        }

    }
}
