/*
 * Launches the tray application by handing a protocol string to Process.Start, which resolves its
 * registered handler.
 */
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Forms;

namespace CoreOutlook
{
    class TrayApp
    {

        /* start CORE Tray App */
        public static void start()
        {
            string startupString = "nimbus:";

            Process.Start(startupString);
        }
    }
}
