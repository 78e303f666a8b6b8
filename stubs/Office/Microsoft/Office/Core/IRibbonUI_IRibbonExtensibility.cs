// Stand-in for the Office interop assemblies (not the real Office): the types the add-ins call, with their shapes.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace Microsoft.Office.Core
{
    [Guid("000C0396-0000-0000-C000-000000000046")]
    public interface IRibbonExtensibility
    {
        /// <summary>
        /// The host calls this with a ribbon id and expects the markup string back; DispId 1 must
        /// stay fixed for dispatch.
        /// </summary>
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCustomUI([In, MarshalAs(UnmanagedType.BStr)] string RibbonID);
    }
}
