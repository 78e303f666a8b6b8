/*
 * Wraps an Office custom task pane holding a TaskPaneUserControl and ties its visibility to the
 * connection with CORE. Showing the pane attaches to CORE with LoadLandingPage as the result
 * callback, and hiding it detaches; explorer panes also pass a notification client and
 * OnNotification. A failed attach, a tray app exit, or a session or connectivity end notification
 * hides the pane and resets the control's page. Every visibility change invalidates the ribbon
 * toggle.
 */
using CoreShared2013;
using CoreShared2013.TorbeTix;
using System;
using System.Linq;
using Microsoft.Office.Tools;

namespace CoreOutlook
{
    public class TaskPaneWrapper
    {
        public const int TASK_PANE_DEFAULT_WIDTH = 495;
        private CustomTaskPane _customTaskPane = null;
        /// <summary>
        /// Created only for explorer panes and null otherwise; passed to both attach and detach.
        /// </summary>
        TrayAppNotificationClient _notificationClient;
        bool _isExplorer;

        /// <summary>
        /// Width defaults to 495 and is set before the visibility handler is attached.
        /// </summary>
        public TaskPaneWrapper(CustomTaskPane pane, int width = TASK_PANE_DEFAULT_WIDTH, bool isExplorer = false)
        {
            _customTaskPane = pane;
            _customTaskPane.Width = width;

            _customTaskPane.VisibleChanged += TaskPane_VisibleChanged;

            _isExplorer = isExplorer;
            if (_isExplorer)
            {
                _notificationClient = new TrayAppNotificationClient();
            }
        }

        public Microsoft.Office.Tools.CustomTaskPane CustomTaskPane
        {
            get
            {
                return _customTaskPane;
            }
        }
        public void RefreshContent()
        {
            // The pane's control must be a TaskPaneUserControl, or this cast throws
            // InvalidCastException.
            TaskPaneUserControl ct = (TaskPaneUserControl)_customTaskPane.Control;
            ct.Refresh();
        }

        public bool Visible
        {
            get
            {
                return _customTaskPane.Visible;
            }
            set
            {
                // Setting the current value returns early, so attach and detach run only on real
                // changes.
                if (_customTaskPane.Visible == value)
                {
                    return;
                }

                _customTaskPane.Visible = value;

                // when the taskpane is shown or hidden, attach to or detach from CORE.
                // NOTE: When the session is terminated from CORE TrayApp, we will only get TrayApp_Exited notification, so Detach, which is called
                // from the close button of TaskPane, obtained from the following Attach/Detach calls, need to listen to TrayApp_Exited.

                if (value) // visible == true
                {
                    if (_isExplorer)
                        Core.AttachToCORE(_notificationClient, OnNotification, TrayApp_Exited, LoadLandingPage);
                    else
                        Core.AttachToCORE(null, null, TrayApp_Exited, LoadLandingPage);
                }
                else
                {
                    if (_isExplorer)
                        Core.DetachFromCORE(_notificationClient, TrayApp_Exited);
                    else
                        Core.DetachFromCORE(null, TrayApp_Exited);
                }
            }
        }
        /// <summary>
        /// Callback from AttachToCORE with the attach result. Hiding on false goes through Visible,
        /// so it also detaches from CORE before the page is reset.
        /// </summary>
        public void LoadLandingPage(bool result)
        {
            if (result)
            {
                TaskPaneUserControl ct = (TaskPaneUserControl)_customTaskPane.Control;

                ct.LoadLandingPage();
                ThisAddIn.CheckAppFlagAsync();
            }
            else
            {
                this.Visible = false;
                TaskPaneUserControl ct = (TaskPaneUserControl)_customTaskPane.Control;

                ct.ResetLandingPage();
            }
        }

        /// <summary>
        /// Setting Visible to false also detaches from CORE before the page is reset.
        /// </summary>
        public void TrayApp_Exited(Object sender, EventArgs e)
        {
            try
            {
                this.Visible = false;
                TaskPaneUserControl ct = (TaskPaneUserControl)_customTaskPane.Control;

                ct.ResetLandingPage();
            }
            catch (ObjectDisposedException)
            {
                // Since we detached from CORE permanently when the window is closed, we get an expection since this is async thread.
                // so ignore it.
            }
        }

        /// <summary>
        /// Reads the notification's type dynamically and acts only when its Value is a string
        /// matching one of the two end messages; the pane is then hidden (which detaches) and
        /// reset.
        /// </summary>
        private void OnNotification(Object obj)
        {
            dynamic notification = obj;
            if (notification != null)
            {
                dynamic obj_type = notification.type;

                if (obj_type != null)
                {
                    string msg = obj_type.Value as string;
                    if (msg == "trayApp.session.end" || msg == "trayApp.serverConnectivity.end")
                    {
                        Visible = false;
                        TaskPaneUserControl ct = (TaskPaneUserControl)_customTaskPane.Control;

                        ct.ResetLandingPage();
                    }
                }
            }
        }

        /// <summary>
        /// The toggle button is invalidated only when the ribbon is loaded, so Office queries its
        /// callbacks again and shows the new pane state.
        /// </summary>
        private void TaskPane_VisibleChanged(object sender, EventArgs e)
        {
            if (VerbManager.Ribbon != null)
                VerbManager.Ribbon.InvalidateControl("toggleButtonTaskPane");
        }
    }
}
