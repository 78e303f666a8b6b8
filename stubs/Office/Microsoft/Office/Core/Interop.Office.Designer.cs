// Stand-in for the Office interop assemblies (not the real Office): the types the add-ins call, with their shapes.
namespace Microsoft.Office.Core {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Tests a tri-state value to see if it is either true or false.
    /// </summary>
    public enum MsoTriState {
        
        /// <summary>
        /// Value is false. Does not apply to fill-property methods.
        /// </summary>
        msoFalse = 0,
        
        /// <summary>
        /// Value is true.
        /// </summary>
        msoTrue = -1,
        
        msoCTrue = 1,
        
        /// <summary>
        /// Toggle value.
        /// </summary>
        msoTriStateToggle = -3,
        
        /// <summary>
        /// Mixed tri-state value.
        /// </summary>
        msoTriStateMixed = -2,
    }
    
    /// <summary>
    /// Represents the Ribbon user interface (UI). If for some reason the ribbon must be explicitly refreshed to reflect new state (that Microsoft Office Fluent UI is not already aware of in its default tracking of element conditions) then Invalidate can be called on this interface. This interface is provided through the ribbon callback in case you are detached from the original element through which you wish to refresh the ribbon.
    /// </summary>
    [Guid("000C03A7-0000-0000-C000-000000000046")]
    public interface IRibbonUI {
        
        [DispId(1)]
        void Invalidate();

        [DispId(2)]
        void InvalidateControl([In, MarshalAs(UnmanagedType.BStr)] string ControlID);

        [DispId(3)]
        void InvalidateControlMso([In, MarshalAs(UnmanagedType.BStr)] string ControlID);
    }
}
