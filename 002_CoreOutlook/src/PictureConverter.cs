using System.Drawing;
using System.Windows.Forms;

namespace CoreOutlook
{
    /// <summary>
    /// Subclasses AxHost only to reach its protected static picture conversions; it is never
    /// instantiated.
    /// </summary>
    internal class PictureConverter : System.Windows.Forms.AxHost
    {
        private PictureConverter() : base(string.Empty)
        {
        }

        /// <summary>
        /// Ribbon image callbacks expect an IPictureDisp, so a System.Drawing image is converted
        /// here.
        /// </summary>
        public static stdole.IPictureDisp ImageToPictureDisp(System.Drawing.Image image)
        {
            return (stdole.IPictureDisp)System.Windows.Forms.AxHost.GetIPictureDispFromPicture(image);
        }

        public static stdole.IPictureDisp IconToPictureDisp(System.Drawing.Icon icon)
        {
            // Icons go through a Bitmap first because the conversion takes an Image; the picture
            // holds its own copy, so the Bitmap is disposed.
            using (Bitmap bitmap = icon.ToBitmap())
                return ImageToPictureDisp(bitmap);
        }

        public static System.Drawing.Image PictureDispToImage(stdole.IPictureDisp picture)
        {
            return System.Windows.Forms.AxHost.GetPictureFromIPicture(picture);
        }
    }
}
