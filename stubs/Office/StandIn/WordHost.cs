// Stand-in for Word (not the real one): the application and its documents with plain behaviour.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;

namespace OfficeStandIn
{
    public partial class RecentFile : Microsoft.Office.Interop.Word.RecentFile
    {
    }

    public partial class RecentList : Microsoft.Office.Interop.Word.RecentFiles
    {
    }

    public class WordApplication : Microsoft.Office.Interop.Word.Application, CommandBars
    {
        private readonly DocumentList _documents = new DocumentList();
        private readonly RecentList _recent = new RecentList();
        private int _untitled;

        public WordApplication()
        {
            _documents.Application = this;
        }

        public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;

        public Documents Documents { get { return _documents; } }
        public Windows Windows { get { return _documents; } }
        public CommandBars CommandBars { get { return this; } }
        public RecentFiles RecentFiles { get { return _recent; } }

        public WordDocument Active { get; private set; }

        public IList<WordDocument> All { get { return _documents.Items; } }

        public Document ActiveDocument
        {
            get
            {
                // With nothing open, this throws InvalidOperationException, whereas Word raises a
                // COMException.
                if (Active == null)
                    throw new InvalidOperationException("no document is open");
                return Active;
            }
        }

        public Window ActiveWindow
        {
            get
            {
                if (Active == null)
                    throw new InvalidOperationException("no window is open");
                return Active;
            }
        }

        /// <summary>
        /// Save and inserting a picture are enabled while a document is open.
        /// </summary>
        public bool GetEnabledMso(string idMso)
        {
            // Only these two ids are ever enabled here, whereas Word answers with the actual state
            // of any built-in control.
            switch (idMso)
            {
                case "FileSave":
                case "PictureInsertFromFile":
                    return Active != null;
            }
            return false;
        }

        internal WordDocument Opened(string fileName)
        {
            var document = new WordDocument(this, fileName, HostDocument.Read(fileName));
            _recent.Opened(fileName);
            _documents.Items.Add(document);
            Active = document;
            DocumentOpen?.Invoke(document);
            return document;
        }

        internal WordDocument Created()
        {
            var document = new WordDocument(this, "Document" + (++_untitled), new byte[0]);
            _documents.Items.Add(document);
            Active = document;
            return document;
        }

        internal void Closed(WordDocument document)
        {
            _documents.Items.Remove(document);
            if (Active == document)
                Active = _documents.Items.LastOrDefault();
        }

        private class DocumentList : Documents, Windows
        {
            public WordApplication Application;
            public readonly List<WordDocument> Items = new List<WordDocument>();

            public int Count { get { return Items.Count; } }

            public Document Open(object FileName)
            {
                return Application.Opened((string)FileName);
            }

            public Document Add()
            {
                return Application.Created();
            }
        }
    }

    /// <summary>
    /// A document with its one window (a real hidden form).
    /// </summary>
    public class WordDocument : HostDocument, Document, Microsoft.Office.Interop.Word.Window
    {
        private readonly WordApplication _application;

        /// <summary>
        /// The save callback does nothing here, so saving raises no event, whereas Word raises
        /// DocumentBeforeSave.
        /// </summary>
        public WordDocument(WordApplication application, string fullName, byte[] content)
            : base(fullName, content, d => { })
        {
            _application = application;
        }

        public void SaveAs2(object FileName)
        {
            SaveAs((string)FileName, ".docx");
        }

        public void Close()
        {
            _application.Closed(this);
            CloseWindow();
        }

        public void SetFocus()
        {
            Window.Focus();
        }
    }
}
