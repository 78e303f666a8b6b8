/*
 * Launches a companion executable from the parent of the executing assembly's folder, passing the
 * UI language's two-letter code. TrayStarted turns any launch exception into a logged error, a
 * message box and a false result. StartPromptThread shows a launch alert on a separate STA thread
 * and returns that thread to the caller.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CoreShared2013.Properties;

namespace CoreShared2013
{
    public static class TrayApp
    {
        public static bool TrayStarted()
        {
            var returnvalue = false;
            try
            {
                StartTrayApp();
                returnvalue = true;
            }
            catch (Exception ex)
            {
                Logger.Error("Unable to Launch the Tray Application", ex);
                MessageBox.Show(Resources.StartError);
            }
            return returnvalue;
        }

        public static void StartTrayApp()
        {
            // CodeBase is turned into a local path, so an assembly in C:\App\bin resolves to the
            // named exe in C:\App.
            var trayexe = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath), @"..", @"AlraViaCore.exe"));
            using (var process = new Process
            {
                StartInfo =
                {
                    FileName = trayexe,
                    CreateNoWindow = true,
                    Arguments = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName
                }
            })
                process.Start();
        }

        public static Thread StartPromptThread()
        {
            var thread = new Thread(ShowPrompt);
            // Windows Forms dialogs need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();

            return thread;
        }

        public static void ShowPrompt()
        {
            var text = Resources.LaunchMsg;
            Prompt.ShowAlert(Resources.ProductName, text);
        }
    }
}
