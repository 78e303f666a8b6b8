/*
 * Presents one open Outlook item window as an ISelection that always holds exactly one item.
 * Count, SelCntNative and RetrieveSelection all report 1, Viewer returns the wrapped Inspector,
 * and SelectedType stays NonDMItem. Writing SelectedType, IsNewSelection or Context throws
 * NotSupportedException.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace CoreOutlook
{
    public class InspectorSelection : ISelection
    {
        private Inspector _inspector;
        public InspectorSelection(Inspector inspector)
        {
            _inspector = inspector;
        }

        /// <summary>
        /// No code in this class assigns this field, so SelectedType reports NonDMItem.
        /// </summary>
        private DMSelectionType _selectionType = DMSelectionType.NonDMItem;
        public DMSelectionType SelectedType { get => _selectionType; set => throw new NotSupportedException(); }
        public bool IsNewSelection { get => true; set => throw new NotSupportedException(); }
        public object Viewer
        {
            get
            {
                return _inspector;
            }
        }

        public string Context { get => "contents"; set => throw new NotSupportedException(); }
        public int Count
        {
            get
            {
                return 1;
            }
        }

        public int SelCntNative { get { return 1; } }

        public int RetrieveSelection()
        {
            return 1;
        }

        public event Action<int, DMSelectionType> SelChangedEvent;
    }
}
