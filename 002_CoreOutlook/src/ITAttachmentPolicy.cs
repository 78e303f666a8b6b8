/*
 * Attachment policy values numbered 0 to 2, so the default is NONE.
 */
namespace CoreOutlook
{
    public enum ITAttachmentPolicy
    {
        NONE = 0,
        PROMPT = 1,
        UPLOADTOCORE = 2,
    }
}
