/*
 * Connects the login web page to the desktop app by naming an embedded script resource and the
 * login URI for the base bridge. When the page calls back with a JSON session payload, it builds a
 * session object from the payload's headers and data, stores it on the shared session service, and
 * can close the hosting window, reporting whether a session was built.
 */
using System.Windows.Forms;
using CoreShared2013.TorbeTix;
using Newtonsoft.Json;

namespace CoreShared2013.BrowserUI
{
    public class LoginPageBridge : PageBridge
    {
        private bool _closeWindowAfterLogin = true;

        public LoginPageBridge(WebBrowser webBrowser, bool bCloseAfterLogin = true)
            : base(webBrowser)
        {
            JSEmbeddedSource = "CoreShared2013.Resources.DesktopBridgeLogin.js";
            // The page script hands the session to this callback as a JSON string.
            ObjectForScripting = new PageCallback(SessionCreatedCallBack);
            PageURI = Core.Instance().Config.LoginURI;
            _closeWindowAfterLogin = bCloseAfterLogin;
        }


        #region CallBacks

        private void SessionCreatedCallBack(object session)
        {
            dynamic root = JsonConvert.DeserializeObject((string)session);
            object sessionObject = null;
            if (root != null && root.headers != null)
            {
                sessionObject = new
                {
                    RootId = root.data["rootId"],
                    Client = root.headers["ot-client"],
                    Authorization = root.headers["authorization"],
                    SessionUrl = root.data["uri"] + "/sessions/" + root.data.sessionId,
                    SessionId = root.data.sessionId,
                    UserId = root.data.id,
                    Data = root.data.data
                };
            }

            // Assigned even when null, so a payload without headers clears any earlier session.
            Core.Instance().SessionService.Session = sessionObject;

            // The window is closed even when no session was built; only a session counts as a login.
            if ( BrowserWindow != null && _closeWindowAfterLogin )
            {
                BrowserWindow.SuccessCallBack = sessionObject != null;
                BrowserWindow.Close();
            }
            
        }

        #endregion
    }
}
