/*
 * Four selection kinds; the default value 0 is DMMessage, not Undefined.
 */
namespace CoreOutlook
{
    public enum DMSelectionType
    {
        DMMessage,
        DMNonMessage,
        NonDMItem,
        Undefined
    }
}
