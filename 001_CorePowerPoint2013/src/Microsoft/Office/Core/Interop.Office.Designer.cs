namespace Microsoft.Office.Core {
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Tests a tri-state value to see if it is either true or false.
    /// </summary>
    [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoTriState")]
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
    /// Provides access to the control associated with a user interface (UI) element on a ribbon. This interface can be used to determine which control is associated with an item, for example.
    /// </summary>
    [ComImport()]
    [Guid("000C0395-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    public interface IRibbonControl {
        
        /// <summary>
        /// Returns the XML control identifier of the associated control.
        /// </summary>
        string Id {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
    
    /// <summary>
    /// Represents the Ribbon user interface (UI). If for some reason the ribbon must be explicitly refreshed to reflect new state (that Microsoft Office Fluent UI is not already aware of in its default tracking of element conditions) then Invalidate can be called on this interface. This interface is provided through the ribbon callback in case you are detached from the original element through which you wish to refresh the ribbon.
    /// </summary>
    [ComImport()]
    [Guid("000C03A7-0000-0000-C000-000000000046")]
    [TypeIdentifier()]
    public interface IRibbonUI {
        
        [DispId(1)]
        void Invalidate();
    }
}
