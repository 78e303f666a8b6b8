// Stand-in for the Office interop assemblies (not the real Office): the Excel types the add-in calls, with their shapes.
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public interface Application
    {
        Workbooks Workbooks { get; }
        Workbook ActiveWorkbook { get; }
        Window ActiveWindow { get; }
        Windows Windows { get; }
        CommandBars CommandBars { get; }
        RecentFiles RecentFiles { get; }

        event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        event AppEvents_WindowActivateEventHandler WindowActivate;
    }

    public interface Workbooks : IEnumerable
    {
        int Count { get; }
        Workbook Open(string Filename, [Optional] object UpdateLinks, [Optional] object ReadOnly, [Optional] object Format, [Optional] object Password, [Optional] object WriteResPassword, [Optional] object IgnoreReadOnlyRecommended, [Optional] object Origin, [Optional] object Delimiter, [Optional] object Editable, [Optional] object Notify, [Optional] object Converter, [Optional] object AddToMru, [Optional] object Local, [Optional] object CorruptLoad);
        Workbook Add([Optional] object Template);
    }

    public interface Workbook
    {
        string Name { get; }
        string FullName { get; }
        string Path { get; }
        bool IsInplace { get; }
        dynamic ActiveSheet { get; }
        void Save();
        /// <summary>
        /// Takes only Filename here, while Excel's Workbook.SaveAs also has optional FileFormat,
        /// Password, AccessMode and further parameters, so code that passes any of those does not
        /// compile against this stub.
        /// </summary>
        void SaveAs([Optional] object Filename);
        void Close([Optional] object SaveChanges, [Optional] object Filename, [Optional] object RouteWorkbook);
    }

    public interface Worksheet
    {
        Shapes Shapes { get; }
    }

    public interface Shapes : IEnumerable
    {
        int Count { get; }
        Shape AddPicture(string Filename, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width, float Height);
    }

    public interface Shape
    {
        string Name { get; }
    }

    public interface Window
    {
        int Hwnd { get; }
    }

    public interface Windows : IEnumerable
    {
        int Count { get; }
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

    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);

    public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);

    public delegate void AppEvents_WindowActivateEventHandler(Workbook Wb, Window Wn);
}
