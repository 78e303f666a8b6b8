/*
 * Describes a verb: its display name, id, the document types it applies to, whether multiple
 * selection is allowed, and its string flags.
 */
using System;
using Microsoft.Office.Core;

namespace CoreShared2013
{
    public enum DocType { OUTLOOK_MAIL, OTHER_DOC, FOLDER };

    public struct Verb
    {
        public String DisplayName;

        public String ID;

        public DocType[] DocTypes;

        public bool AllowMultiple;

        public String[] Flags;
    }
}
