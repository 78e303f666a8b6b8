/*
 * Shows the configured login page in a modal window with a login bridge attached. Login returns
 * only after the window closes and reports the SuccessCallBack flag.
 */
using System;
using System.Windows.Forms;
using CoreShared2013.TorbeTix;
namespace CoreShared2013.BrowserUI
{
    class LoginPage : BrowserWindow
    {
        public LoginPage() : base(new Uri(Core.Instance().Config.LoginURI))
        {
            this.AddPageBridge(new LoginPageBridge(Browser, true));
        }

        public bool Login()
        {
            ShowDialog();
            // return true if the Login succeeded
            return SuccessCallBack;
        }
    }

}
