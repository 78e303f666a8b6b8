using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CoreShared2013.BrowserUI;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIn;
using MailItem = OfficeStandIn.MailItem;

namespace OfficeHost
{
    /// <summary>
    /// Outlook's commands: mail &lt;subject&gt; [files...], select &lt;n...&gt;, read &lt;n&gt;,
    /// compose, attach &lt;path&gt;, selectatt &lt;name...&gt;, send, openatt &lt;name&gt;,
    /// removeatt &lt;name&gt;, dialog [n | button], explorer, close, pane &lt;method&gt; [args...].
    /// Mails are numbered from 1 in the folder; attach, send and the attachment commands work on the
    /// topmost inspector, close on the active window, pane on the active explorer's pane.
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
                    // a name may hold spaces ("Core Links.ocl"): the whole argument is a name too
                    words = words.Concat(new[] { argument }).ToArray();
                    if (_application.ActiveWindow == inspector)
                        inspector.SelectAttachments(words);
                    else
                        _application.Explorer.SelectAttachments(words);
                    return "selected attachments " + argument;
                case "send":
                    // sending may show a dialog (the upload page), so it runs as a click does
                    SynchronizationContext.Current.Post(s => Console.WriteLine(inspector.Item.SendMail() ? "sent " + inspector.Item.Subject : "send cancelled"), null);
                    return "sending";
                case "openatt":
                    var opened = inspector.Item.Attachments[argument];
                    SynchronizationContext.Current.Post(s => Console.WriteLine((inspector.Item.ReadAttachment(opened) ? "opened " : "not opened ") + argument), null);
                    return "opening " + argument;
                case "removeatt":
                    inspector.Item.Attachments.Remove(inspector.Item.Attachments[argument].Index);
                    return "removed " + argument;
                case "dialog":
                    return Dialog(argument);
                case "explorer":
                    _application.OpenExplorer();
                    return "explorer " + _application.Explorers.Count;
                case "close":
                    var explorer = _application.ActiveWindow as OutlookExplorer;
                    if (explorer != null)
                    {
                        explorer.CloseWindow();
                        return "closed the explorer";
                    }
                    return inspector.CloseWindow() ? "closed " + inspector.Item.Subject : "close cancelled";
                case "pane":
                    return Pane(words[0], words.Skip(1).ToArray());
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
                text.AppendLine("    properties: " + AttachmentProperties(inspector.Item));
            }
            foreach (var mail in _application.SentMails)
            {
                text.AppendLine("sent " + Describe(mail) + " body: " + mail.HTMLBody);
                text.AppendLine("    properties: " + AttachmentProperties(mail));
            }
            foreach (var page in System.Windows.Forms.Application.OpenForms.OfType<GenericBrowserHost>())
                text.AppendLine("page " + page.URI);
            return text.ToString();
        }

        /// <summary>
        /// The properties an add-in set on attachments (tag, content id), by the schema name's end.
        /// </summary>
        static string AttachmentProperties(MailItem mail)
        {
            return string.Join(", ", mail.Attachments.Items.SelectMany(a => ((Properties)a.PropertyAccessor).Values
                .Select(p => a.FileName + " " + p.Key.Substring(p.Key.LastIndexOf('/') + 1) + "=" + p.Value)));
        }

        /// <summary>
        /// The user in the open dialog that is no page (the links editor): without argument its
        /// list and buttons, with a number that list item selected, else the button so labelled clicked.
        /// </summary>
        static string Dialog(string argument)
        {
            var dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && !(f is CoreShared2013.BrowserUI.BrowserWindow));
            if (dialog == null)
                return "no dialog open";
            var list = dialog.Controls.OfType<ListBox>().FirstOrDefault();
            var buttons = dialog.Controls.OfType<Button>();
            int item;
            if (int.TryParse(argument, out item))
            {
                list.ClearSelected();
                list.SetSelected(item - 1, true);
            }
            else if (argument != "")
                buttons.First(b => b.Text == argument).PerformClick();
            var text = new StringBuilder(dialog.Text + ":");
            if (list != null)
                for (int i = 0; i < list.Items.Count; i++)
                    text.Append((list.GetSelected(i) ? " *" : " ") + (i + 1) + " " + list.GetItemText(list.Items[i]));
            return text + " [" + string.Join("] [", buttons.Select(b => b.Text)) + "]";
        }

        /// <summary>
        /// The page in the explorer's pane, whose script Mono's WebBrowser cannot run: calls its
        /// window.external.&lt;method&gt; (the pane's LandingPageCallback) with the words as
        /// arguments, as the script would; a callback it is given prints what it is called with.
        /// </summary>
        string Pane(string method, string[] args)
        {
            var addIn = AddInType.Assembly.GetType("CoreOutlook.Globals").GetProperty("ThisAddIn", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var panes = (TaskPanes)addIn.GetType().GetField("CustomTaskPanes", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(addIn);
            var pane = panes.Cast<TaskPane>().Last(p => p.Window == (_application.ActiveWindow as OutlookExplorer ?? _application.Explorer));
            var bridge = (PageBridge)pane.Control.GetType().GetField("_coreLandingPageBridge", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(pane.Control);
            var call = bridge.ObjectForScripting.GetType().GetMethod(method);
            var values = call.GetParameters().Select((p, i) => i < args.Length ? args[i] : (object)new Action<object>(r => Console.WriteLine("pane " + method + " called back " + r)));
            var result = call.Invoke(bridge.ObjectForScripting, values.ToArray());
            return "pane " + method + (result != null ? " returned " + result : "");
        }

        static string Describe(MailItem mail)
        {
            return "\"" + mail.Subject + "\" [" + string.Join(", ", mail.Attachments.Items.Select(a => a.DisplayName == a.FileName ? a.FileName : a.FileName + " (" + a.DisplayName + ")")) + "]";
        }
    }
}
