/*
 * Reports changes to the Outlook explorer's selection without reading the selected items.
 * RetrieveSelection records the native selection count, resets the selection type to NonDMItem and
 * the context to contents, then raises SelChangedEvent with that count added to Count, which is
 * fixed at zero. The parameterless overload does the same for the explorer held by the
 * WrappedExplorer passed to the constructor. GetKeyStatus is a separate static helper that packs
 * the current modifier-key state into a KeyFlags bit mask.
 */
using System;

namespace CoreOutlook
{
    public class Selection : ISelection
    {
        public const string CONTENT_CONTEXT = "contents";
        public const string HIERARCHY_CONTEXT = "hierarchy";

        public object Viewer
        {
            get { return _wrappedExplorer.OutlookExplorer; }
        }

        public int SelCntNative { get; private set; }

        private WrappedExplorer _wrappedExplorer;
        public event Action<int, DMSelectionType> SelChangedEvent;

        public DMSelectionType SelectedType
        {
            get { return _selectedType; }
            set { _selectedType = value; }
        }

        private string _context = CONTENT_CONTEXT;

        public Selection(WrappedExplorer explorer)
        {
            _wrappedExplorer = explorer;
        }

        private DMSelectionType _selectedType = DMSelectionType.Undefined;

        public string Context
        {
            get { return _context; }
            set { _context = value; }
        }

        public bool IsNewSelection { get; set; }

        /// <summary>
        /// Any SelectedType or Context set by a caller is overwritten on each call, so those values
        /// do not survive a refresh; the method returns 0 in every case.
        /// </summary>
        public int RetrieveSelection(Microsoft.Office.Interop.Outlook.Explorer explorer)
        {
            const int hr = 0;

            _selectedType = DMSelectionType.NonDMItem;
            Context = CONTENT_CONTEXT;

            SelCntNative = explorer.Selection.Count;
            FireSelectionChangedEvent();

            return hr;
        }

        private void FireSelectionChangedEvent()
        {
            // Example: with 3 items selected in Outlook, subscribers receive 3 and NonDMItem,
            // since Count adds 0; nothing is raised when there are no subscribers.
            SelChangedEvent?.Invoke(Count + SelCntNative, _selectedType);
        }

        // We don't parse the selection because all user selection is native in Outlook
        // we just fire off an event that lets the task pane know the selection changed.
        public int Count => 0;

        /// <summary>
        /// Depends on the WrappedExplorer given to the constructor, so that wrapper must still
        /// expose a live Outlook explorer.
        /// </summary>
        public int RetrieveSelection()
        {
            return RetrieveSelection(_wrappedExplorer.OutlookExplorer);
        }

        // Returns a bit mask of KeyFlags.
        public static int GetKeyStatus()
        {
            uint nRetval = 0;
            // GetKeyState sets the high-order bit 0x8000 while a key is held down; the low-order
            // toggle bit is ignored by these tests.
            var nKey = 0x8000u;

            if ((Win32.GetKeyState(Win32.VirtualKeyStates.VK_LSHIFT) & nKey) == nKey)
            {
                nRetval |= (uint)KeyFlags.kfLeftShift;
            }

            if ((Win32.GetKeyState(Win32.VirtualKeyStates.VK_RSHIFT) & nKey) == nKey)
            {
                nRetval |= (uint)KeyFlags.kfRightShift;
            }

            if ((Win32.GetKeyState(Win32.VirtualKeyStates.VK_LCONTROL) & nKey) == nKey)
            {
                nRetval |= (uint)KeyFlags.kfLeftCtrl;
            }

            if ((Win32.GetKeyState(Win32.VirtualKeyStates.VK_RCONTROL) & nKey) == nKey)
            {
                nRetval |= (uint)KeyFlags.kfRightCtrl;
            }

            if ((Win32.GetKeyState(Win32.VirtualKeyStates.VK_LMENU) & nKey) == nKey)
            {
                nRetval |= (uint)KeyFlags.kfLeftAlt;
            }

            if ((Win32.GetKeyState(Win32.VirtualKeyStates.VK_RMENU) & nKey) == nKey)
            {
                nRetval |= (uint)KeyFlags.kfRightAlt;
            }

            // Example: with left Shift and right Ctrl held, the mask is 0x1 | 0x8 = 9; only the
            // six single-side bits are ever set here.
            return (int)nRetval;
        }

        [Flags]
        private enum KeyFlags : uint
        {
            kfKey = 0x80000000,
            kfLeftShift = 0x00000001,
            kfRightShift = 0x00000002,
            kfShift = kfLeftShift | kfRightShift,
            kfLeftCtrl = 0x00000004,
            kfRightCtrl = 0x00000008,
            kfCtrl = kfLeftCtrl | kfRightCtrl,
            kfLeftAlt = 0x00000010,
            kfRightAlt = 0x00000020,
            kfAlt = kfLeftAlt | kfRightAlt,
        }
    }
}
