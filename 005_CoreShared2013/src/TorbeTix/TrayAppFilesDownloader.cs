/*
 * Binds the base downloader to the configured server URL and the "officeService" name.
 */
using System.Timers;

namespace CoreShared2013.TorbeTix
{
    public class TrayAppFilesDownloader : FilesDownloader
    {
        public TrayAppFilesDownloader() : base(Core.Instance().Config.ServerUrl, "officeService") { }
    }
}
