/*
 * Recognises paths that contain a settings marker, and pulls the first two backslash-led digit
 * runs out of a path to use as user and document IDs.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace CoreShared2013.TorbeTix
{
    public partial class Core
    {
        private bool IsCorePath(string path)
        {
            bool result = false;

            if (path.Contains(".otcoresettings"))
                result = true;

            return result;
        }
                
        public void GetUserIDDocID(string path, ref string userID, ref string docID)
        {
            try
            {
                userID = "";
                docID = "";

                // Each match is a backslash followed by digits, and TrimStart drops the backslash.
                // For example, "C:\root\12\345\a.otcoresettings" gives userID "12" and docID
                // "345". When there is no match, the value is an empty string.
                string pattern = @"(\\\d+)";
                char[] charsToTrim = { '\\' };

                Match m = Regex.Match(path, pattern);
                userID = m.Value.TrimStart(charsToTrim);
                m = m.NextMatch();
                docID = m.Value.TrimStart(charsToTrim);
            }
            catch (Exception e)
            {
                userID = "UserID Error";
                docID = "DocID Error";
            }
        }
    }
}
