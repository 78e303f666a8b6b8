/*
 * Declares the contracts between ribbon controls and the code behind them: a set of callbacks that
 * answers each per-control query and action, an entry point that maps a control to its handler and
 * returns UI markup by id, and file operations by path.
 */
using Microsoft.Office.Core;

namespace CoreShared2013
{
    /// <summary>
    /// Abstract away the IRibbonCommandCallbackBase interface just in case we change the interface implementation down the road.
    /// </summary>
    public interface IRibbonCommandCallbackBase
    {
        string GetContent(IRibbonControl control);
        void OnAction (IRibbonControl control);
        void OnActionWithBool(IRibbonControl control, bool value);
        bool GetVisible(IRibbonControl control);
        bool GetEnabled(IRibbonControl control);
        /// <summary>
        /// This returns a System.Drawing.Image, so implementers need the System.Drawing assembly
        /// rather than an Office image type.
        /// </summary>
        System.Drawing.Image GetImage(IRibbonControl control);
        string GetLabel(IRibbonControl control);
        string GetScreenTip(IRibbonControl control);
        bool CanHandleCommand(IRibbonControl control);
        bool GetPressed(IRibbonControl control);
        string GetKeyTip(IRibbonControl control);
        string GetSuperTip(IRibbonControl control);
        string GetDescription(IRibbonControl control);
        bool GetShowImage(IRibbonControl control);
        bool GetShowLabel(IRibbonControl control);
        /// <summary>
        /// The size comes back as a plain int, not an Office enum, so the implementer decides what
        /// each number means.
        /// </summary>
        int GetSize(IRibbonControl control);
        string GetTitle(IRibbonControl control);
        string GetHelperText(IRibbonControl control);
    }

    public interface IAppInt
    {
        IRibbonCommandCallbackBase GetCommandHandler(IRibbonControl control);

        string GetUIXML(string id);
    }

    public interface IAppIntOperations
    {
        void OpenFile(string path);
        void SaveFile(string path);
        void InsertPicture(string path);
        void InsertFile(string path);
        string GetFilePath();
        string GetFileDirectory();
        void CloseFile();
    }
}
