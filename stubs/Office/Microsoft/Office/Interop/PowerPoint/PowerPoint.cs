// Stand-in for the Office interop assemblies (not the real Office): the PowerPoint types the add-in calls, with their shapes.
namespace Microsoft.Office.Interop.PowerPoint
{
    public interface Presentation
    {
    }

    public interface Selection
    {
    }

    public enum PpViewType
    {
        ppViewSlide = 1,
        ppViewSlideMaster = 2,
        ppViewNormal = 9
    }
}
