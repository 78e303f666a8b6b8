/*
 * Pushes the stored session into a loaded page by injecting an embedded script and then calling
 * the page's setUser, setToken and setClientId functions with values from the session service. A
 * null target skips the page check. Any other target outside this bridge's PageURI is left alone.
 */
using System.Windows.Forms;

namespace CoreShared2013.BrowserUI
{
    public class AuthenticatedPageBridge : PageBridge
    {
        public AuthenticatedPageBridge(WebBrowser webBrowser) : base(webBrowser)
        {
        }
        
        //inject js/localStorage.setItem() and call browser.document.invokeScript
        public void SessionSetUp(string forTargetUri)
        {
            if (forTargetUri != null && !IsRightTarget(forTargetUri))
                return;
            
            string script = PageBridge.GetEmbeddedTextFileResource("CoreShared2013.Resources.SessionLocalStorage.js");
            if (script != null && script.Length > 0)
                PageBridge.InjectJavascriptHelper(_browser, script);

            string token = CoreShared2013.TorbeTix.Core.Instance().SessionService.GetToken();
            string clientId = CoreShared2013.TorbeTix.Core.Instance().SessionService.GetOTClientID();
            string user = CoreShared2013.TorbeTix.Core.Instance().SessionService.GetUser();
            if (user != null)
                _browser.Document.InvokeScript("setUser", new object[] { user });
            // The user is sent whenever it is non-null, even if empty, while the token and client
            // id are sent only when they are non-empty.
            if (token != null && token.Length > 0)
               _browser.Document.InvokeScript("setToken", new object[] { token });
            if (clientId != null && clientId.Length > 0)
                _browser.Document.InvokeScript("setClientId", new object[] { clientId });
        } 
    }
}
