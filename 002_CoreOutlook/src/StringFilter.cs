/*
 * Decides whether a string matches any of a list of patterns, where a pattern ending in an
 * asterisk matches by prefix and any other pattern must be equal under CompareTo.
 * GetFiltersFromRegistry builds such a list from the string values under one registry key, read
 * from either the machine or the user hive.
 */
using System.Collections.Generic;
using Microsoft.Win32;

namespace CoreOutlook
{
    public class StringFilter
    {
        private List<string> _Filters = new List<string>(10);

        public void AddFilter(string filter)
        {
            _Filters.Add(filter);
        }

        /// <summary>
        /// Stops at the first matching pattern; with no patterns loaded, it returns false.
        /// </summary>
        public bool IsFiltered(string str)
        {
            bool bIsFiltered = false;
            foreach (string filter in _Filters)
            {
                // Only a trailing asterisk acts as a wildcard, so with "Inbox*" both "Inbox" and
                // "Inbox2" match, and an asterisk anywhere else is compared literally.
                if (filter.EndsWith("*"))
                {
                    if (str.StartsWith(filter.Substring(0, filter.Length - 1)))
                    {
                        bIsFiltered = true;
                        break;
                    }
                }
                else
                {
                    if (filter.CompareTo(str) == 0)
                    {
                        bIsFiltered = true;
                        break;
                    }
                }
            }
            return bIsFiltered;
        }

        // If bHKLM is true then get the filters from HKEY_LOCAL_MACHINE.
        // Otherwise get from HKEY_CURRENT_USER.
        public static StringFilter GetFiltersFromRegistry(string registryLocation, bool bHKLM)
        {
            RegistryKey rkRoot;
            if (bHKLM)
            {
                rkRoot = Registry.LocalMachine; // HKEY_LOCAL_MACHINE
            }
            else
            {
                rkRoot = Registry.CurrentUser; // HKEY_CURRENT_USER
            }
            StringFilter filter = new StringFilter();
            // A missing key yields null, and the method then returns an empty filter that matches
            // nothing.
            RegistryKey rkFilters = rkRoot.OpenSubKey(registryLocation);
            if (rkFilters != null)
            {
                foreach (string filterName in rkFilters.GetValueNames())
                {
                    try
                    {
                        // Values that are not strings, such as DWORDs, become null and are
                        // skipped, and a value that fails to read is ignored, so the rest still
                        // load.
                        string strFilter = rkFilters.GetValue(filterName) as string;
                        if (strFilter != null)
                        {
                            filter.AddFilter(strFilter);
                        }
                    }
                    catch { }
                }
                rkFilters.Close();
            }
            return filter;
        }
    }
}
