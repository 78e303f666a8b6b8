/*
 * Event arguments carrying one control ID string, which is set in the constructor and exposed
 * read-only.
 */
using System;

namespace CoreOutlook
{
    public class InvalidateEventArgs : EventArgs
    {
        string _ControlID;
        public string ControlID { get { return _ControlID;  } }
        public InvalidateEventArgs(string controlID)
        {
            _ControlID = controlID;
        }
    }
}
