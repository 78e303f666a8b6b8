// The start: does the Office host's part (stand-in application, VSTO loader, ribbon) for one
// add-in and reads the user's commands on standard input, printing what the host would show.
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using CoreShared2013.BrowserUI;
using OfficeStandIn;

namespace OfficeHost
{
    /// <summary>
    /// One host program: its stand-in application, the add-in it loads, and its own commands.
    /// </summary>
    interface IHost
    {
        /// <summary>
        /// The add-in class the loader instantiates.
        /// </summary>
        Type AddInType { get; }
        object Application { get; }
        /// <summary>
        /// One ribbon is fetched from the loader per id, once at start.
        /// </summary>
        string[] RibbonIds { get; }

        /// <summary>
        /// The Context Office hands to a clicked control's callback (a window, for Outlook).
        /// </summary>
        object Context(string controlId);

        /// <summary>
        /// Runs one of the host's own commands on the UI thread; null when it has no such command.
        /// </summary>
        string Command(string command, string argument);

        /// <summary>
        /// The text the state command prints.
        /// </summary>
        string State();
    }

    static class Program
    {
        /// <summary>
        /// Matching is case-sensitive; any other name gives null, which Main answers with the usage
        /// text.
        /// </summary>
        static IHost CreateHost(string name)
        {
            switch (name)
            {
                case "PowerPoint": return new PowerPointHost();
                case "Excel": return new ExcelHost();
                case "Word": return new WordHost();
                case "Outlook": return new OutlookHost();
            }
            return null;
        }

        [STAThread]
        static int Main(string[] args)
        {
            // Host, loader and ribbon work all runs on this UI thread through Invoke or Post,
            // while Main's thread only reads standard input.
            var ui = new UiThread();
            var host = args.Length > 0 ? ui.Invoke(() => CreateHost(args[0])) : null;
            if (host == null)
            {
                Console.Error.WriteLine("usage: OfficeHost <PowerPoint|Excel|Word|Outlook>");
                // Exit code 2 marks a missing or unknown host name.
                return 2;
            }
            var loader = ui.Invoke(() => new AddInLoader(host.AddInType, host.Application));
            var ribbons = ui.Invoke(() => Array.ConvertAll(host.RibbonIds, loader.GetRibbon));
            Console.WriteLine(args[0] + " started with " + loader.AddIn.GetType().FullName);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Splits at the first space only: "click Core Tab" gives the command "click" and
                // the argument "Core Tab".
                var words = line.Trim().Split(new[] { ' ' }, 2);
                var argument = words.Length > 1 ? words[1].Trim() : "";
                try
                {
                    switch (words[0])
                    {
                        case "ribbon":
                            foreach (var ribbon in ribbons)
                                Console.Write(ui.Invoke(() => ShowRibbon(ribbon)));
                            break;
                        case "click":
                            // The first ribbon that contains the control receives the click.
                            var clicked = Array.Find(ribbons, r => r.Find(argument) != null);
                            if (clicked == null)
                                Console.WriteLine("no control " + argument);
                            else
                            {
                                // Post rather than Invoke: a click may open a modal dialog, and
                                // waiting for it would stop later commands such as page from being
                                // read.
                                ui.Post(() => clicked.Click(argument, host.Context(argument)));
                                Console.WriteLine("clicked " + argument);
                            }
                            break;
                        case "state":
                            Console.Write(ui.Invoke(() => host.State()));
                            break;
                        case "page":
                            Console.WriteLine(ui.Invoke(() => Page(argument)));
                            break;
                        case "quit":
                            // Shutdown runs before the UI thread is disposed. At end of input, the
                            // loop exits and the shutdown below runs without disposing it.
                            ui.Invoke(() => loader.Shutdown());
                            ui.Dispose();
                            return 0;
                        case "":
                            break;
                        default:
                            // Command returns null for any name the host does not handle.
                            Console.WriteLine(ui.Invoke(() => host.Command(words[0], argument)) ?? "unknown command: " + words[0]);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // A failing command is logged, and the loop goes on with the next line.
                    HostLog.Error(words[0], e);
                }
            }
            ui.Invoke(() => loader.Shutdown());
            return 0;
        }

        /// <summary>
        /// The page's part, which Mono's WebBrowser cannot run: calls window.external.&lt;method&gt;
        /// of the open dialog with the text argument, as the page's script would.
        /// </summary>
        static string Page(string argument)
        {
            // The first word is the method name; the rest is passed as one string argument.
            var words = argument.Split(new[] { ' ' }, 2);
            object external = null;
            // Every open form is scanned, and the last browser window or browser host found
            // supplies the object.
            foreach (Form form in System.Windows.Forms.Application.OpenForms)
            {
                if (form is BrowserWindow)
                    external = ((BrowserWindow)form).GetPageBridge<PageBridge>().ObjectForScripting;
                else if (form is GenericBrowserHost)
                    external = ((GenericBrowserHost)form).Browser.ObjectForScripting;
            }
            if (external == null)
                return "no page open";
            var method = external.GetType().GetMethod(words[0]);
            // A method with no parameters gets no arguments; otherwise one string is passed, empty
            // when none was typed.
            var result = method.Invoke(external, method.GetParameters().Length == 0 ? null : new object[] { words.Length > 1 ? words[1] : "" });
            return "page " + words[0] + (result != null ? " returned " + result : "");
        }

        static string ShowRibbon(Ribbon ribbon)
        {
            var text = new StringBuilder("[" + ribbon.RibbonId + "]" + Environment.NewLine);
            foreach (XElement control in ribbon.Controls)
            {
                // A control with neither id nor idMso prints with an empty id.
                string id = (string)control.Attribute("id") ?? (string)control.Attribute("idMso");
                text.Append(id + " (" + control.Name.LocalName + ")");
                foreach (var property in new[] { "label", "screenTip", "helperText", "title" })
                {
                    var value = ribbon.Get(id, property);
                    if (value != null)
                        text.Append(" " + property + "=\"" + value + "\"");
                }
                if (control.Attribute("getImage") != null)
                    text.Append(" image=" + (ribbon.Get(id, "image") != null ? "yes" : "none"));
                // An absent enabled or visible value prints as true, the ribbon default.
                text.Append(" enabled=" + (ribbon.Get(id, "enabled") ?? "true"));
                text.Append(" visible=" + (ribbon.Get(id, "visible") ?? "true"));
                // Pressed is shown only for controls that declare getPressed.
                if (control.Attribute("getPressed") != null)
                    text.Append(" pressed=" + ribbon.Get(id, "pressed"));
                text.AppendLine();
            }
            return text.ToString();
        }
    }
}
