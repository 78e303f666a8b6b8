// Stand-in for Excel (not the real one): the application and its workbooks with plain behaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Tools;

namespace OfficeStandIn
{
    public partial class RecentFile : Microsoft.Office.Interop.Excel.RecentFile
    {
    }

    public partial class RecentList : Microsoft.Office.Interop.Excel.RecentFiles
    {
    }

    public partial class VstoFactory : Microsoft.Office.Tools.Excel.ApplicationFactory
    {
        public SmartTagCollection CreateSmartTagCollection(IServiceProvider serviceProvider, object hostItemProvider, string primaryCookie, string identifier, object containerComponent)
        {
            return new SmartTags();
        }
    }

    public class SmartTags : List<object>, SmartTagCollection
    {
        public void BeginInit() { }

        public void EndInit() { }

        public void Dispose() { Clear(); }
    }

    public class ExcelApplication : Microsoft.Office.Interop.Excel.Application, CommandBars
    {
        private readonly WorkbookList _workbooks = new WorkbookList();
        private readonly RecentList _recent = new RecentList();
        private int _untitled;

        public ExcelApplication()
        {
            _workbooks.Application = this;
        }

        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;
        public event AppEvents_WindowActivateEventHandler WindowActivate;

        public Workbooks Workbooks { get { return _workbooks; } }
        public Windows Windows { get { return _workbooks; } }
        public CommandBars CommandBars { get { return this; } }
        public RecentFiles RecentFiles { get { return _recent; } }

        public ExcelWorkbook Active { get; private set; }

        public IList<ExcelWorkbook> All { get { return _workbooks.Items; } }

        /// <summary>
        /// Null while no workbook is open, as in Excel.
        /// </summary>
        public Workbook ActiveWorkbook { get { return Active; } }

        public Window ActiveWindow { get { return Active; } }

        public void Activate(ExcelWorkbook workbook)
        {
            Active = workbook;
            WindowActivate?.Invoke(workbook, workbook);
        }

        /// <summary>
        /// Save and inserting a picture are enabled while a workbook is open.
        /// </summary>
        public bool GetEnabledMso(string idMso)
        {
            // Only these two control ids can report enabled here, and every other id reports
            // disabled, unlike Excel, which reports the actual state of each built-in control.
            switch (idMso)
            {
                case "FileSave":
                case "PictureInsertFromFile":
                    return Active != null;
            }
            return false;
        }

        /// <summary>
        /// A workbook embedded in another document, opened for editing in place.
        /// </summary>
        public Workbook OpenInplace(string fileName)
        {
            return Opened(fileName, true);
        }

        internal ExcelWorkbook Opened(string fileName, bool inplace)
        {
            var workbook = new ExcelWorkbook(this, fileName, HostDocument.Read(fileName), inplace);
            _recent.Opened(fileName);
            _workbooks.Items.Add(workbook);
            WorkbookOpen?.Invoke(workbook);
            Activate(workbook);
            return workbook;
        }

        internal ExcelWorkbook Created()
        {
            var workbook = new ExcelWorkbook(this, "Book" + (++_untitled), new byte[0], false);
            _workbooks.Items.Add(workbook);
            Activate(workbook);
            return workbook;
        }

        /// <summary>
        /// A saved workbook goes to the top of the recently used files.
        /// </summary>
        internal void Saving(ExcelWorkbook workbook)
        {
            bool cancel = false;
            // The Cancel a handler sets is not read, so the save always goes ahead, unlike Excel,
            // which skips the save when a WorkbookBeforeSave handler sets Cancel to true.
            WorkbookBeforeSave?.Invoke(workbook, false, ref cancel);
            _recent.Opened(workbook.FullName);
        }

        internal void Closed(ExcelWorkbook workbook)
        {
            _workbooks.Items.Remove(workbook);
            if (Active == workbook)
                Active = _workbooks.Items.LastOrDefault();
        }

        private class WorkbookList : Workbooks, Windows
        {
            public ExcelApplication Application;
            public readonly List<ExcelWorkbook> Items = new List<ExcelWorkbook>();

            public int Count { get { return Items.Count; } }

            /// <summary>
            /// Every argument but Filename is ignored, so ReadOnly, Password, UpdateLinks and the
            /// other options have no effect, unlike Excel, which applies them.
            /// </summary>
            public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
            {
                return Application.Opened(Filename, false);
            }

            /// <summary>
            /// Template is ignored and the new workbook is always empty, unlike Excel, which bases
            /// the new workbook on the given template or file.
            /// </summary>
            public Workbook Add(object Template)
            {
                return Application.Created();
            }

            public IEnumerator GetEnumerator() { return Items.ToArray().GetEnumerator(); }
        }
    }

    /// <summary>
    /// A workbook with its one window (a real hidden form) and one sheet; pictures added to the
    /// sheet are recorded with their place and size.
    /// </summary>
    public class ExcelWorkbook : HostDocument, Workbook, Window, Worksheet, Shapes
    {
        private readonly ExcelApplication _application;
        private readonly List<ExcelPicture> _shapes = new List<ExcelPicture>();

        public ExcelWorkbook(ExcelApplication application, string fullName, byte[] content, bool inplace)
            : base(fullName, content, d => application.Saving((ExcelWorkbook)d))
        {
            _application = application;
            IsInplace = inplace;
        }

        public bool IsInplace { get; private set; }

        public dynamic ActiveSheet { get { return this; } }

        public Shapes Shapes { get { return this; } }

        public int Count { get { return _shapes.Count; } }

        public void SaveAs(object Filename)
        {
            SaveAs((string)Filename, ".xlsx");
        }

        /// <summary>
        /// SaveChanges and Filename are ignored and nothing is written, unlike Excel, which saves
        /// first when SaveChanges is true.
        /// </summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            _application.Closed(this);
            CloseWindow();
        }

        public Shape AddPicture(string Filename, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width, float Height)
        {
            // A missing picture file gives a FileNotFoundException here, while Excel reports the
            // failure as a COMException; LinkToFile and SaveWithDocument are ignored.
            if (!System.IO.File.Exists(Filename))
                throw new System.IO.FileNotFoundException("no picture at " + Filename);
            var shape = new ExcelPicture("Picture " + (_shapes.Count + 1));
            _shapes.Add(shape);
            Pictures.Add("Sheet1: " + Filename + " at " + Left + "," + Top + " " + Width + "x" + Height);
            return shape;
        }

        public IEnumerator GetEnumerator() { return _shapes.ToArray().GetEnumerator(); }
    }

    public class ExcelPicture : Shape
    {
        public ExcelPicture(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
