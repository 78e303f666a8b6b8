/*
 * Selection contract: a kind, a new-selection flag, a context string, two counts, a viewer, and a
 * change event carrying an int and a DMSelectionType.
 */
namespace CoreOutlook
{
    public interface ISelection
    {
        DMSelectionType SelectedType { get; set; }
        bool IsNewSelection { get; set; }
        string Context { get; set; }
        int Count { get; }
        int SelCntNative { get; }
        int RetrieveSelection();
        event System.Action<int, DMSelectionType> SelChangedEvent;
        object Viewer { get; }
    }
}
