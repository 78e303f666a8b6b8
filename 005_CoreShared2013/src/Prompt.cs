/*
 * Shows a modal, borderless 250 by 250 window whose embedded browser displays the connecting HTML
 * page from SharedResources, owned by the process's main window. ShowDialog blocks until the
 * window closes, and the form is then disposed.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace CoreShared2013
{
    public static class Prompt
    {
        public static void ShowAlert(String caption, String dialogText)
        {
            WebBrowser browser = new WebBrowser();
            browser.Dock = DockStyle.Fill;
            Form form = new Form();
            form.Width = 250;
            form.Height = 250;
            form.Text = caption;
            form.FormBorderStyle = FormBorderStyle.None;
            form.StartPosition = FormStartPosition.CenterParent;

            form.Controls.Add(browser);

            string html = CoreShared2013.SharedResources.GetConnectingHTML();

            browser.DocumentText = html;

            form.ShowDialog(new WindowWrapper(Process.GetCurrentProcess().MainWindowHandle));    
            form.Dispose();
        }
    }
}
