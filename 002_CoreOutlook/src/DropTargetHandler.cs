/*
 * Puts this object in place of the OLE drop target already registered on a window and forwards
 * drag callbacks to the target it replaced, and offers helpers that read and write dropped data.
 * The window is found under WndSearchRoot in one of three ways: by a grandparent, parent and
 * target class-name triple plus a match index; by that triple plus a caption on the previous
 * sibling; or by a search that takes any window. The parameterless RegisterDropTarget picks the
 * way from the properties the constructors set, then DoRegisterDropTarget wraps the window's
 * current target, revokes it and registers this object. UnRegisterDropHandler gives the held
 * target back, so it must follow a registration on the same _hWnd. The data helpers turn a raw
 * IDataObject pointer into COM and WinForms data objects to read formats, Unicode text and file
 * lists, and copy dropped Outlook attachments or files into the temp directory.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Remoting.Services;
using System.Text;
using System.Windows.Forms;



using CoreShared2013;
using System.Runtime.Versioning;

namespace CoreOutlook
{
    class DropTargetHandler : Win32.IDropTarget, IDisposable
    {
        /// <summary>
        /// Win32 GetWindow command for the window just before the given one in Z order, used to
        /// reach the previous sibling.
        /// </summary>
        private const int GW_HWNDPREV = 3;

        /// <summary>
        /// The drop target that was on the window before this object; the drag callbacks forward to
        /// it, and null means nothing is registered or it was already handed back.
        /// </summary>
        protected Win32.IDropTarget _OriginalDropTargetInterface;
        /// <summary>
        /// Raw value of the window's drop-target property, read again after registration so
        /// CheckCurrentDropTarget can tell whether something replaced it.
        /// </summary>
        private IntPtr _OriginalDropTargetInterfaceRaw;
        /// <summary>
        /// Window this object is registered on; set only when RegisterDragDrop succeeds and
        /// otherwise IntPtr.Zero.
        /// </summary>
        private IntPtr _hWnd = IntPtr.Zero;

        /// <summary>
        /// The class names stay null here, so the parameterless RegisterDropTarget takes the search
        /// that accepts any window.
        /// </summary>
        public DropTargetHandler()
        {
            MatchIndex = 0;
        }

        /// <summary>
        /// matchIndex is zero-based: 0 picks the first window matching the class-name triple, 2 the
        /// third.
        /// </summary>
        public DropTargetHandler(IntPtr wndSearchRoot, string grandParentWndClsName, string parentWndClsName,
            string targetWndClsName, int matchIndex = 0)
        {
            WndSearchRoot = wndSearchRoot;

            GrandParentWndClsName = grandParentWndClsName;
            ParentWndClsName = parentWndClsName;
            TargetWndClsName = targetWndClsName;
            MatchIndex = matchIndex;

        }

        /// <summary>
        /// MatchIndex is set to -1 because RegisterDropTarget reads -1 as "search by sibling
        /// caption instead of by index".
        /// </summary>
        public DropTargetHandler(IntPtr wndSearchRoot, string grandParentWndClsName, string parentWndClsName,
            string targetWndClsName, string captionOfPreviousSibWnd)
        {
            WndSearchRoot = wndSearchRoot;

            GrandParentWndClsName = grandParentWndClsName;
            ParentWndClsName = parentWndClsName;
            TargetWndClsName = targetWndClsName;
            CaptionOfPreviousSibWnd = captionOfPreviousSibWnd;
            MatchIndex = -1;
        }

        public IntPtr WndSearchRoot { get; set; }

        public string GrandParentWndClsName { get; set; }
        public string ParentWndClsName { get; set; }
        public string TargetWndClsName { get; set; }
        public int MatchIndex { get; set; }
        public string CaptionOfPreviousSibWnd { get; set; }

        /// <summary>
        /// count starts at -1 and rises by one per window matching the triple, so the first match
        /// makes it 0. The predicate answers true once count equals matchIndex; for matchIndex 1
        /// the first match gives count 0 (false) and the second gives 1 (true).
        /// </summary>
        public static IntPtr FindTargetWindow(IntPtr hWndSearchRoot, string grandParentWndClsName,
            string parentWndClsName, string targetWndClsName, int matchIndex = 0)
        {
            IntPtr foundTarget;
            int count = -1;

            foundTarget = SubclassedWindow.FindWindow(hWndSearchRoot,
                delegate (IntPtr Window)
                {
                    if (SubclassedWindow.IsTargetWindow(Window, grandParentWndClsName, parentWndClsName,
                        targetWndClsName))
                    {
                        ++count;
                    }

                    if (count != matchIndex)
                    {
                        return false;
                    }

                    return true;
                }
            );

            return foundTarget;
        }

        /// <summary>
        /// Takes a window matching the triple whose previous sibling's caption contains
        /// sibWndCaption; a null sibWndCaption makes Contains throw.
        /// </summary>
        public static IntPtr FindTargetWindow(IntPtr hWndSearchRoot, string grandParentWndClsName,
            string parentWndClsName, string targetWndClsName, string sibWndCaption)
        {
            IntPtr foundTarget;

            foundTarget = SubclassedWindow.FindWindow(hWndSearchRoot,
                delegate (IntPtr Window)
                {
                    if (SubclassedWindow.IsTargetWindow(Window, grandParentWndClsName, parentWndClsName,
                        targetWndClsName))
                    {
                        IntPtr hwndSibling = Win32.GetWindow(Window, GW_HWNDPREV);
                        String captionOfSibling = GetCaptionOfWindow(hwndSibling);
                        if(captionOfSibling.Contains(sibWndCaption))
                        {
                            return true;
                        }
                    }
                        

                    return false;
                }
            );

            return foundTarget;
        }

        /// <summary>
        /// IsDropTarget returns true for every window, so this accepts the first window FindWindow
        /// offers.
        /// </summary>
        public static IntPtr FindTargetWindow(IntPtr hWndSearchRoot)
        {
            IntPtr foundTarget;
            foundTarget = SubclassedWindow.FindWindow(hWndSearchRoot,
                delegate (IntPtr Window)
                {
                    if (IsDropTarget(Window))
                    {
                        return true;
                    }

                    return false;
                }
            );
            return foundTarget;
        }

        /// <summary>
        /// The buffer gets three more characters than the copy limit and the copy limit is length
        /// plus two, leaving room for the terminator. An empty or whitespace-only caption gives "",
        /// and an exception gives the exception's message as the result.
        /// </summary>
        public static String GetCaptionOfWindow(IntPtr hwnd)
        {
            String result = "";
            System.Text.StringBuilder sb = null;
            try
            {
                int length = Win32.GetWindowTextLength(hwnd);
                sb = new System.Text.StringBuilder("", length + 5);
                Win32.GetWindowText(hwnd, sb, length + 2);
                if (!string.IsNullOrEmpty(sb.ToString()) && !string.IsNullOrWhiteSpace(sb.ToString()))
                {
                    result = sb.ToString();
                }
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            finally
            {
                sb = null;
            }
            return result;
        }
        /// <summary>
        /// The property is read but not used; the method returns true for every handle.
        /// </summary>
        private static Boolean IsDropTarget(IntPtr hWnd)
        {
            IntPtr handle = Win32.GetProp(hWnd, "OleDropTargetInterface");
            return true;
        }

        /// <summary>
        /// With all three class names set, MatchIndex other than -1 selects the index search and -1
        /// selects the sibling-caption search; if any name is null the any-window search is used.
        /// The result is DoRegisterDropTarget's.
        /// </summary>
        public Boolean RegisterDropTarget()
        {
            if (GrandParentWndClsName != null && ParentWndClsName != null && TargetWndClsName != null)
            {
                if (MatchIndex != -1)
                {
                    return RegisterDropTarget(WndSearchRoot, GrandParentWndClsName, ParentWndClsName, TargetWndClsName,
                        MatchIndex);
                }
                else
                {
                    return RegisterDropTarget(WndSearchRoot, GrandParentWndClsName, ParentWndClsName, TargetWndClsName,
                        CaptionOfPreviousSibWnd);
                }

            }
            else
            {
                return RegisterDropTarget(WndSearchRoot);
            }


        }

        /// <summary>
        /// Returns false when no window matches, since DoRegisterDropTarget rejects IntPtr.Zero.
        /// </summary>
        public Boolean RegisterDropTarget(IntPtr hWndSearchRoot, string grandParentWndClsName, string parentWndClsName,
            string targetWndClsName, int matchIndex)
        {
            Boolean success = false;

            IntPtr hWnd = FindTargetWindow(hWndSearchRoot, grandParentWndClsName, parentWndClsName, targetWndClsName,
                matchIndex);
            success = DoRegisterDropTarget(hWnd);

            return success;
        }

        /// <summary>
        /// Same as the index overload, but the window is chosen by the caption of its previous
        /// sibling.
        /// </summary>
        public Boolean RegisterDropTarget(IntPtr hWndSearchRoot, string grandParentWndClsName, string parentWndClsName,
            string targetWndClsName, string captionOfPreviousSibWnd)
        {
            Boolean success = false;

            IntPtr hWnd = FindTargetWindow(hWndSearchRoot, grandParentWndClsName, parentWndClsName, targetWndClsName,
                captionOfPreviousSibWnd);
            success = DoRegisterDropTarget(hWnd);

            return success;
        }

        /// <summary>
        /// Registers on whatever window the any-window search returns.
        /// </summary>
        public Boolean RegisterDropTarget(IntPtr hWndSearchRoot)
        {
            Boolean success = false;

            IntPtr hWnd = FindTargetWindow(hWndSearchRoot);
            success = DoRegisterDropTarget(hWnd);
            
            return success;
        }

        /// <summary>
        /// Compares the window's property now with the value saved after registration and reports a
        /// difference by message box and console, otherwise prints to the console.
        /// </summary>
        public void CheckCurrentDropTarget()
        {
            IntPtr handle = Win32.GetProp(_hWnd, "OleDropTargetInterface");
            if (handle != _OriginalDropTargetInterfaceRaw)
            {
                System.Windows.Forms.MessageBox.Show("changed!!");
                System.Console.WriteLine("changed!!!!");
            }
            else
                System.Console.WriteLine("no change");
        }

        /// <summary>
        /// Steps: reject a zero handle; return true at once if this window is already held; give
        /// back any target held for another window; wrap the window's current target; revoke it;
        /// register this object. Returns true only when RegisterDragDrop returns S_OK.
        /// </summary>
        public bool DoRegisterDropTarget(IntPtr hWnd)
        {
            if (hWnd == IntPtr.Zero)
            {
                return false;
            }
            // Re-running the swap on the window already held would only revoke and re-register, so
            // a live registration counts as success.
            if (hWnd == _hWnd)
                // already registered
            {
                if (_OriginalDropTargetInterface != null)
                {
                    return true;
                }
            }
            // A target still held for another window is given back to that window first.
            if (_OriginalDropTargetInterface != null)
                UnRegisterDropHandler();
            // The raw IDropTarget pointer OLE keeps under this window property.
            IntPtr handle = Win32.GetProp(hWnd, "OleDropTargetInterface");
            object nativeObj = null;

            // Wraps the raw pointer in a runtime callable wrapper; if the wrapper is null the cast
            // below yields null and the method returns false.
            nativeObj = EnterpriseServicesHelper.WrapIUnknownWithComObject(handle);

            _OriginalDropTargetInterface = (Win32.IDropTarget)nativeObj;

            if (_OriginalDropTargetInterface == null)
            {
                return false;
            }
            _OriginalDropTargetInterfaceRaw = handle;
            // Stays -1 unless both calls succeed, so a failed revoke makes the method return
            // false.
            int registerResult = -1;
            {
                // RegisterDragDrop refuses a window that already has a target, so the old one is
                // revoked first and this object is registered only after that succeeds.
                int ok = Win32.RevokeDragDrop(hWnd);
                if (ok == Win32.S_OK)
                    registerResult = Win32.RegisterDragDrop(hWnd, this);
            }
            if (registerResult == Win32.S_OK)
            {
                // Only a successful registration moves _hWnd, so UnRegisterDropHandler() acts on
                // the window this object really holds.
                _hWnd = hWnd;
            }

            // Read again after the swap, so the saved value is the property as it stands with this
            // object registered.
            _OriginalDropTargetInterfaceRaw = Win32.GetProp(hWnd, "OleDropTargetInterface");


            return registerResult == Win32.S_OK;
        }

        /// <summary>
        /// Acts on the window of the last successful registration; before any such registration
        /// that is IntPtr.Zero.
        /// </summary>
        public bool UnRegisterDropHandler()
        {
            return UnRegisterDropHandler(_hWnd);
        }

        /// <summary>
        /// Revokes whatever is registered on hWnd, ignoring the result, then registers the held
        /// original target again. Returns true when no original is held, since result stays S_OK.
        /// </summary>
        public bool UnRegisterDropHandler(IntPtr hWnd)
        {
            int result = Win32.S_OK;
            Win32.RevokeDragDrop(hWnd);


            if (_OriginalDropTargetInterface != null)
            {
                result = Win32.RegisterDragDrop(hWnd, _OriginalDropTargetInterface);
                // The wrapper is fully released, so the field is cleared at once and later drag
                // callbacks stop forwarding.
                Marshal.FinalReleaseComObject(_OriginalDropTargetInterface);
                _OriginalDropTargetInterface = null;
            }

            return result == Win32.S_OK;
        }

        /// <summary>
        /// Forwards to the original target and returns its result, or S_OK when none is held.
        /// </summary>
        public virtual int DragEnter(IntPtr pDataObj, Win32.MK grfKeyState, Win32.POINT pt, ref DragDropEffects pdwEffect)
        {
            int result = Win32.S_OK;
            if (_OriginalDropTargetInterface != null)
            {
                result = _OriginalDropTargetInterface.DragEnter(pDataObj, grfKeyState, pt, ref pdwEffect);
            }
            return result;
        }

        /// <summary>
        /// An exception from the original target is swallowed and S_OK is returned, so a failing
        /// target does not end the drag.
        /// </summary>
        public virtual int DragOver(Win32.MK grfKeyState, Win32.POINT pt, ref DragDropEffects pdwEffect)
        {
            int result = Win32.S_OK;
            if (_OriginalDropTargetInterface != null)
            {
                try
                {
                    result = _OriginalDropTargetInterface.DragOver(grfKeyState, pt, ref pdwEffect);
                }
                catch (Exception)
                {
                }

            }
            ReleaseCom();
            return result;
        }

        /// <summary>
        /// The original target's result is dropped; S_OK is returned in all cases.
        /// </summary>
        public virtual int DragLeave()
        {
            if (_OriginalDropTargetInterface != null)
            {
                _OriginalDropTargetInterface.DragLeave();
            }

            return Win32.S_OK;
        }

        /// <summary>
        /// Returns S_OK without forwarding; DropTargetHandlerCoreToOutlook overrides this to
        /// forward.
        /// </summary>
        public virtual int DragDrop(IntPtr pDataObj, Win32.MK grfKeyState, Win32.POINT pt, ref DragDropEffects pdwEffect)
        {
            int result = Win32.S_OK;

            return result;
        }

        public void Dispose()
        {
        }

        void DisposeDropWrapper()
        {
            ReleaseCom();
        }

        void ReleaseCom()
        {
        }

        /// <summary>
        /// Returns null when the pointer yields no COM data object, otherwise the format names
        /// WinForms reports for it.
        /// </summary>
        public string[] GetFormatsFromIDataObject(IntPtr dataObject)
        {
            System.Runtime.InteropServices.ComTypes.IDataObject iDataObject = GetComIDataObject(dataObject);
            if (iDataObject == null)
                return null;
            var ddataObject = new System.Windows.Forms.DataObject(iDataObject);
            string[] formats = ddataObject.GetFormats();
            return formats;
        }

        /// <summary>
        /// True when a file group descriptor in either form and FileContents are both offered. Null
        /// formats make Contains throw.
        /// </summary>
        public Boolean IsFromOutlook(IntPtr dataObject)
        {
            string[] formats = GetFormatsFromIDataObject(dataObject);
            if ((formats.Contains("FileGroupDescriptorW") || formats.Contains("FileGroupDescriptor"))
                && (formats.Contains("FileContents")))
                return true;
            else
                return false;
        }

        /// <summary>
        /// The wide descriptor is preferred when both are offered; null when neither is.
        /// </summary>
        public string GetFileFormatString(IntPtr dataObject)
        {
            string[] formats = GetFormatsFromIDataObject(dataObject);
            if (formats.Contains("FileGroupDescriptorW"))
                return "FileGroupDescriptorW";
            else if (formats.Contains("FileGroupDescriptor"))
                return "FileGroupDescriptor";
            else
                return null;
        }

        /// <summary>
        /// True when the dropped Unicode text contains "/api/"; a drop without Unicode text yields
        /// an empty string and so false.
        /// </summary>
        public bool IsFromCore(IntPtr pDataObj)
        {
            string CheckIdAddrOfFormatDataObject = "/api/";

            string text = GetTextFromIDataObject(pDataObj);
            if(text!=null && text.Contains(CheckIdAddrOfFormatDataObject))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Asks the data object for CF_UNICODETEXT in an HGLOBAL, locks it, copies the text and
        /// releases the medium. Returns an empty string when no text is offered.
        /// </summary>
        public string GetTextFromIDataObject(IntPtr dataObject)
        {
            object nativeObj = System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(dataObject);
            if (nativeObj == null)
                return String.Empty;

            System.Runtime.InteropServices.ComTypes.IDataObject iDataObject = (System.Runtime.InteropServices.ComTypes.IDataObject)nativeObj;
            if (iDataObject == null)
                return String.Empty;

            DataObject dataobject = new DataObject(iDataObject);
            String[] formatsWinForm = dataobject.GetFormats();


            // GetData is called only when the format is offered, since asking for an absent format
            // would fail.
            if(formatsWinForm.Contains("UnicodeText"))
            {
                FORMATETC FormatETC = new FORMATETC();
                
                FormatETC.cfFormat = (short)CF.UNICODETEXT;
                FormatETC.dwAspect = System.Runtime.InteropServices.ComTypes.DVASPECT.DVASPECT_CONTENT;
                FormatETC.lindex = -1;
                FormatETC.ptd = IntPtr.Zero;
                FormatETC.tymed = System.Runtime.InteropServices.ComTypes.TYMED.TYMED_HGLOBAL;

                System.Runtime.InteropServices.ComTypes.STGMEDIUM ssm = new System.Runtime.InteropServices.ComTypes.STGMEDIUM();
                iDataObject.GetData(ref FormatETC, out ssm);
                IntPtr dropHandle = ssm.unionmember;
                System.Runtime.InteropServices.Marshal.PtrToStringAuto(dropHandle);
                // get a pointer to the text
                IntPtr hMem = Win32.GlobalLock(dropHandle);
                string result = System.Runtime.InteropServices.Marshal.PtrToStringAuto(hMem);
                Win32.GlobalUnlock(dropHandle);
                // Frees the HGLOBAL the data object gave out, so the text must be copied into a
                // managed string before this line.
                Win32.ReleaseStgMedium(ref ssm);
                return result;

            }

            return String.Empty;
        }

        /// <summary>
        /// Replaces the Unicode text of the given data object. Non-empty content is rendered into
        /// an HGLOBAL by a new WinForms DataObject; null or empty content gives an HGLOBAL with an
        /// empty wide string. Exceptions from SetData reach the caller; otherwise true is returned.
        /// </summary>
        public bool SetTextToIDataObject(IntPtr dataObject, string content)
        {
            bool success = true;
            object nativeObj = System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(dataObject);
            if (nativeObj == null)
                return false;

            System.Runtime.InteropServices.ComTypes.IDataObject iDataObject = (System.Runtime.InteropServices.ComTypes.IDataObject)nativeObj;
            if (iDataObject == null)
                return false;

            FORMATETC FormatETC = new FORMATETC();

            FormatETC.cfFormat = (short)CF.UNICODETEXT;
            FormatETC.dwAspect = System.Runtime.InteropServices.ComTypes.DVASPECT.DVASPECT_CONTENT;
            FormatETC.lindex = -1;
            FormatETC.ptd = IntPtr.Zero;
            FormatETC.tymed = System.Runtime.InteropServices.ComTypes.TYMED.TYMED_HGLOBAL;
            STGMEDIUM stgMedium;
            if (content!=null && content.Length>0)
            {
                var ddataObject = new System.Windows.Forms.DataObject();
                ddataObject.SetText(content);
                ((System.Runtime.InteropServices.ComTypes.IDataObject)ddataObject).GetData(ref FormatETC, out stgMedium);
            }
            else
            {
                stgMedium = new STGMEDIUM()
                {
                    pUnkForRelease = null,
                    tymed = TYMED.TYMED_HGLOBAL,
                    unionmember = Marshal.StringToHGlobalUni(""), // Pointer to your string
                };
            }
            try
            {
                // With fRelease true the receiving data object owns the medium and frees it, so
                // the caller must not release it.
                iDataObject.SetData(ref FormatETC, ref stgMedium, true);

            }
            catch(Exception)
            {
                throw;
            }

            return success;
        }

        /// <summary>
        /// True only for an existing path that is not a directory, e.g. a file gives true, a folder
        /// or a missing path false.
        /// </summary>
        public Boolean CanProcessPath(string path)
        {
            Boolean result = false;
            if (Directory.Exists(path) || File.Exists(path))
            {
                FileAttributes attr = File.GetAttributes(path);
                if (attr.HasFlag(FileAttributes.Directory))
                {
                    result = false; ;
                }
                else
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when the drop is not an Outlook attachment drop. Otherwise file names and
        /// contents come back as parallel arrays, and each content stream is written into the temp
        /// directory under its own name; the returned array holds the written paths.
        /// </summary>
        public string[] GetFilesFromOutlookDroppedData(IntPtr dataObject)
        {
            string[] result = null;
            if (!IsFromOutlook(dataObject))
            {
                return null;
            }

            System.Runtime.InteropServices.ComTypes.IDataObject iDataObject = GetComIDataObject(dataObject);
            if (iDataObject == null)
                return result;
            var ddataObject = new System.Windows.Forms.DataObject(iDataObject);

            OutlookDataObject outlookDataObject = new OutlookDataObject(ddataObject);
            string formatFileName = GetFileFormatString(dataObject);

            // Retrieve format data for each attachment in Outlook drag object.
            result = (string[])outlookDataObject.GetData(formatFileName);
            MemoryStream[] fileContents =
                (MemoryStream[])outlookDataObject.GetData("FileContents");

            // Write each attachment to the temporary directory.
            for (int i = 0; i < result.Length; i++)
            {
                string fileName = Path.GetFileName(result[i]);
                MemoryStream fileStream = fileContents[i];
                // Each name is reduced to its last component and must land directly in the temp
                // directory: with temp "C:\T\", "a.msg" gives "C:\T\a.msg", whose directory "C:\T"
                // equals the trimmed temp path; an empty name fails the check and throws.
                string tempPath = Path.GetFullPath(Path.GetTempPath());
                string filePath = Path.GetFullPath(Path.Combine(tempPath, fileName));
                if (string.IsNullOrEmpty(fileName) ||
                    !string.Equals(Path.GetDirectoryName(filePath),
                        tempPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                        StringComparison.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("Invalid attachment file name: " + result[i]);
                }
                // The descriptor entry is replaced by its full temp path, so the returned array
                // lists the files written.
                result[i] = filePath;
                if (File.Exists(filePath))
                {
                    // if there is already a file with the same name then rename it
                    string newPathForFileToReplace = Path.GetTempPath() + Path.GetRandomFileName();
                    // An existing file of that name is moved to a random name and deleted before
                    // File.Create writes the new one.
                    File.Move(filePath, newPathForFileToReplace);
                    File.Delete(newPathForFileToReplace);
                }
                FileStream outputStream = File.Create(filePath);
                fileStream.WriteTo(outputStream);
                outputStream.Close();
            }
            return result;
        }

        /// <summary>
        /// Copies each dropped file into the temp directory under a random name and returns its
        /// cleaned display name, copy path and source size. An empty list, not null, is returned
        /// when the drop has no file list; directories and missing paths are skipped.
        /// </summary>
        public List<SimpleFileInfo> GetFileInfoFromFileSystemDroppedData(IntPtr dataObject)
        {
            List<SimpleFileInfo> result = new List<SimpleFileInfo>();
            StringCollection dropFileNames = GetDataFileDropList(dataObject);
            if (dropFileNames == null)
                return result;
            foreach (string fileOfDragObj in dropFileNames)
            {
                if (CanProcessPath(fileOfDragObj))
                {
                    string fileNameWithoutPath = Path.GetFileName(fileOfDragObj);
                    fileNameWithoutPath = CleanUnhandledChars(fileNameWithoutPath);
                    string fileExt = Path.GetExtension(fileOfDragObj);
                    if (fileExt.Length > 0)
                    {
                        fileExt = "." + fileExt;
                    }

                    string filePathNew = Path.GetTempPath() + Path.GetRandomFileName() + fileExt;
                    // File.Copy without overwrite throws when the target exists, so any file at
                    // the generated path is removed first.
                    if (File.Exists(filePathNew))
                    {
                        // if there is already a file with the same name then rename it
                        string newPathForFileToReplace = Path.GetTempPath() + Path.GetRandomFileName();
                        File.Move(filePathNew, newPathForFileToReplace);
                        File.Delete(newPathForFileToReplace);
                    }
                    File.Copy(fileOfDragObj, filePathNew);
                    // The size is taken from the source file, not from the copy.
                    long fileLength = (new System.IO.FileInfo(fileOfDragObj)).Length;

                    result.Add(new SimpleFileInfo { FileName = fileNameWithoutPath, FilePath = filePathNew, Size = fileLength });
                }

            }
            return result;
        }

        /// <summary>
        /// Replaces a right single quote with an apostrophe, drops curly double quotes and turns é
        /// into e; e.g. "Café “Menu”.pdf" becomes "Cafe Menu.pdf". Other characters are kept.
        /// </summary>
        public static string CleanUnhandledChars(string filename)
        {

            filename = filename.Replace("’", "'");
            filename = filename.Replace("“", "");
            filename = filename.Replace("”", "");
            filename = filename.Replace("é", "e"); 
            return filename;
        }

        /// <summary>
        /// Returns null when the drop is not from Outlook, but an empty list when the pointer
        /// yields no data object. Each attachment is written to the temp directory under a random
        /// name and described by its cleaned, possibly shortened name, that path and the written
        /// size.
        /// </summary>
        public List<SimpleFileInfo> GetFileInfoFromOutlookDroppedData(IntPtr dataObject)
        {
            List<SimpleFileInfo> result = new List<SimpleFileInfo>();
            if (!IsFromOutlook(dataObject))
            {
                return null;
            }
            Logger.Info("Confirm is dragged from Outlook");
            System.Runtime.InteropServices.ComTypes.IDataObject iDataObject = GetComIDataObject(dataObject);
            if (iDataObject == null)
                return result;
            var ddataObject = new System.Windows.Forms.DataObject(iDataObject);

            OutlookDataObject outlookDataObject = new OutlookDataObject(ddataObject);
            string formatFileName = GetFileFormatString(dataObject);
            Logger.Info("File format name string:"+ formatFileName);
            // Retrieve format data for each attachment in Outlook drag object.
            string[] fileName = (string[])outlookDataObject.GetData(formatFileName);
            MemoryStream[] fileContents =
                (MemoryStream[])outlookDataObject.GetData("FileContents");

            // Write each attachment to the temporary directory.
            for (int i = 0; i < fileName.Length; i++)
            {
                string fileNameWithoutPath = fileName[i];
                fileNameWithoutPath = CleanUnhandledChars(fileNameWithoutPath);

                // Shortens long names: with a 30-character temp path and a 200-character name
                // "…x.msg", 230 exceeds 210, so the first 180 characters are kept and ".msg"
                // appended, giving 184.
                int maxFilePathLength = 210;
                int tempPathLength = Path.GetTempPath().Length;

                if (fileNameWithoutPath.Length + tempPathLength> maxFilePathLength )
                {
                    fileNameWithoutPath = fileNameWithoutPath.Substring(0, maxFilePathLength - tempPathLength)
                        + Path.GetExtension(fileNameWithoutPath);
                }

                MemoryStream fileStream = fileContents[i];
                string fileExt = Path.GetExtension(fileNameWithoutPath);
                if (fileExt.Length > 0)
                {
                    fileExt = "." + fileExt;
                }
                    
                string filePath = Path.GetTempPath() + Path.GetRandomFileName() + fileExt;
                fileName[i] = filePath;
                if (File.Exists(filePath))
                {
                    // if there is already a file with the same name then rename it
                    string newPathForFileToReplace = Path.GetTempPath()+ Path.GetRandomFileName();
                    File.Move(filePath, newPathForFileToReplace);
                    File.Delete(newPathForFileToReplace);
                }
                FileStream outputStream = File.Create(filePath);
                fileStream.WriteTo(outputStream);
                outputStream.Close();
                // Measured on the written file, so it is the stored size of the attachment.
                long fileLength = (new System.IO.FileInfo(filePath)).Length;
                result.Add(new SimpleFileInfo() { FileName = fileNameWithoutPath, FilePath = filePath,Size= fileLength });
            }
            return result;
        }

        /// <summary>
        /// Tries the Outlook attachment path first and falls back to the file-system list when it
        /// returns null or an empty list.
        /// </summary>
        public List<SimpleFileInfo> GetFileInfo(IntPtr dataObject)
        {
            List<SimpleFileInfo> result = null;
            result = GetFileInfoFromOutlookDroppedData(dataObject);
            if (result == null || result.Count == 0)
            {
                result = GetFileInfoFromFileSystemDroppedData(dataObject);
            }

            return result;
        }

        /// <summary>
        /// Returns the dropped paths only when "FileDrop" is offered, otherwise null.
        /// </summary>
        public StringCollection GetDataFileDropList(IntPtr dataObject)
        {
            System.Runtime.InteropServices.ComTypes.IDataObject iDataObject = GetComIDataObject(dataObject);
            if (iDataObject == null)
                return null;
            var ddataObject = new System.Windows.Forms.DataObject(iDataObject);
            String[] formatsWinForm = ddataObject.GetFormats();
            if (formatsWinForm.Contains("FileDrop"))
            {
                return ddataObject.GetFileDropList();
            }
            return null;
        }

        /// <summary>
        /// Builds a file drop list in a new WinForms DataObject, takes its rendering as an HGLOBAL
        /// and passes it to the target data object with fRelease true. False when fileNames is null
        /// or empty or the target yields no data object.
        /// </summary>
        public bool SetDataFileDrop(IntPtr dataObject, string[] fileNames)
        {
            Boolean result = false;
            if (fileNames == null || fileNames.Length == 0)
                return false;

            var ddataObject = new System.Windows.Forms.DataObject();
            StringCollection dropFileNames = new StringCollection();
            foreach (string fileOfDragObj in fileNames)
            {
                dropFileNames.Add(fileOfDragObj);
            }
            ddataObject.SetFileDropList(dropFileNames);

            System.Runtime.InteropServices.ComTypes.IDataObject iDataObject = ddataObject;

            // The registered FileDrop format id, cast to short for FORMATETC.cfFormat.
            System.Windows.Forms.DataFormats.Format format = DataFormats.GetFormat(DataFormats.FileDrop);

            FORMATETC FormatETC = new FORMATETC();

            FormatETC.cfFormat = (short)format.Id;
            FormatETC.dwAspect = System.Runtime.InteropServices.ComTypes.DVASPECT.DVASPECT_CONTENT;
            FormatETC.lindex = -1;
            FormatETC.ptd = IntPtr.Zero;
            FormatETC.tymed = System.Runtime.InteropServices.ComTypes.TYMED.TYMED_HGLOBAL;
            STGMEDIUM sm;
            iDataObject.GetData(ref FormatETC, out sm);


            System.Runtime.InteropServices.ComTypes.IDataObject iDataObjecttarget = GetComIDataObject(dataObject);
            if (iDataObjecttarget != null)
            {
                iDataObjecttarget.SetData(ref FormatETC, ref sm, true);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Wraps the raw pointer as a COM IDataObject; the cast throws when the object does not
        /// implement it.
        /// </summary>
        public System.Runtime.InteropServices.ComTypes.IDataObject GetComIDataObject(IntPtr dataObject)
        {
            System.Runtime.InteropServices.ComTypes.IDataObject result = null;
            object nativeObj = System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(dataObject);
            if (nativeObj == null)
                return null;

            result = (System.Runtime.InteropServices.ComTypes.IDataObject)nativeObj;

            return result;
        }
    }
}
