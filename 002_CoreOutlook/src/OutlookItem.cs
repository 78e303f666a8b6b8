/*
 * Wraps a late-bound Outlook item object and reads its properties by name through reflection, so
 * one class serves every accepted item kind. Alloc checks the runtime type name and builds a
 * wrapper only for the listed item kinds. GetProperty backs most property getters. The SearchKey
 * getter reads a binary MAPI property through the item's PropertyAccessor and turns it into a hex
 * string. ItemCanBeSaved combines Alloc and IsDMItem into a single yes-or-no answer.
 */
using System;
using CoreShared2013;

namespace CoreOutlook
{
    internal class OutlookItem
    {
        /// <summary>
        /// The COM object that every property read goes through; it is set once in the constructor
        /// and exposed unchanged by OutlookObject.
        /// </summary>
        private object _OutlookObject;

        OutlookItem(object item)
        {
            using (var mt = new MethodTracer())
            {
                _OutlookObject = item;
            }
        }

        public Microsoft.Office.Interop.Outlook.OlObjectClass Class
        {
            // The boxed result is unboxed straight into the enum, so a value of another type
            // throws InvalidCastException.
            get { return (Microsoft.Office.Interop.Outlook.OlObjectClass)GetProperty("Class"); }
        }

        public object OutlookObject
        {
            get { return _OutlookObject; }
        }

        public string MessageClass
        {
            get { return (string)GetProperty("MessageClass"); }
        }

        public string EntryID
        {
            get { return (string)GetProperty("EntryID"); }
        }

        public object MAPIOBJECT
        {
            get { return GetProperty("MAPIOBJECT"); }
        }

        public object Parent
        {
            get { return GetProperty("Parent"); }
        }

        public object Attachments
        {
            get { return GetProperty("Attachments"); }
        }

        public bool IsDMItem
        {
            get 
            {
                var result = false;

                using(var mt = new MethodTracer(result))
                {
                    try
                    {

                        // Only a DocumentItem whose Parent is a Folder gives true; any other type
                        // or parent leaves result false, and any exception while reading Parent
                        // also yields false.
                        Microsoft.Office.Interop.Outlook.DocumentItem di = _OutlookObject as Microsoft.Office.Interop.Outlook.DocumentItem;
                        if (di != null)
                        {
                            var parent = di.Parent as Microsoft.Office.Interop.Outlook.Folder;
                            if (parent != null)
                            {
                                result = true;
                            }
                        }
                    }
                    catch
                    {
                        result = false;
                    }

                    return result;
                }
            }
        }

        public object GetProperty(string propertyName)
        {
            using (var mt = new MethodTracer())
            {
                // Binding by name at run time means a member the object lacks makes InvokeMember
                // throw rather than return null.
                return _OutlookObject.GetType().InvokeMember(propertyName,
                System.Reflection.BindingFlags.Instance |
                System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.GetField |
                System.Reflection.BindingFlags.GetProperty,
                null,
                _OutlookObject,
                null);
            }
        }

        private static string ByteArrayToHex(byte[] barray)
        {
            // Each byte becomes two lowercase hex digits, high nibble first: values 0 to 9 add
            // 0x30 to reach '0' to '9', and 10 to 15 add 0x57 to reach 'a' to 'f', so byte 0x3F
            // becomes "3f".
            char[] c = new char[barray.Length * 2];
            byte b;
            for (int i = 0; i < barray.Length; ++i)
            {
                b = ((byte)(barray[i] >> 4));
                c[i * 2] = (char)(b > 9 ? b + 0x57 : b + 0x30);
                b = ((byte)(barray[i] & 0xF));
                c[i * 2 + 1] = (char)(b > 9 ? b + 0x57 : b + 0x30);
            }
            return new string(c);
        }

        public byte[] GetBinaryMAPIProperty(int property)
        {
            var pa = GetProperty("PropertyAccessor") as Microsoft.Office.Interop.Outlook.PropertyAccessor;
            if (pa != null)
            {
                // The tag is formatted as uppercase hex with no zero padding, so 26 gives the
                // suffix "0x1A".
                string propertyString = "http://schemas.microsoft.com/mapi/proptag/0x" + property.ToString("X");
                // The cast throws if the stored value is not a byte array; a missing
                // PropertyAccessor returns null instead.
                byte[] bArray = (byte[])pa.GetProperty(propertyString);
                return bArray;
            }
            return null;
        }

        public string SearchKey
        {
            get
            {
                string hex = "";
                try
                {
                    // A null array makes ByteArrayToHex throw, so the catch turns a missing
                    // accessor, a missing property or a wrong value type into an empty string.
                    var byteArr = GetBinaryMAPIProperty(0x30200102);
                    hex = ByteArrayToHex(byteArr);
                }
                catch (Exception)
                {
                    hex = "";
                }
                return hex;
            }
        }


        public static OutlookItem Alloc(object item)
        {
            // TypeName gives the object's runtime type name as a string, which is matched against
            // the accepted item kinds below.
            string type = Microsoft.VisualBasic.Information.TypeName(item);
            switch (type)
            {
                case "MailItem":
                case "ReportItem":
                case "DocumentItem":
                case "MeetingItem":
                case "PostItem":
                case "AppointmentItem":
                case "TaskItem":
                case "TaskRequestItem":
                    return new OutlookItem(item);
                default:
                    // Unrecognised types are logged and give null, which ItemCanBeSaved treats as
                    // not savable.
                    Logger.Info("Object type " + type + " item not identified as a valid Outlook item");
                    return null;
            }
        }

        public static bool ItemCanBeSaved(object item)
        {
            var result = true;

            using(var mt = new MethodTracer(result))
            {
                OutlookItem oi = Alloc(item);
                // An item is savable only when Alloc accepts its type and IsDMItem is false.
                if (oi == null || oi.IsDMItem)
                {
                    result = false;
                }
                return result;
            }
        }

    }
}
