using System;
using System.Text;
using OfficeStandIn;

namespace OfficeHost
{
    /// <summary>
    /// Excel's commands: open &lt;path&gt;, new.
    /// </summary>
    class ExcelHost : IHost
    {
        private readonly ExcelApplication _application = new ExcelApplication();

        public Type AddInType { get { return typeof(CoreExcel2013.ThisAddIn); } }
        public object Application { get { return _application; } }
        public string[] RibbonIds { get { return new[] { "Microsoft.Excel.Workbook" }; } }

        public object Context(string controlId)
        {
            return null;
        }

        public string Command(string command, string argument)
        {
            switch (command)
            {
                case "open":
                    _application.Workbooks.Open(argument);
                    return "opened " + argument;
                case "new":
                    // The reply names the workbook Add just created.
                    return "new workbook " + _application.Workbooks.Add().Name;
            }
            // Null tells Program this is no Excel command, which it reports as unknown.
            return null;
        }

        public string State()
        {
            var text = new StringBuilder();
            foreach (var workbook in _application.All)
            {
                text.AppendLine((workbook == _application.Active ? "* " : "  ") + workbook.FullName);
                foreach (var picture in workbook.Pictures)
                    text.AppendLine("    picture " + picture);
            }
            // Checked after the loop so that an empty application still prints a line.
            if (_application.All.Count == 0)
                text.AppendLine("no workbook open");
            foreach (RecentFile recent in _application.RecentFiles)
                text.AppendLine("  recent " + recent.Path);
            return text.ToString();
        }
    }
}
