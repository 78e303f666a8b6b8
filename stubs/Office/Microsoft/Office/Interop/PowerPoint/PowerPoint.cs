// Stand-in for the Office interop assemblies (not the real Office): the PowerPoint types the add-in calls, with their shapes.
using System.Collections;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public interface Application
    {
        Presentations Presentations { get; }
        Presentation ActivePresentation { get; }
        DocumentWindow ActiveWindow { get; }
        DocumentWindows Windows { get; }
        CommandBars CommandBars { get; }
        RecentFiles RecentFiles { get; }
        string Version { get; }

        event EApplication_PresentationOpenEventHandler PresentationOpen;
        event EApplication_PresentationSaveEventHandler PresentationSave;
        event EApplication_WindowActivateEventHandler WindowActivate;
    }

    public interface Presentations : IEnumerable
    {
        int Count { get; }
        Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse, MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue);
        Presentation Add(MsoTriState WithWindow = MsoTriState.msoTrue);
    }

    public interface Presentation
    {
        string FullName { get; }
        string Name { get; }
        string Path { get; }
        Master SlideMaster { get; }
        Slides Slides { get; }
        void Save();
        void SaveAs(string FileName, PpSaveAsFileType FileFormat = PpSaveAsFileType.ppSaveAsDefault, MsoTriState EmbedTrueTypeFonts = MsoTriState.msoTriStateMixed);
        void Close();
    }

    public interface DocumentWindows : IEnumerable
    {
        int Count { get; }
    }

    public interface Selection
    {
        SlideRange SlideRange { get; }
    }

    public interface Slides : IEnumerable
    {
        int Count { get; }
    }

    public interface Slide
    {
        Shapes Shapes { get; }
    }

    public interface SlideRange
    {
        Shapes Shapes { get; }
    }

    public interface Master
    {
        Shapes Shapes { get; }
    }

    public interface Shapes : IEnumerable
    {
        int Count { get; }
        Shape AddPicture(string FileName, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width = -1, float Height = -1);
    }

    public interface Shape
    {
        string Name { get; }
        void Select(MsoTriState Replace = MsoTriState.msoTrue);
    }

    public interface RecentFiles : IEnumerable
    {
        int Count { get; }
    }

    public interface RecentFile
    {
        string Name { get; }
        string Path { get; }
        void Delete();
    }

    public enum PpViewType
    {
        ppViewSlide = 1,
        ppViewSlideMaster = 2,
        ppViewNotesPage = 3,
        ppViewHandoutMaster = 4,
        ppViewNotesMaster = 5,
        ppViewOutline = 6,
        ppViewSlideSorter = 7,
        ppViewTitleMaster = 8,
        ppViewNormal = 9
    }

    /// <summary>
    /// Lists only three formats, while PowerPoint's PpSaveAsFileType has many more, such as PDF;
    /// any other format has no named member here.
    /// </summary>
    public enum PpSaveAsFileType
    {
        ppSaveAsPresentation = 1,
        ppSaveAsDefault = 11,
        ppSaveAsOpenXMLPresentation = 24
    }
}
