// Stand-in for PowerPoint (not the real one): the application and its presentations with plain behaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

namespace OfficeStandIn
{
    public partial class RecentFile : Microsoft.Office.Interop.PowerPoint.RecentFile
    {
    }

    public partial class RecentList : RecentFiles
    {
    }

    /// <summary>
    /// The recently used files, enumerated as a snapshot so that Delete may run inside a loop.
    /// </summary>
    public partial class RecentList
    {
        public readonly List<RecentFile> Files = new List<RecentFile>();

        public int Count { get { return Files.Count; } }

        public void Opened(string fullName)
        {
            Files.RemoveAll(r => r.Path == fullName);
            Files.Insert(0, new RecentFile(Files, fullName));
        }

        public IEnumerator GetEnumerator() { return Files.ToArray().GetEnumerator(); }
    }

    public class PowerPointApplication : Microsoft.Office.Interop.PowerPoint.Application, CommandBars
    {
        private readonly PresentationList _presentations = new PresentationList();
        private readonly RecentList _recent = new RecentList();
        private int _untitled;

        public PowerPointApplication()
        {
            _presentations.Application = this;
        }

        public event EApplication_PresentationOpenEventHandler PresentationOpen;
        public event EApplication_PresentationSaveEventHandler PresentationSave;
        public event EApplication_WindowActivateEventHandler WindowActivate;

        public Presentations Presentations { get { return _presentations; } }
        public DocumentWindows Windows { get { return _presentations; } }
        public CommandBars CommandBars { get { return this; } }
        public RecentFiles RecentFiles { get { return _recent; } }
        /// <summary>
        /// The version string here is fixed, whereas PowerPoint reports the version of the
        /// installed application.
        /// </summary>
        public string Version { get { return "15.0"; } }

        public PowerPointPresentation Active { get; private set; }

        public IList<PowerPointPresentation> All { get { return _presentations.Items; } }

        public Presentation ActivePresentation
        {
            get
            {
                // With nothing open, this throws InvalidOperationException, whereas PowerPoint
                // raises a COMException.
                if (Active == null)
                    throw new InvalidOperationException("no presentation is open");
                return Active;
            }
        }

        public DocumentWindow ActiveWindow
        {
            get
            {
                if (Active == null)
                    throw new InvalidOperationException("no window is open");
                return Active;
            }
        }

        public void Activate(PowerPointPresentation presentation)
        {
            Active = presentation;
            WindowActivate?.Invoke(presentation, presentation);
        }

        /// <summary>
        /// Save and inserting a picture are enabled while a presentation is open.
        /// </summary>
        public bool GetEnabledMso(string idMso)
        {
            // Only these two ids are ever enabled here, whereas PowerPoint answers with the actual
            // state of any built-in control.
            switch (idMso)
            {
                case "FileSave":
                case "PictureInsertFromFile":
                    return Active != null;
            }
            return false;
        }

        internal PowerPointPresentation Opened(string fileName)
        {
            var presentation = new PowerPointPresentation(this, fileName, HostDocument.Read(fileName));
            _recent.Opened(fileName);
            _presentations.Items.Add(presentation);
            PresentationOpen?.Invoke(presentation);
            Activate(presentation);
            return presentation;
        }

        internal PowerPointPresentation Created()
        {
            var presentation = new PowerPointPresentation(this, "Presentation" + (++_untitled), new byte[0]);
            _presentations.Items.Add(presentation);
            Activate(presentation);
            return presentation;
        }

        internal void Saving(PowerPointPresentation presentation)
        {
            PresentationSave?.Invoke(presentation);
        }

        internal void Closed(PowerPointPresentation presentation)
        {
            _presentations.Items.Remove(presentation);
            if (Active == presentation)
                Active = _presentations.Items.LastOrDefault();
        }

        private class PresentationList : Presentations, DocumentWindows
        {
            public PowerPointApplication Application;
            public readonly List<PowerPointPresentation> Items = new List<PowerPointPresentation>();

            public int Count { get { return Items.Count; } }

            /// <summary>
            /// ReadOnly, Untitled and WithWindow are ignored here, whereas PowerPoint honours them.
            /// </summary>
            public Presentation Open(string FileName, MsoTriState ReadOnly = MsoTriState.msoFalse, MsoTriState Untitled = MsoTriState.msoFalse, MsoTriState WithWindow = MsoTriState.msoTrue)
            {
                return Application.Opened(FileName);
            }

            public Presentation Add(MsoTriState WithWindow = MsoTriState.msoTrue)
            {
                return Application.Created();
            }

            public IEnumerator GetEnumerator() { return Items.ToArray().GetEnumerator(); }
        }
    }

    /// <summary>
    /// A presentation with its one window (a real hidden form) and one slide; pictures added to
    /// the slide or the slide master are recorded.
    /// </summary>
    public class PowerPointPresentation : HostDocument, Presentation, DocumentWindow, Pane, Selection, Slides
    {
        private readonly PowerPointApplication _application;

        public PowerPointPresentation(PowerPointApplication application, string fullName, byte[] content)
            : base(fullName, content, d => application.Saving((PowerPointPresentation)d))
        {
            _application = application;
            SlideShapes = new PictureShapes(this, "slide");
            MasterShapes = new PictureShapes(this, "master");
            ViewType = PpViewType.ppViewNormal;
        }

        public PictureShapes SlideShapes { get; private set; }
        public PictureShapes MasterShapes { get; private set; }

        public PpViewType ViewType { get; set; }

        public Master SlideMaster { get { return MasterShapes; } }
        public Slides Slides { get { return this; } }
        public Selection Selection { get { return this; } }
        public Presentation Presentation { get { return this; } }
        public int HWND { get { return Hwnd; } }
        public Pane ActivePane { get { return this; } }
        public SlideRange SlideRange { get { return SlideShapes; } }
        /// <summary>
        /// There is always one slide here, whereas PowerPoint counts the presentation's slides.
        /// </summary>
        public int Count { get { return 1; } }

        /// <summary>
        /// FileFormat and EmbedTrueTypeFonts are ignored here, whereas PowerPoint saves in the
        /// format requested.
        /// </summary>
        public void SaveAs(string FileName, PpSaveAsFileType FileFormat = PpSaveAsFileType.ppSaveAsDefault, MsoTriState EmbedTrueTypeFonts = MsoTriState.msoTriStateMixed)
        {
            SaveAs(FileName, ".pptx");
        }

        public void Close()
        {
            _application.Closed(this);
            CloseWindow();
        }

        public IEnumerator GetEnumerator() { return new[] { SlideShapes }.GetEnumerator(); }
    }

    public class PictureShapes : Shapes, Slide, SlideRange, Master
    {
        private readonly HostDocument _document;
        private readonly string _where;
        private readonly List<PictureShape> _shapes = new List<PictureShape>();

        public PictureShapes(HostDocument document, string where)
        {
            _document = document;
            _where = where;
        }

        public Shapes Shapes { get { return this; } }
        public int Count { get { return _shapes.Count; } }

        /// <summary>
        /// LinkToFile, Width and Height are ignored here, and a missing file throws
        /// FileNotFoundException, whereas PowerPoint links and sizes the picture as asked and
        /// reports a missing file with a COMException.
        /// </summary>
        public Shape AddPicture(string FileName, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width = -1, float Height = -1)
        {
            if (!System.IO.File.Exists(FileName))
                throw new System.IO.FileNotFoundException("no picture at " + FileName);
            var shape = new PictureShape("Picture " + (_shapes.Count + 1), FileName);
            _shapes.Add(shape);
            _document.Pictures.Add(_where + ": " + FileName);
            return shape;
        }

        public IEnumerator GetEnumerator() { return _shapes.ToArray().GetEnumerator(); }
    }

    public class PictureShape : Shape
    {
        public PictureShape(string name, string fileName)
        {
            Name = name;
            FileName = fileName;
        }

        public string Name { get; private set; }
        public string FileName { get; private set; }
        public bool Selected { get; private set; }

        public void Select(MsoTriState Replace = MsoTriState.msoTrue)
        {
            Selected = true;
        }
    }
}
