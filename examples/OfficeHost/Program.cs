// The start: does the Office host's part (stand-in application, VSTO loader, ribbon) for one
// add-in and reads the user's commands on standard input, printing what the host would show.
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using OfficeStandIn;

namespace OfficeHost
{
    static class Program
    {
        static UiThread _ui;
        static Ribbon _ribbon;

        [STAThread]
        static int Main(string[] args)
        {
            string host = args.Length > 0 ? args[0] : "";
            _ui = new UiThread();
            var powerPoint = host == "PowerPoint" ? new PowerPointApplication() : null;
            if (powerPoint == null)
            {
                Console.Error.WriteLine("usage: OfficeHost PowerPoint");
                return 2;
            }
            var loader = _ui.Invoke(() => new AddInLoader(typeof(CorePowerPoint2013.ThisAddIn), powerPoint));
            _ribbon = _ui.Invoke(() => loader.GetRibbon("Microsoft.PowerPoint.Presentation"));
            Console.WriteLine(host + " started with " + loader.AddIn.GetType().FullName);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(new[] { ' ' }, 2);
                var argument = words.Length > 1 ? words[1].Trim() : "";
                try
                {
                    switch (words[0])
                    {
                        case "ribbon":
                            Console.Write(_ui.Invoke(() => ShowRibbon(_ribbon)));
                            break;
                        case "click":
                            _ui.Post(() => _ribbon.Click(argument));
                            Console.WriteLine("clicked " + argument);
                            break;
                        case "open":
                            _ui.Invoke(() => powerPoint.Presentations.Open(argument));
                            Console.WriteLine("opened " + argument);
                            break;
                        case "new":
                            _ui.Invoke(() => powerPoint.Presentations.Add());
                            Console.WriteLine("new presentation");
                            break;
                        case "view":
                            _ui.Invoke(() => powerPoint.Active.ViewType = argument == "master" ? Microsoft.Office.Interop.PowerPoint.PpViewType.ppViewSlideMaster : Microsoft.Office.Interop.PowerPoint.PpViewType.ppViewNormal);
                            Console.WriteLine("view " + argument);
                            break;
                        case "state":
                            Console.Write(_ui.Invoke(() => ShowState(powerPoint)));
                            break;
                        case "quit":
                            _ui.Invoke(() => loader.Shutdown());
                            _ui.Dispose();
                            return 0;
                        case "":
                            break;
                        default:
                            Console.WriteLine("unknown command: " + words[0]);
                            break;
                    }
                }
                catch (Exception e)
                {
                    HostLog.Error(words[0], e);
                }
            }
            _ui.Invoke(() => loader.Shutdown());
            return 0;
        }

        static string ShowRibbon(Ribbon ribbon)
        {
            var text = new StringBuilder();
            foreach (XElement control in ribbon.Controls)
            {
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
                text.Append(" enabled=" + (ribbon.Get(id, "enabled") ?? "true"));
                text.Append(" visible=" + (ribbon.Get(id, "visible") ?? "true"));
                if (control.Attribute("getPressed") != null)
                    text.Append(" pressed=" + ribbon.Get(id, "pressed"));
                text.AppendLine();
            }
            return text.ToString();
        }

        static string ShowState(PowerPointApplication application)
        {
            var text = new StringBuilder();
            foreach (var presentation in application.All)
            {
                text.AppendLine((presentation == application.Active ? "* " : "  ") + presentation.FullName);
                foreach (var picture in presentation.Pictures)
                    text.AppendLine("    picture " + picture);
            }
            if (application.All.Count == 0)
                text.AppendLine("no presentation open");
            return text.ToString();
        }
    }
}
