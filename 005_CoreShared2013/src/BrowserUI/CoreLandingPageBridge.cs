/*
 * Bridges the landing page that hands the session to the host. After its embedded script is
 * injected, the page's token, client id and user are read back and stored in the session service.
 * A LandingPageCallback serves as the page's scripting object and receives dropped files, and its
 * end-of-drop signal is raised again as EndDrop.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;

namespace CoreShared2013.BrowserUI
{
    /**
     * Core Office Landing page is the first page loaded, for token and clientID.
     * the reloads other pages in the content from there on.
     */
    public class CoreLandingPageBridge : AuthenticatedPageBridge
    {
        public CoreLandingPageBridge(WebBrowser webBrowser, VerbProvider provider = null)
            : base(webBrowser)
        {
            JSEmbeddedSource = "CoreShared2013.Resources.getTokenClientId.js";
            PageURI = CoreShared2013.TorbeTix.Core.Instance().Config.LandingPageUrl;
            this.ObjectForScripting = new LandingPageCallback(provider);
            (this.ObjectForScripting as LandingPageCallback).EndDrop += new Action(CoreLandingPageBridge_EndDrop);
            if (provider != null)
                provider.Ctrl = webBrowser;    //This is the startup status where a Gallary Ctrl is binded with an empty browser.
        }

        private void CoreLandingPageBridge_EndDrop()
        {
            if (EndDrop != null)
                EndDrop();
        }

        protected override void OnSetUpBridge()
        {
            // Each value is stored only when the script returns a string, so a null leaves the
            // session's earlier value in place. The token gains a prefix, so "abc" is stored as
            // "Bearer abc".
            string token = _browser.Document.InvokeScript("getToken") as string;
            string clientId = _browser.Document.InvokeScript("getClientId") as string;
            string user = _browser.Document.InvokeScript("getUser") as string;
            if (token != null)
            {
                token = "Bearer " + token;
                CoreShared2013.TorbeTix.Core.Instance().SessionService.UpdateToken(token);
            }
            if (clientId != null)
                CoreShared2013.TorbeTix.Core.Instance().SessionService.UpdateOTClientID(clientId);
            if (user != null)
                CoreShared2013.TorbeTix.Core.Instance().SessionService.UpdateUser(user);
        }

        /// <summary>
        /// Hands the files to the page callback first, and only then raises StartDrop.
        /// </summary>
        public void SetDroppedEmailFiles(List<SimpleFileInfo> fileList)
        {
            (ObjectForScripting as LandingPageCallback).SetDroppedFiles(fileList);

            if (StartDrop != null)
                StartDrop();
        }

        /// <summary>
        /// Only forwards the flag to the page callback and raises no event.
        /// </summary>
        public void SetDragFromOutlookStart(bool started)
        { 
            (this.ObjectForScripting as LandingPageCallback).SetDragFromOutlookStart(started);
        }

        public event Action StartDrop;
        public event Action EndDrop;
    }
}
