/*
 * Returns true for null, empty, or any string that Trim reduces to empty.
 */
namespace CoreOutlook
{
    public static class StringHelper
    {
        public static bool IsNullOrWhiteSpace(string s)
        {
            if (s == null)
                return true;
            return (s.Trim() == string.Empty);
        }
    }
}
