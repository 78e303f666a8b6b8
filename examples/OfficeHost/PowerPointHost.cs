using System;
using System.Text;
using Microsoft.Office.Interop.PowerPoint;
using OfficeStandIn;

namespace OfficeHost
{
    /// <summary>
    /// PowerPoint's commands: open &lt;path&gt;, new, view &lt;normal|master&gt;.
    /// </summary>
    class PowerPointHost : IHost
    {
        private readonly PowerPointApplication _application = new PowerPointApplication();

        public Type AddInType { get { return typeof(CorePowerPoint2013.ThisAddIn); } }
        public object Application { get { return _application; } }
        public string[] RibbonIds { get { return new[] { "Microsoft.PowerPoint.Presentation" }; } }

        public object Context(string controlId)
        {
            return null;
        }

        public string Command(string command, string argument)
        {
            switch (command)
            {
                case "open":
                    _application.Presentations.Open(argument);
                    return "opened " + argument;
                case "new":
                    return "new presentation " + _application.Presentations.Add().Name;
                case "view":
                    // Any argument other than "master" selects normal view; for example, "view
                    // slides" sets ppViewNormal. The reply reads ViewType back from the
                    // presentation.
                    _application.Active.ViewType = argument == "master" ? PpViewType.ppViewSlideMaster : PpViewType.ppViewNormal;
                    return "view " + _application.Active.ViewType;
            }
            // Null tells Program this is no PowerPoint command, which it reports as unknown.
            return null;
        }

        public string State()
        {
            var text = new StringBuilder();
            foreach (var presentation in _application.All)
            {
                text.AppendLine((presentation == _application.Active ? "* " : "  ") + presentation.FullName);
                foreach (var picture in presentation.Pictures)
                    text.AppendLine("    picture " + picture);
            }
            // Checked after the loop so that an empty application still prints a line.
            if (_application.All.Count == 0)
                text.AppendLine("no presentation open");
            return text.ToString();
        }
    }
}
