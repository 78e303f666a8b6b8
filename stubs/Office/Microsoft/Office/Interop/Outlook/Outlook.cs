// Stand-in for the Office interop assemblies (not the real Office): the Outlook types the add-in calls, with their shapes.
// As with embedded interop types, members the type library gives as VARIANT are dynamic.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface _Application
    {
        Explorers Explorers { get; }
        Inspectors Inspectors { get; }
        NameSpace Session { get; }
        string Version { get; }
        dynamic CreateItem(OlItemType ItemType);
        Explorer ActiveExplorer();
        Inspector ActiveInspector();
    }

    public interface Application : _Application
    {
    }

    public interface _NameSpace
    {
        /// <summary>
        /// Opens a .msg file as an item that is in no folder.
        /// </summary>
        dynamic OpenSharedItem(string Path);
    }

    public interface NameSpace : _NameSpace
    {
    }

    public interface _Explorers : System.Collections.IEnumerable
    {
        int Count { get; }
    }

    public interface ExplorersEvents_Event
    {
        event ExplorersEvents_NewExplorerEventHandler NewExplorer;
    }

    public interface Explorers : _Explorers, ExplorersEvents_Event
    {
    }

    public interface _Inspectors : System.Collections.IEnumerable
    {
        int Count { get; }
    }

    public interface InspectorsEvents_Event
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public interface Inspectors : _Inspectors, InspectorsEvents_Event
    {
    }

    public interface _Explorer
    {
        Selection Selection { get; }
        AttachmentSelection AttachmentSelection { get; }
        dynamic CurrentView { get; }
        MAPIFolder CurrentFolder { get; }

        /// <summary>
        /// The reply or forward being written in the reading pane, or null.
        /// </summary>
        dynamic ActiveInlineResponse { get; }
    }

    /// <summary>
    /// The explorer's older source interface; Outlook raises both on every explorer.
    /// </summary>
    public interface ExplorerEvents_Event
    {
        event ExplorerEvents_ActivateEventHandler Activate;
        event ExplorerEvents_FolderSwitchEventHandler FolderSwitch;
        event ExplorerEvents_SelectionChangeEventHandler SelectionChange;
        event ExplorerEvents_CloseEventHandler Close;
    }

    public interface ExplorerEvents_10_Event
    {
        event ExplorerEvents_10_AttachmentSelectionChangeEventHandler AttachmentSelectionChange;
        event ExplorerEvents_10_InlineResponseEventHandler InlineResponse;
        event ExplorerEvents_10_InlineResponseCloseEventHandler InlineResponseClose;
    }

    public interface Explorer : _Explorer, ExplorerEvents_10_Event
    {
    }

    public interface _Inspector
    {
        dynamic CurrentItem { get; }
        AttachmentSelection AttachmentSelection { get; }
    }

    public interface InspectorEvents_Event
    {
        event InspectorEvents_ActivateEventHandler Activate;
        event InspectorEvents_CloseEventHandler Close;
    }

    public interface InspectorEvents_10_Event
    {
        event InspectorEvents_10_AttachmentSelectionChangeEventHandler AttachmentSelectionChange;
    }

    public interface Inspector : _Inspector, InspectorEvents_10_Event
    {
    }

    public interface _MailItem
    {
        Attachments Attachments { get; }
        string HTMLBody { get; set; }
        string Subject { get; set; }
        string MessageClass { get; }
        bool Sent { get; }
        PropertyAccessor PropertyAccessor { get; }

        void SaveAs(string Path, [Optional] object Type);
        void Display([Optional] object Modal);
        MailItem Reply();
        MailItem Forward();
    }

    public interface ItemEvents_10_Event
    {
        event ItemEvents_10_SendEventHandler Send;
        event ItemEvents_10_CloseEventHandler Close;
        event ItemEvents_10_BeforeAttachmentReadEventHandler BeforeAttachmentRead;
        event ItemEvents_10_AttachmentRemoveEventHandler AttachmentRemove;
    }

    public interface MailItem : _MailItem, ItemEvents_10_Event
    {
    }

    public interface AppointmentItem
    {
        /// <summary>
        /// Null until the item is saved.
        /// </summary>
        string EntryID { get; }
    }

    public interface DocumentItem
    {
        dynamic Parent { get; }
    }

    public interface Folder : MAPIFolder
    {
    }

    public interface View
    {
        OlViewType ViewType { get; }
    }

    public interface AttachmentSelection : System.Collections.IEnumerable
    {
        int Count { get; }
    }

    public interface Items : System.Collections.IEnumerable
    {
    }

    public interface UserProperty
    {
    }

    public interface PropertyAccessor
    {
        /// <summary>
        /// Throws when the item has no such property.
        /// </summary>
        dynamic GetProperty(string SchemaName);
        void SetProperty(string SchemaName, object Value);
    }

    public enum OlItemType
    {
        olMailItem = 0,
    }

    public enum OlObjectClass
    {
        olMail = 43,
    }
}

// stdole, the OLE Automation types the Office interop assemblies come with.
namespace stdole
{
    [System.Runtime.InteropServices.Guid("7BF80981-BF32-101A-8BBB-00AA00300CAB")]
    public interface IPictureDisp
    {
    }
}
