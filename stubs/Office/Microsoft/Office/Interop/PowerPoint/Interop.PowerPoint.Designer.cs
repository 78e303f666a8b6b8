// Stand-in for the Office interop assemblies (not the real Office): the types the add-ins call, with their shapes.
namespace Microsoft.Office.Interop.PowerPoint {
    using System.Reflection;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Represents an open PowerPoint document window.
    /// </summary>
    [Guid("91493457-5A91-11CF-8700-00AA0060263B")]
    [DefaultMember("Caption")]
    public interface DocumentWindow {
        
        /// <summary>
        /// Returns a Selection object that represents the selected text or graphics in the document window -- the active PowerPoint window or the specified PowerPoint window.
        /// </summary>
        Selection Selection {
            [DispId(2003)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Returns a Presentation object that represents the presentation displayed in the document window.
        /// </summary>
        Presentation Presentation {
            [DispId(2005)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        int HWND {
            [DispId(2020)]
            get;
        }
        
        Pane ActivePane {
            [DispId(2021)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
    
    /// <summary>
    /// Represents a pane within a PowerPoint document window.
    /// </summary>
    [Guid("914934CC-5A91-11CF-8700-00AA0060263B")]
    public interface Pane {
        
        /// <summary>
        /// Returns or sets the way a PowerPoint document is displayed in a pane. Can be one of the following constants: ppViewNormal, ppViewSlide, ppViewOutline, ppViewSlideMaster, ppViewTitleMaster, ppViewNotesPage, ppViewHandoutMaster, ppViewNotesMaster, or ppViewSlideSorter. Read/write.
        /// </summary>
        PpViewType ViewType {
            [DispId(2004)]
            get;
        }
    }
    
    /// <summary>
    /// Occurs when a PowerPoint document is saved.
    /// </summary>
    public delegate void EApplication_PresentationSaveEventHandler([In, MarshalAs(UnmanagedType.Interface)] Presentation Pres);
    
    /// <summary>
    /// Occurs when a PowerPoint document is opened.
    /// </summary>
    public delegate void EApplication_PresentationOpenEventHandler([In, MarshalAs(UnmanagedType.Interface)] Presentation Pres);
    
    /// <summary>
    /// Occurs when a window is activated.
    /// </summary>
    public delegate void EApplication_WindowActivateEventHandler([In, MarshalAs(UnmanagedType.Interface)] Presentation Pres, [In, MarshalAs(UnmanagedType.Interface)] DocumentWindow Wn);
}
