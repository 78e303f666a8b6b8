// Stand-in for the Office interop assemblies (not the real Office): the Word types the add-in calls, with their shapes.
// Word's optional "ref object" parameters are plain object parameters here.
using System.Collections;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public interface Application
    {
        Documents Documents { get; }
        Document ActiveDocument { get; }
        Window ActiveWindow { get; }
        Windows Windows { get; }
        CommandBars CommandBars { get; }
        RecentFiles RecentFiles { get; }

        event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
    }

    public interface Documents
    {
        int Count { get; }
        Document Open(object FileName);
        Document Add();
    }

    public interface Document
    {
        string FullName { get; }
        string Path { get; }
        void Save();
        void SaveAs2(object FileName);
        void Close();
    }

    public interface Windows
    {
        int Count { get; }
    }

    public interface Window
    {
        int Hwnd { get; }
        void SetFocus();
    }

    public interface RecentFiles : IEnumerable
    {
        int Count { get; }
    }

    public interface RecentFile
    {
        string Path { get; }
        void Delete();
    }

    public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);
}
