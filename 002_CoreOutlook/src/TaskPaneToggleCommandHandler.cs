/*
 * Gives a ribbon toggle button its label and pressed state from a visibility callback that is
 * checked on each ribbon query: Hide while the task pane is visible, Show otherwise.
 */
using CoreShared2013;
using Microsoft.Office.Core;

namespace CoreOutlook
{
    public class TaskPaneToggleCommandHandler : CommandCallbackHandlerOutlookBase
    {
        /// <summary>
        /// Called on each query rather than cached, so the button follows the current visibility.
        /// </summary>
        private readonly System.Func<bool> _taskPaneVisible;

        public TaskPaneToggleCommandHandler(CommandCallbackConfigParameters config, System.Func<bool> taskPaneVisible)
            : base(config, null)
        {
            _taskPaneVisible = taskPaneVisible;
        }

        public override string OnGetLabel(IRibbonControl control)
        {
            if (_taskPaneVisible())
            {
                return SharedResources.GetString(StringID.Label_Hide);
            }
            return SharedResources.GetString(StringID.Label_Show);
        }

        public override bool OnGetPressed(IRibbonControl control)
        {
            return _taskPaneVisible();
        }
    }
}
