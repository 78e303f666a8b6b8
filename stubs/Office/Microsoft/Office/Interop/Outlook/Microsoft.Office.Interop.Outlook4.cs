// Stand-in for the Office interop assemblies (not the real Office): the types the add-ins call, with their shapes.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// The GUID and name match the Outlook type library.
    /// </summary>
    public delegate void ApplicationEvents_QuitEventHandler();

    /// <summary>
    /// This stub declares only six Attachment members, unlike Outlook's Attachment, which also has
    /// DisplayName, Delete and others.
    /// </summary>
    [Guid("00063007-0000-0000-C000-000000000046")]
    public interface Attachment
    {
        string FileName
        {
            [DispId(14084)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        int Index
        {
            [DispId(91)]
            get;
        }

        OlAttachmentType Type
        {
            [DispId(14085)]
            get;
        }

        [DispId(104)]
        void SaveAsFile([In] [MarshalAs(UnmanagedType.BStr)] string Path);

        PropertyAccessor PropertyAccessor
        {
            [DispId(64253)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        int Size
        {
            [DispId(64489)]
            get;
        }
    }

    /// <summary>
    /// Only Count, the indexer, Add and Remove are declared here, whereas Outlook's Attachments
    /// also exposes Application, Parent and Session.
    /// </summary>
    [Guid("0006303C-0000-0000-C000-000000000046")]
    public interface Attachments : System.Collections.IEnumerable
    {
        int Count
        {
            [DispId(80)]
            get;
        }

        Attachment this[[In] [MarshalAs(UnmanagedType.Struct)] object Index]
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(101)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Attachment Add([In] [MarshalAs(UnmanagedType.Struct)] object Source, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Type, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Position, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object DisplayName);

        [DispId(84)]
        void Remove([In] int Index);
    }

    public delegate void ExplorerEvents_10_AttachmentSelectionChangeEventHandler();

    public delegate void ExplorerEvents_10_InlineResponseCloseEventHandler();

    public delegate void ExplorerEvents_10_InlineResponseEventHandler([MarshalAs(UnmanagedType.IDispatch)] object Item);

    public delegate void ExplorerEvents_ActivateEventHandler();

    public delegate void ExplorerEvents_CloseEventHandler();

    public delegate void ExplorerEvents_FolderSwitchEventHandler();

    public delegate void ExplorerEvents_SelectionChangeEventHandler();

    public delegate void ExplorersEvents_NewExplorerEventHandler([In] [MarshalAs(UnmanagedType.Interface)] Explorer Explorer);

    public delegate void InspectorEvents_10_AttachmentSelectionChangeEventHandler();

    public delegate void InspectorEvents_ActivateEventHandler();

    public delegate void InspectorEvents_CloseEventHandler();

    public delegate void InspectorsEvents_NewInspectorEventHandler([In] [MarshalAs(UnmanagedType.Interface)] Inspector Inspector);

    public delegate void ItemEvents_10_AttachmentRemoveEventHandler([In] [MarshalAs(UnmanagedType.Interface)] Attachment Attachment);

    public delegate void ItemEvents_10_BeforeAttachmentReadEventHandler([In] [MarshalAs(UnmanagedType.Interface)] Attachment Attachment, [In] [Out] ref bool Cancel);

    public delegate void ItemEvents_10_CloseEventHandler([In] [Out] ref bool Cancel);

    public delegate void ItemEvents_10_SendEventHandler([In] [Out] ref bool Cancel);

    public delegate void ItemsEvents_ItemAddEventHandler([In] [MarshalAs(UnmanagedType.IDispatch)] object Item);

    /// <summary>
    /// Only Items is declared here, while Outlook's MAPIFolder also exposes Name, Folders and many
    /// other members.
    /// </summary>
    [Guid("00063006-0000-0000-C000-000000000046")]
    public interface MAPIFolder
    {
        Items Items
        {
            [DispId(12544)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    public enum OlAttachmentType
    {
        olByValue = 1,
        olByReference = 4,
        olEmbeddeditem = 5,
        olOLE = 6,
    }

    public enum OlSaveAsType
    {
        olTXT = 0,
        olRTF = 1,
        olTemplate = 2,
        olMSG = 3,
        olDoc = 4,
        olHTML = 5,
        olVCard = 6,
        olVCal = 7,
        olICal = 8,
        olMSGUnicode = 9,
        olMHTML = 10,
    }

    public enum OlUserPropertyType
    {
        olOutlookInternal = 0,
        olText = 1,
        olNumber = 3,
        olDateTime = 5,
        olYesNo = 6,
        olDuration = 7,
        olKeywords = 11,
        olPercent = 12,
        olCurrency = 14,
        olFormula = 18,
        olCombination = 19,
        olInteger = 20,
        olEnumeration = 21,
        olSmartFrom = 22,
    }

    public enum OlViewType
    {
        olTableView = 0,
        olCardView = 1,
        olCalendarView = 2,
        olIconView = 3,
        olTimelineView = 4,
        olBusinessCardView = 5,
        olDailyTaskListView = 6,
        olPeopleView = 7,
    }

    public enum OlWindowState
    {
        olMaximized = 0,
        olMinimized = 1,
        olNormalWindow = 2,
    }

    /// <summary>
    /// DefaultMember names Item, but this stub declares no Item member, so a Selection cannot be
    /// indexed here, unlike Outlook, whose Selection has Item(Index).
    /// </summary>
    [Guid("00063087-0000-0000-C000-000000000046")]
    [System.Reflection.DefaultMember("Item")]
    public interface Selection : System.Collections.IEnumerable
    {
        int Count
        {
            [DispId(80)]
            get;
        }
    }

    /// <summary>
    /// There is no Count or Remove in this stub, unlike Outlook's UserProperties, which has both.
    /// </summary>
    [Guid("0006303D-0000-0000-C000-000000000046")]
    public interface UserProperties : System.Collections.IEnumerable
    {
        UserProperty this[[In] [MarshalAs(UnmanagedType.Struct)] object Index]
        {
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(102)]
        [return: MarshalAs(UnmanagedType.Interface)]
        UserProperty Add([In] [MarshalAs(UnmanagedType.BStr)] string Name, [In] OlUserPropertyType Type, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object AddToFolderFields, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object DisplayFormat);

        [DispId(103)]
        [return: MarshalAs(UnmanagedType.Interface)]
        UserProperty Find([In] [MarshalAs(UnmanagedType.BStr)] string Name, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object Custom);
    }
}

namespace Microsoft.Office.Core {
    
    
    /// <summary>
    /// Only Id and Context are declared here, whereas the Office IRibbonControl also exposes Tag.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("000C0395-0000-0000-C000-000000000046")]
    public interface IRibbonControl {
        
        /// <summary>
        /// Id (Id)
        /// </summary>
        string Id {
            [System.Runtime.InteropServices.DispIdAttribute(1)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        /// Context (Off_ContextMenuBase)
        /// </summary>
        object Context {
            [System.Runtime.InteropServices.DispIdAttribute(2)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }
    }

}
