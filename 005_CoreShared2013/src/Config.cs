/*
 * Holds process-wide settings: fixed names and a local URL for the core process, the host object,
 * and which Office application it is. Initialize must run first; it sets the resource culture
 * once, stores the host instance and maps the application name to an App value. The registry
 * helpers feed get_Office_culture, which reads the Office version from ClassesRoot and the UI
 * language from CurrentUser, falling back to "en" at each step.
 */
using Microsoft.Win32;
using System.Globalization;
using System.Threading;

namespace CoreShared2013
{
    public static class Config
    {
        public const string trayUrl = "http://localhost:51617";
        public const string coreFolder = ".otcoresettings";
        public const string coreProcess = "AlraViaCore";
        public const string coreExecutable = "AlraViaCore.exe";

        /// <summary>
        /// Root selectors for the registry helpers; any value other than HKLM or HKCR falls through
        /// to CurrentUser.
        /// </summary>
        private const int HKCR = 0;
        private const int HKCU = 1;
        private const int HKLM = 2;


        private static object currentInstance = null;
        public static object instance { get { return currentInstance; } }
        private static App currentApp;
        public static App app { get { return currentApp; } }

        public static void Initialize(dynamic instance, string appname)
        {
            SetCulture();
            currentInstance = instance;
            instance.GetType();
            // String switch cases match exactly and case-sensitively; any other name leaves
            // currentApp at its previous value, which is the enum default if no earlier call
            // matched.
            switch (appname)
            {
                case ("Word"):
                    currentApp = App.Word;
                    break;
                case ("Excel"):
                    currentApp = App.Excel;
                    break;
                case ("PowerPoint"):
                    currentApp = App.PowerPoint;
                    break;
            }
        }

        /// <summary>
        /// Returns "" for a missing key, a missing value or a value that is not a string, since the
        /// failed cast is caught; an empty strRegName reads the key's default value.
        /// </summary>
        private static string get_reg_string(int nRoot, string strRegKey, string strRegName)
        {
            string strTemp = "";
            RegistryKey RegKeyRoot;
            if (nRoot == HKLM)
            {
                RegKeyRoot = Registry.LocalMachine;
            }
            else if (nRoot == HKCR)
            {
                RegKeyRoot = Registry.ClassesRoot;
            }
            else
            {
                RegKeyRoot = Registry.CurrentUser;
            }
            RegistryKey regKey = RegKeyRoot.OpenSubKey(strRegKey);
            if (regKey == null)
            {
                return strTemp;
            }
            try
            {
                strTemp = (string)regKey.GetValue(strRegName);
                regKey.Close();
                if (strTemp == null)
                {
                    strTemp = "";
                }
                return strTemp;
            }
            catch (System.Exception)
            {
                regKey.Close();
                return strTemp;
            }
        }

        /// <summary>
        /// Same lookup as get_reg_string but returns -1 when the key or value is missing or the
        /// value is not a boxed int, so -1 doubles as the not-found marker.
        /// </summary>
        private static int get_reg_int(int nRoot, string strRegKey, string strRegName)
        {
            int nTemp = -1;
            RegistryKey RegKeyRoot = null;
            if (nRoot == HKLM)
            {
                RegKeyRoot = Registry.LocalMachine;
            }
            else if (nRoot == HKCR)
            {
                RegKeyRoot = Registry.ClassesRoot;
            }
            else
            {
                RegKeyRoot = Registry.CurrentUser;
            }
            RegistryKey regKey = RegKeyRoot.OpenSubKey(strRegKey);
            if (regKey == null)
            {
                return nTemp;
            }
            try
            {
                nTemp = (int)regKey.GetValue(strRegName);
                regKey.Close();
                return nTemp;
            }
            catch (System.Exception)
            {
                regKey.Close();
                return nTemp;
            }
        }

        static string get_Office_culture()
        {
            string strCultureName = "en";
            string sKey = get_reg_string(HKCR, "Word.Application\\CurVer", "");
            if (sKey.Length == 0)
            {
                sKey = get_reg_string(HKCR, "Excel.Application\\CurVer", "");
            }
            if (sKey.Length == 0)
            {
                sKey = get_reg_string(HKCR, "PowerPoint.Application\\CurVer", "");
            }
            if (sKey.Length == 0)
            {
                return "en";
            }
            // CurVer holds a ProgID such as Word.Application.15; the part after the last dot plus
            // ".0" gives 15.0, which names the per-version Office key under CurrentUser.
            int nDot = sKey.LastIndexOf('.');
            if (nDot == -1)
            {
                return "en";
            }
            string sVersion = sKey.Substring(nDot + 1) + ".0";
            string sCommonKey = "Software\\Microsoft\\Office\\" + sVersion + "\\Common\\LanguageResources";
            // UILanguage is tried before InstallLanguage; only when both are missing does the
            // method fall back to "en".
            int lcid = get_reg_int(HKCU, sCommonKey, "UILanguage");
            if (lcid == -1)
            {
                lcid = get_reg_int(HKCU, sCommonKey, "InstallLanguage");
            }
            if (lcid == -1)
            {
                return "en";
            }
            CultureInfo ci = new CultureInfo(lcid);
            // Only the two-letter language is returned, so regional variants of one language give
            // the same result.
            strCultureName = ci.TwoLetterISOLanguageName;
            return strCultureName;
        }

        private static void SetCulture()
        {
            // Only the first call sets the culture, so later Initialize calls keep it even if the
            // thread's UI culture has changed.
            if (Properties.Resources.Culture == null)
            {
                Properties.Resources.Culture = Thread.CurrentThread.CurrentUICulture;
            }
        }
    }
}
