namespace CoreOutlook.Properties
{

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((object.ReferenceEquals(resourceMan, null)))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CoreOutlook.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string ComposeMailRibbon
        {
            get
            {
                return ResourceManager.GetString("ComposeMailRibbon", resourceCulture);
            }
        }

        public static System.Drawing.Bitmap email_core_icon_blue_60
        {
            get
            {
                object obj = ResourceManager.GetObject("email_core_icon_blue_60", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static System.Drawing.Bitmap email_header_logo
        {
            get
            {
                object obj = ResourceManager.GetObject("email_header_logo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        public static string ExplorerRibbon
        {
            get
            {
                return ResourceManager.GetString("ExplorerRibbon", resourceCulture);
            }
        }

        public static string ReadMailRibbon
        {
            get
            {
                return ResourceManager.GetString("ReadMailRibbon", resourceCulture);
            }
        }
    }
}
