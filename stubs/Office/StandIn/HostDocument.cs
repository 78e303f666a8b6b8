// Stand-in for the Office host (not the real Office): a document is the file it was opened from
// (a new one is empty and has no path); Save and SaveAs write it; its window is a real hidden form.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace OfficeStandIn
{
    public class HostDocument
    {
        private readonly Action<HostDocument> _saved;

        public HostDocument(string fullName, byte[] content, Action<HostDocument> saved)
        {
            FullName = fullName;
            Content = content;
            _saved = saved;
            Window = new Form { ShowInTaskbar = false, Text = Name };
            Window.CreateControl();
        }

        /// <summary>
        /// The file the document came from, or its untitled name; Windows and Unix separators
        /// both count, as paths reach here in both forms.
        /// </summary>
        public string FullName { get; private set; }

        public bool IsNew { get { return Path.Length == 0; } }

        public string Name { get { return FullName.Substring(FullName.LastIndexOfAny(new[] { '\\', '/' }) + 1); } }

        public string Path
        {
            get
            {
                int sep = FullName.LastIndexOfAny(new[] { '\\', '/' });
                return sep < 0 ? string.Empty : FullName.Substring(0, sep);
            }
        }

        public byte[] Content { get; private set; }

        public Form Window { get; private set; }

        public int Hwnd { get { return Window.Handle.ToInt32(); } }

        public readonly List<string> Pictures = new List<string>();

        public void Save()
        {
            if (IsNew)
                throw new InvalidOperationException(FullName + " has no file yet: use SaveAs");
            _saved(this);
            File.WriteAllBytes(FullName, Content);
        }

        /// <summary>
        /// A name without extension gets the host's default one, as Office does.
        /// </summary>
        public void SaveAs(string fileName, string defaultExtension)
        {
            if (System.IO.Path.GetExtension(fileName).Length == 0)
                fileName += defaultExtension;
            FullName = fileName;
            Window.Text = Name;
            Save();
        }

        public void CloseWindow()
        {
            Window.Dispose();
        }

        public static byte[] Read(string fileName)
        {
            return File.ReadAllBytes(fileName);
        }
    }

    public partial class RecentFile
    {
        private readonly List<RecentFile> _list;

        public RecentFile(List<RecentFile> list, string fullName)
        {
            _list = list;
            Path = fullName;
        }

        public string Name { get { return Path.Substring(Path.LastIndexOfAny(new[] { '\\', '/' }) + 1); } }

        public string Path { get; private set; }

        public void Delete()
        {
            _list.Remove(this);
        }
    }
}
