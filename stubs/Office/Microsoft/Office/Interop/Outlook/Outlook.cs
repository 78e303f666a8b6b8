// Stand-in for the Office interop assemblies (not the real Office): the Outlook types the add-in calls, with their shapes.
namespace Microsoft.Office.Interop.Outlook
{
    public interface Explorer
    {
    }

    public interface Inspector
    {
    }

    public interface Items : System.Collections.IEnumerable
    {
    }

    public interface UserProperty
    {
    }

    public interface PropertyAccessor
    {
    }
}
