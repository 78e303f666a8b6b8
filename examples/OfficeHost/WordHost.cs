using System;
using System.Text;
using OfficeStandIn;

namespace OfficeHost
{
    /// <summary>
    /// Word's commands: open &lt;path&gt;, new.
    /// </summary>
    class WordHost : IHost
    {
        private readonly WordApplication _application = new WordApplication();

        public Type AddInType { get { return typeof(CoreWord2013.ThisAddIn); } }
        public object Application { get { return _application; } }
        public string[] RibbonIds { get { return new[] { "Microsoft.Word.Document" }; } }

        public object Context(string controlId)
        {
            return null;
        }

        /// <summary>
        /// Any command other than open or new, including a different case such as Open, returns
        /// null.
        /// </summary>
        public string Command(string command, string argument)
        {
            switch (command)
            {
                case "open":
                    _application.Documents.Open(argument);
                    return "opened " + argument;
                case "new":
                    return "new document " + _application.Documents.Add().FullName;
            }
            return null;
        }

        public string State()
        {
            var text = new StringBuilder();
            // Each open document takes one line, the active one prefixed with "* " and the rest
            // with two spaces so the names line up.
            foreach (var document in _application.All)
                text.AppendLine((document == _application.Active ? "* " : "  ") + document.FullName);
            if (_application.All.Count == 0)
                text.AppendLine("no document open");
            foreach (RecentFile recent in _application.RecentFiles)
                text.AppendLine("  recent " + recent.Path);
            return text.ToString();
        }
    }
}
