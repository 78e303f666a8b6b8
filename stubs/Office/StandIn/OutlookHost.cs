// Stand-in for Outlook (not the real one): a folder of mails shown in one explorer, inspectors that
// read or compose a mail, attachments that copy files, .msg files, and sending, with plain behaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OfficeStandIn
{
    public partial class VstoFactory : Microsoft.Office.Tools.Outlook.Factory
    {
    }

    /// <summary>
    /// The application: the folder's mails, its explorer, the open inspectors (the last one is the
    /// topmost), the sent mails, and the active window (the explorer or an inspector).
    /// </summary>
    public class OutlookApplication : Outlook.Application, NameSpace, IRibbonContextHost
    {
        private readonly ExplorerList _explorers = new ExplorerList();
        private readonly InspectorList _inspectors = new InspectorList();

        public OutlookApplication()
        {
            Explorer = new OutlookExplorer(this);
            _explorers.Items.Add(Explorer);
            ActiveWindow = Explorer;
        }

        public readonly List<MailItem> Folder = new List<MailItem>();
        public readonly List<MailItem> SentMails = new List<MailItem>();

        public OutlookExplorer Explorer { get; private set; }
        public List<OutlookInspector> OpenInspectors { get { return _inspectors.Items; } }
        public object ActiveWindow { get; internal set; }

        public Explorers Explorers { get { return _explorers; } }
        public Inspectors Inspectors { get { return _inspectors; } }
        public NameSpace Session { get { return this; } }
        /// <summary>
        /// The version is a fixed string here, unlike Outlook, which reports the version actually
        /// installed.
        /// </summary>
        public string Version { get { return "16.0.0.0"; } }

        public dynamic CreateItem(OlItemType ItemType)
        {
            // ItemType is ignored and a new unsent mail is always returned, unlike Outlook, which
            // creates an item of the requested type.
            return new MailItem(this, "", false);
        }

        public Outlook.Explorer ActiveExplorer() { return Explorer; }

        public Outlook.Inspector ActiveInspector() { return OpenInspectors.LastOrDefault(); }

        public dynamic OpenSharedItem(string Path)
        {
            // Only the text layout that MailItem.SaveAs writes is understood, and any other text
            // becomes the body, unlike Outlook, which reads real .msg, .ics and .vcf files.
            return MailItem.Read(this, Path);
        }

        /// <summary>
        /// A mail arriving in the folder, with copies of the given files attached.
        /// </summary>
        public MailItem Receive(string subject, params string[] files)
        {
            var mail = new MailItem(this, subject, true);
            foreach (var file in files)
                mail.Attachments.Add(file);
            Folder.Add(mail);
            return mail;
        }

        /// <summary>
        /// The window a ribbon belongs to; for the attachment menu the attachments selected in the
        /// active window, for the other context menus the explorer's selection.
        /// </summary>
        public object RibbonContext(string ribbonId, string contextMenu)
        {
            if (contextMenu == "ContextMenuAttachments")
                return ActiveWindow is OutlookInspector ? ((OutlookInspector)ActiveWindow).AttachmentSelection : Explorer.AttachmentSelection;
            if (contextMenu != null)
                return Explorer.Selection;
            switch (ribbonId)
            {
                case "Microsoft.Outlook.Mail.Read":
                    return OpenInspectors.LastOrDefault(i => i.Item.Sent);
                case "Microsoft.Outlook.Mail.Compose":
                    return OpenInspectors.LastOrDefault(i => !i.Item.Sent);
            }
            return Explorer;
        }

        internal void Display(MailItem item)
        {
            var inspector = OpenInspectors.FirstOrDefault(i => i.Item == item);
            if (inspector == null)
            {
                inspector = new OutlookInspector(this, item);
                _inspectors.Opened(inspector);
            }
            inspector.SetActive();
        }

        internal void Activated(OutlookInspector inspector)
        {
            OpenInspectors.Remove(inspector);
            OpenInspectors.Add(inspector);
            ActiveWindow = inspector;
        }

        internal void Closed(OutlookInspector inspector)
        {
            OpenInspectors.Remove(inspector);
            if (ActiveWindow == inspector)
                ActiveWindow = (object)OpenInspectors.LastOrDefault() ?? Explorer;
        }

        /// <summary>
        /// The user opening another explorer window on the folder.
        /// </summary>
        public OutlookExplorer OpenExplorer()
        {
            var explorer = new OutlookExplorer(this);
            _explorers.Opened(explorer);
            explorer.SetActive();
            return explorer;
        }

        internal void Closed(OutlookExplorer explorer)
        {
            _explorers.Items.Remove(explorer);
            if (ActiveWindow == explorer)
                ActiveWindow = (object)OpenInspectors.LastOrDefault() ?? _explorers.Items.FirstOrDefault();
        }

        internal void Sent(MailItem item)
        {
            SentMails.Add(item);
            var inspector = OpenInspectors.FirstOrDefault(i => i.Item == item);
            if (inspector != null)
                inspector.CloseWindow();
        }

        private class ExplorerList : Explorers
        {
            public readonly List<OutlookExplorer> Items = new List<OutlookExplorer>();
            public int Count { get { return Items.Count; } }
            public IEnumerator GetEnumerator() { return Items.ToArray().GetEnumerator(); }

            public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

            public void Opened(OutlookExplorer explorer)
            {
                Items.Add(explorer);
                Events.Raise("NewExplorer", NewExplorer, explorer);
            }
        }

        private class InspectorList : Inspectors
        {
            public readonly List<OutlookInspector> Items = new List<OutlookInspector>();
            public int Count { get { return Items.Count; } }
            public IEnumerator GetEnumerator() { return Items.ToArray().GetEnumerator(); }
            public event InspectorsEvents_NewInspectorEventHandler NewInspector;

            public void Opened(OutlookInspector inspector)
            {
                Items.Add(inspector);
                Events.Raise("NewInspector", NewInspector, inspector);
            }
        }
    }

    /// <summary>
    /// Raises an event to each handler apart, as Office does to each connected add-in: what one
    /// throws is logged and the others still run. Arguments passed by reference come back in args.
    /// </summary>
    static class Events
    {
        public static void Raise(string name, Delegate handlers, params object[] args)
        {
            if (handlers == null)
                return;
            foreach (var handler in handlers.GetInvocationList())
            {
                try { handler.DynamicInvoke(args); }
                catch (System.Exception e) { HostLog.Error(name, e); }
            }
        }
    }

    /// <summary>
    /// The explorer on the folder: its selected mails and, in the reading pane of the first one,
    /// its selected attachments.
    /// </summary>
    public class OutlookExplorer : Outlook.Explorer, ExplorerEvents_Event
    {
        private readonly OutlookApplication _application;

        public OutlookExplorer(OutlookApplication application)
        {
            _application = application;
            CurrentFolder = new MailFolder(application);
        }

        public ItemSelection Selection { get; } = new ItemSelection();
        public AttachmentList.Selected AttachmentSelection { get; } = new AttachmentList.Selected();
        public dynamic CurrentView { get; } = new TableView();
        public MAPIFolder CurrentFolder { get; private set; }
        /// <summary>
        /// This is always null here, unlike Outlook, which returns the item being answered in the
        /// reading pane while an inline response is open.
        /// </summary>
        public dynamic ActiveInlineResponse { get { return null; } }

        Outlook.Selection _Explorer.Selection { get { return Selection; } }
        Outlook.AttachmentSelection _Explorer.AttachmentSelection { get { return AttachmentSelection; } }

        public event ExplorerEvents_ActivateEventHandler Activate;
        public event ExplorerEvents_SelectionChangeEventHandler SelectionChange;
        public event ExplorerEvents_10_AttachmentSelectionChangeEventHandler AttachmentSelectionChange;
        public event ExplorerEvents_CloseEventHandler Close;

        // The stand-in's explorer stays on its one folder, and replies open in inspectors.
#pragma warning disable 67
        public event ExplorerEvents_FolderSwitchEventHandler FolderSwitch;
        public event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;
        public event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;
#pragma warning restore 67

        public void SetActive()
        {
            _application.ActiveWindow = this;
            Events.Raise("Explorer.Activate", Activate);
        }

        public void Select(IEnumerable<object> items)
        {
            SetActive();
            Selection.Items.Clear();
            Selection.Items.AddRange(items);
            AttachmentSelection.Items.Clear();
            Events.Raise("Explorer.SelectionChange", SelectionChange);
        }

        /// <summary>
        /// The user closing the window: Close is raised, then it is no longer among the explorers.
        /// </summary>
        public void CloseWindow()
        {
            Events.Raise("Explorer.Close", Close);
            _application.Closed(this);
        }

        /// <summary>
        /// Selects attachments of the mail in the reading pane (the first one selected) by name.
        /// </summary>
        public void SelectAttachments(IEnumerable<string> names)
        {
            var mail = Selection.Items.FirstOrDefault() as MailItem;
            AttachmentSelection.Items.Clear();
            if (mail != null)
                AttachmentSelection.Items.AddRange(mail.Attachments.Named(names));
            Events.Raise("Explorer.AttachmentSelectionChange", AttachmentSelectionChange);
        }
    }

    /// <summary>
    /// A window on one mail: the read window of a received mail, the compose window of an unsent one.
    /// </summary>
    public class OutlookInspector : Outlook.Inspector, InspectorEvents_Event
    {
        private readonly OutlookApplication _application;

        public OutlookInspector(OutlookApplication application, MailItem item)
        {
            _application = application;
            Item = item;
        }

        public MailItem Item { get; private set; }
        public dynamic CurrentItem { get { return Item; } }
        public AttachmentList.Selected AttachmentSelection { get; } = new AttachmentList.Selected();

        Outlook.AttachmentSelection _Inspector.AttachmentSelection { get { return AttachmentSelection; } }

        public event InspectorEvents_ActivateEventHandler Activate;
        public event InspectorEvents_CloseEventHandler Close;
        public event InspectorEvents_10_AttachmentSelectionChangeEventHandler AttachmentSelectionChange;

        public void SetActive()
        {
            _application.Activated(this);
            Events.Raise("Inspector.Activate", Activate);
        }

        public void SelectAttachments(IEnumerable<string> names)
        {
            AttachmentSelection.Items.Clear();
            AttachmentSelection.Items.AddRange(Item.Attachments.Named(names));
            Events.Raise("Inspector.AttachmentSelectionChange", AttachmentSelectionChange);
        }

        /// <summary>
        /// Closing asks the mail first (its Close event may cancel), then the window closes.
        /// </summary>
        public bool CloseWindow()
        {
            if (Item.Closing())
                return false;
            _application.Closed(this);
            Events.Raise("Inspector.Close", Close);
            return true;
        }
    }

    /// <summary>
    /// The selected items: mails, or any other item of the folder's views (a calendar item).
    /// </summary>
    public class ItemSelection : Outlook.Selection
    {
        public readonly List<object> Items = new List<object>();
        public int Count { get { return Items.Count; } }
        public IEnumerator GetEnumerator() { return Items.ToArray().GetEnumerator(); }
    }

    public class TableView : View
    {
        /// <summary>
        /// The view type is fixed at table, unlike Outlook, where it follows the view the explorer
        /// currently shows.
        /// </summary>
        public OlViewType ViewType { get { return OlViewType.olTableView; } }
    }

    public class MailFolder : Folder, Items
    {
        private readonly OutlookApplication _application;

        public MailFolder(OutlookApplication application)
        {
            _application = application;
        }

        public Items Items { get { return this; } }
        public IEnumerator GetEnumerator() { return _application.Folder.ToArray().GetEnumerator(); }
    }

    /// <summary>
    /// A mail. Saved as .msg it is a text file: "Subject:" and "Attachment: name base64" lines, an
    /// empty line, then the HTML body; a file without those lines opens as a mail with that body.
    /// </summary>
    public class MailItem : Outlook.MailItem
    {
        private readonly OutlookApplication _application;

        public MailItem(OutlookApplication application, string subject, bool sent)
        {
            _application = application;
            Subject = subject;
            Sent = sent;
            HTMLBody = "";
            Attachments = new AttachmentList(this);
        }

        public AttachmentList Attachments { get; private set; }
        public string HTMLBody { get; set; }
        public string Subject { get; set; }
        public string MessageClass { get; set; } = "IPM.Note";
        public bool Sent { get; private set; }
        public PropertyAccessor PropertyAccessor { get; } = new Properties();

        Outlook.Attachments _MailItem.Attachments { get { return Attachments; } }

        public event ItemEvents_10_SendEventHandler Send;
        public event ItemEvents_10_CloseEventHandler Close;
        public event ItemEvents_10_BeforeAttachmentReadEventHandler BeforeAttachmentRead;
        public event ItemEvents_10_AttachmentRemoveEventHandler AttachmentRemove;

        public void SaveAs(string Path, object Type = null)
        {
            // Type is ignored and the same text layout is always written, unlike Outlook, which
            // writes the format named by the OlSaveAsType value, such as .msg, .txt or .html.
            var text = new StringBuilder("Subject: " + Subject + "\n");
            foreach (MailAttachment attachment in Attachments)
                text.Append("Attachment: " + attachment.FileName + " " + Convert.ToBase64String(attachment.Content) + "\n");
            File.WriteAllText(Path, text + "\n" + HTMLBody);
        }

        public static MailItem Read(OutlookApplication application, string path)
        {
            var text = File.ReadAllText(path).Replace("\r\n", "\n");
            var mail = new MailItem(application, "", true);
            if (!text.StartsWith("Subject: "))
            {
                mail.HTMLBody = text;
                return mail;
            }
            int end = text.IndexOf("\n\n");
            foreach (var line in text.Substring(0, end).Split('\n'))
            {
                if (line.StartsWith("Subject: "))
                    mail.Subject = line.Substring(9);
                else if (line.StartsWith("Attachment: "))
                {
                    int space = line.LastIndexOf(' ');
                    mail.Attachments.Added(line.Substring(12, space - 12), Convert.FromBase64String(line.Substring(space + 1)), OlAttachmentType.olByValue, null);
                }
            }
            mail.HTMLBody = text.Substring(end + 2);
            return mail;
        }

        public void Display(object Modal = null)
        {
            _application.Display(this);
        }

        public Outlook.MailItem Reply()
        {
            return new MailItem(_application, "RE: " + Subject, false) { HTMLBody = "<hr/>" + HTMLBody };
        }

        public Outlook.MailItem Forward()
        {
            var forward = new MailItem(_application, "FW: " + Subject, false) { HTMLBody = "<hr/>" + HTMLBody };
            foreach (MailAttachment attachment in Attachments)
                forward.Attachments.Added(attachment.FileName, attachment.Content, attachment.Type, attachment.DisplayName);
            return forward;
        }

        /// <summary>
        /// The Send event may cancel; otherwise the mail is sent and its window closes.
        /// </summary>
        public bool SendMail()
        {
            var args = new object[] { false };
            Events.Raise("MailItem.Send", Send, args);
            if ((bool)args[0])
                return false;
            Sent = true;
            _application.Sent(this);
            return true;
        }

        /// <summary>
        /// The user opening an attachment: the BeforeAttachmentRead event may cancel it.
        /// </summary>
        public bool ReadAttachment(Outlook.Attachment attachment)
        {
            var args = new object[] { attachment, false };
            Events.Raise("MailItem.BeforeAttachmentRead", BeforeAttachmentRead, args);
            return !(bool)args[1];
        }

        internal bool Closing()
        {
            var args = new object[] { false };
            Events.Raise("MailItem.Close", Close, args);
            return (bool)args[0];
        }

        internal void Removed(MailAttachment attachment)
        {
            Events.Raise("MailItem.AttachmentRemove", AttachmentRemove, attachment);
        }
    }

    /// <summary>
    /// A mail's attachments, in order; Index is 1-based, and Add copies the file's content.
    /// </summary>
    public class AttachmentList : Attachments
    {
        private readonly MailItem _item;
        public readonly List<MailAttachment> Items = new List<MailAttachment>();

        public AttachmentList(MailItem item)
        {
            _item = item;
        }

        public int Count { get { return Items.Count; } }

        public Attachment this[object Index]
        {
            get { return Index is string ? Items.First(a => a.FileName == (string)Index) : Items[(int)Index - 1]; }
        }

        public Attachment Add(object Source, object Type = null, object Position = null, object DisplayName = null)
        {
            var path = (string)Source;
            // Every attachment type is stored as a copy of the file's bytes, unlike Outlook, which
            // adds a shortcut rather than a copy for olByReference.
            return Added(Path.GetFileName(path), File.ReadAllBytes(path), Type is OlAttachmentType ? (OlAttachmentType)Type : OlAttachmentType.olByValue, DisplayName as string, Position as int?);
        }

        /// <summary>
        /// An index outside 1 to Count gives an ArgumentOutOfRangeException from the list here,
        /// while Outlook reports a bad index as a COMException.
        /// </summary>
        public void Remove(int Index)
        {
            var attachment = Items[Index - 1];
            Items.RemoveAt(Index - 1);
            _item.Removed(attachment);
        }

        public IEnumerator GetEnumerator() { return Items.ToArray().GetEnumerator(); }

        internal MailAttachment Added(string fileName, byte[] content, OlAttachmentType type, string displayName, int? position = null)
        {
            var attachment = new MailAttachment(this, fileName, content, type, displayName);
            // Position is treated as a 1-based place in the attachment list, and anything outside
            // 1 to Count appends. Outlook instead treats Position as a character position in a
            // Rich Text body. For example, a position of 1 with two attachments already present
            // puts the new attachment first here.
            if (position >= 1 && position <= Items.Count)
                Items.Insert(position.Value - 1, attachment);
            else
                Items.Add(attachment);
            return attachment;
        }

        internal IEnumerable<MailAttachment> Named(IEnumerable<string> names)
        {
            return Items.Where(a => names.Contains(a.FileName));
        }

        public class Selected : AttachmentSelection
        {
            public readonly List<MailAttachment> Items = new List<MailAttachment>();
            public int Count { get { return Items.Count; } }
            public IEnumerator GetEnumerator() { return Items.ToArray().GetEnumerator(); }
        }
    }

    public class MailAttachment : Attachment
    {
        private readonly AttachmentList _list;

        public MailAttachment(AttachmentList list, string fileName, byte[] content, OlAttachmentType type, string displayName)
        {
            _list = list;
            FileName = fileName;
            Content = content;
            Type = type;
            DisplayName = displayName ?? fileName;
        }

        public string FileName { get; private set; }
        public string DisplayName { get; private set; }
        public byte[] Content { get; private set; }
        public OlAttachmentType Type { get; private set; }
        public int Index { get { return _list.Items.IndexOf(this) + 1; } }
        public int Size { get { return Content.Length; } }
        public PropertyAccessor PropertyAccessor { get; } = new Properties();

        public void SaveAsFile(string Path)
        {
            File.WriteAllBytes(Path, Content);
        }
    }

    /// <summary>
    /// Named properties of an item or attachment; reading one never set throws, as Outlook does.
    /// </summary>
    public class Properties : PropertyAccessor
    {
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public dynamic GetProperty(string SchemaName)
        {
            object value;
            if (!Values.TryGetValue(SchemaName, out value))
                throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.");
            return value;
        }

        public void SetProperty(string SchemaName, object Value)
        {
            // Any name and value are stored, unlike Outlook, which rejects schema names it cannot
            // parse and properties that are read-only.
            Values[SchemaName] = Value;
        }
    }
}
