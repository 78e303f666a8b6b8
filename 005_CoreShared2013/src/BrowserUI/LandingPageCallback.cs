/*
 * A COM-visible object that page script calls to fetch files dragged in from Outlook, to list and
 * run verbs through an optional VerbProvider, and to read desktop user details. The host supplies
 * files with SetDroppedFiles and the drag state with SetDragFromOutlookStart. Script reads them as
 * JSON and calls UploadComplete when it is finished. That call deletes the local files, clears the
 * drag flag and raises EndDrop. ClearDroppedFiles only hides the files from GetDroppedFiles; the
 * list stays in place for UploadComplete.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using CoreShared2013.TorbeTix;
using System;
using System.Windows;

namespace CoreShared2013.BrowserUI
{
    [ComVisible(true)]
    public class LandingPageCallback 
    {
        private List<SimpleFileInfo> m_files;
        private bool m_bFileAvailable = false;
        private bool m_startDragFromOutlook = false;
        private VerbProvider m_verbProvider = null;
        public event Action EndDrop;
        private string _currentVerbObjects = string.Empty;

        public LandingPageCallback()
        {
            m_verbProvider = null;
        }
        public LandingPageCallback(VerbProvider provider)
        {
            m_verbProvider = provider;
        }
        public string GetDroppedFiles()
        {
            // The empty string, rather than JSON, tells script that no files are waiting, either
            // because none were set or because ClearDroppedFiles was called.
            if (!m_bFileAvailable)
            {
                return "";
            }
            // Add metadata
            dynamic metadata = new ExpandoObject();
            metadata.source = "Outlook";
            metadata.files = m_files;
            return JsonConvert.SerializeObject(metadata);
        }

        public bool GetDragFromOutlook()
        {
            return m_startDragFromOutlook;
        }

        public void SetDroppedFiles(List<SimpleFileInfo> files)
        {
            m_bFileAvailable = true;
            m_files = files;
        }

        public void SetDragFromOutlookStart(bool started)
        {
            m_startDragFromOutlook = started;
        }

        public void ClearDroppedFiles()
        {
            m_bFileAvailable = false;
        }

        /// <summary>
        /// Deletes each path in the list last given to SetDroppedFiles, even after
        /// ClearDroppedFiles, because that method only resets the flag.
        /// </summary>
        public void UploadComplete()
        {
            //Cleanup. Remove the downloaded files.
            foreach(var file in m_files)
            {
                File.Delete(file.FilePath);
            }
            m_startDragFromOutlook = false;

            if(EndDrop != null)
            {
                EndDrop();
            }
        }

        /// <summary>
        /// With no provider, returns an empty string instead of serialized verbs; GetVerb below
        /// does the same.
        /// </summary>
        public string GetVerbs(string selectedObjs, string verbFlags)
        {
            string verbsSerialized = "";
            if(m_verbProvider != null)
            {
                verbsSerialized = m_verbProvider.GetVerbs(selectedObjs, verbFlags);
            }
            return verbsSerialized;
        }

        public string GetVerb(string verbId)
        {
            string verbSerialized = "";
            if(m_verbProvider != null)
            {
                verbSerialized = m_verbProvider.GetVerb(verbId);
            }
            return verbSerialized;
        }

        /// <summary>
        /// Script gets true from the callback only if the provider ran the verb; with no provider
        /// it gets false. An exception from the provider or from the callback is swallowed, so the
        /// callback is not called and _currentVerbObjects keeps the selection.
        /// </summary>
        public async void DoVerb(string verbID, string selectedObjs, dynamic callback)
        {
            try
            {
                _currentVerbObjects = selectedObjs;
                var didDoVerb = false;
                if(m_verbProvider != null)
                {
                    didDoVerb = await m_verbProvider.DoVerbAsync(verbID, selectedObjs);
                }
                callback(didDoVerb);
                _currentVerbObjects = string.Empty;
            }
            catch(Exception)
            {
            }
        }
        public string GetCurrentDesktopUser()
        {
            return TorbeTix.Core.GetCurrentDesktopUser();
        }
        public string GetClientSignature(string clientName)
        {
            return TorbeTix.Core.getClientSignature(clientName);
        }
    }
}
