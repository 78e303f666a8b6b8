/*
 * Declares shared identifiers and small data holders: enums naming images, icons, strings and
 * target Office applications, structs pairing file paths with names, sizes or flags, and a
 * delegate for asynchronous work that takes no arguments.
 */
using Microsoft.Office.Core;
using System.Drawing;
using System.Windows.Forms;

namespace CoreShared2013
{

    /// <summary>
    /// UNDEFINED comes first, so it has the value zero and is what an unset ImageID field or
    /// default(ImageID) holds.
    /// </summary>
    public enum ImageID
    {
        UNDEFINED,
        Core,
        CoreSmall,
        Open,
        OpenSmall,
        Save,
        SaveSmall,
        Picture,
        Collaborators,
        Tags,
        Comments,
        LoadingSpinner,
        LoadingLabel,
        MetaData,
        Audit,
        Link,
        EditLinks
    }

    public enum IconID
    {
        UNDEFINED,
        Core
    }

    /// <summary>
    /// Members take their values from their position, so inserting one mid-list shifts every later
    /// value and changes any stored or compared numbers.
    /// </summary>
    public enum StringID
    {
        UNDEFINED,
        Core,
        Core_Short,
        Label_Show,
        Label_Hide,
        Label_OpenFromCore,
        Label_SaveToCore,
        Label_OpenFromCoreQAT,
        Label_SaveToCoreQAT,
        Label_InsertFromCore,
        Label_InsertPictureFromCore,
        Label_InsertLinkFromCore,
        Label_Collaborators,
        Label_Tags,
        Label_Comments,
        Label_MetaData,
        Label_EditLinksAttachment,
        ScreenTip_SaveToCore,
        ScreenTip_OpenFromCore,
        ScreenTip_Collaborators,
        ScreenTip_Comments,
        ScreenTip_Tags,
        ScreenTip_MetaData,
        BlackSubjectEmail_Default,
        _NotAvailableContentName,
        SpinnerHTML,
        Connecting,
        UnsupportedBrowserHTML,
        UpdateBrowserVersion,
        PromptForUploadAndLink,
        HelperText_Tags,
        HelperText_Collaborators,
        HelperText_Comments,
        HelperText_MetaData,

        Verb_MoveCopy,
        Verb_Metadata,
        Verb_Tags,
        Verb_Share,
        Verb_Comments,
        Verb_Attach_To_New_Email,
        Verb_Link_In_New_EMail,
        Verb_Reply_To_This_Email,
        Verb_Forward_This_Email, 
        Label_SaveAttachmentToCore
    }

    public struct SimpleFileInfo
    {
        public string FilePath;
        public string FileName;
        public long Size;
    }

    public struct OpenFileInfo
    {
        public string FilePath;
        /// <summary>
        /// Flags is an untyped object, so readers must cast it to whatever type the writer stored.
        /// </summary>
        public object Flags;
    }

    public enum App
    {
        Excel,
        PowerPoint,
        Word
    };

    /// <summary>
    /// Callers invoke it to start the work and await the returned Task&lt;T&gt; for the result.
    /// </summary>
    public delegate System.Threading.Tasks.Task<T> AsyncFunc<T>();
}
