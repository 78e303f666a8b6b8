using System;
using System.Linq;
using System.Text;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIn;
using MailItem = OfficeStandIn.MailItem;

namespace OfficeHost
{
    /// <summary>
    /// Outlook's commands: mail &lt;subject&gt; [files...], select &lt;n...&gt;, read &lt;n&gt;,
    /// compose, attach &lt;path&gt;, selectatt &lt;name...&gt;, send. Mails are numbered from 1
    /// in the folder; attach and send work on the topmost inspector.
    /// </summary>
    class OutlookHost : IHost
    {
        private readonly OutlookApplication _application = new OutlookApplication();

        public Type AddInType { get { return typeof(CoreOutlook.ThisAddIn); } }
        public object Application { get { return _application; } }
        public string[] RibbonIds { get { return new[] { "Microsoft.Outlook.Explorer", "Microsoft.Outlook.Mail.Read", "Microsoft.Outlook.Mail.Compose" }; } }

        /// <summary>
        /// A click happens in the active window; a context menu's control gets what was
        /// right-clicked: the attachments selected there, or the explorer's mails.
        /// </summary>
        public object Context(string controlId)
        {
            if (controlId.StartsWith("ContextMenuAttachments"))
                return _application.RibbonContext(null, "ContextMenuAttachments");
            if (controlId.StartsWith("ContextMenu"))
                return _application.Explorer.Selection;
            return _application.ActiveWindow;
        }

        public string Command(string command, string argument)
        {
            var words = argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var inspector = _application.OpenInspectors.LastOrDefault();
            switch (command)
            {
                case "mail":
                    var mail = _application.Receive(words[0], words.Skip(1).ToArray());
                    return "mail " + _application.Folder.Count + ": " + mail.Subject;
                case "select":
                    _application.Explorer.Select(words.Select(n => _application.Folder[int.Parse(n) - 1]));
                    return "selected " + argument;
                case "read":
                    _application.Folder[int.Parse(argument) - 1].Display();
                    return "reading " + _application.Folder[int.Parse(argument) - 1].Subject;
                case "compose":
                    ((MailItem)_application.CreateItem(OlItemType.olMailItem)).Display();
                    return "composing";
                case "attach":
                    inspector.Item.Attachments.Add(argument);
                    return "attached " + argument;
                case "selectatt":
                    if (_application.ActiveWindow == inspector)
                        inspector.SelectAttachments(words);
                    else
                        _application.Explorer.SelectAttachments(words);
                    return "selected attachments " + argument;
                case "send":
                    return inspector.Item.SendMail() ? "sent " + inspector.Item.Subject : "send cancelled";
            }
            return null;
        }

        public string State()
        {
            var text = new StringBuilder("folder:" + Environment.NewLine);
            for (int i = 0; i < _application.Folder.Count; i++)
            {
                var mail = _application.Folder[i];
                text.AppendLine((_application.Explorer.Selection.Items.Contains(mail) ? "* " : "  ") + (i + 1) + " " + Describe(mail));
            }
            text.AppendLine("attachments selected: " + string.Join(", ", _application.Explorer.AttachmentSelection.Items.Select(a => a.FileName)));
            foreach (var inspector in _application.OpenInspectors)
            {
                text.AppendLine((inspector == _application.ActiveWindow ? "* " : "  ") + (inspector.Item.Sent ? "read " : "compose ") + Describe(inspector.Item));
                text.AppendLine("    attachments selected: " + string.Join(", ", inspector.AttachmentSelection.Items.Select(a => a.FileName)));
                text.AppendLine("    body: " + inspector.Item.HTMLBody);
            }
            foreach (var mail in _application.SentMails)
                text.AppendLine("sent " + Describe(mail) + " body: " + mail.HTMLBody);
            return text.ToString();
        }

        static string Describe(MailItem mail)
        {
            return "\"" + mail.Subject + "\" [" + string.Join(", ", mail.Attachments.Items.Select(a => a.DisplayName == a.FileName ? a.FileName : a.FileName + " (" + a.DisplayName + ")")) + "]";
        }
    }
}
