// Stand-in for the Office interop assemblies (not the real Office): the shared Office types the add-ins call.
namespace Microsoft.Office.Core
{
    public interface CommandBars
    {
        bool GetEnabledMso(string idMso);
    }
}
