/*
 * Removes entries whose path contains ".otcoresettings" from the recent-files list on
 * Config.instance. The removal runs on a new thread after a one-second wait, so the caller returns
 * at once, and a lock keeps overlapping removals from running together.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace CoreShared2013
{
    public static class CleanRecent
    {
        static object recentLock = new object();
        public static void RemoveFileFromRecent(dynamic doc)
        {
            // A null doc, or a path without the marker, leaves the list untouched. Each matching
            // call starts its own thread.
            if (doc != null && doc.Path.Contains(".otcoresettings"))
            {
                Thread t = new Thread(() =>
                {
                    Thread.Sleep(1000);
                    RemoveRecent();
                });
                t.Start();
            }
        }

        static void RemoveRecent()
        {
            lock (recentLock)
            {
                try
                {
                    if (Config.instance != null)
                    {
                        Logger.Info("Removing Recent Files");
                        dynamic recentfiles = ((dynamic)Config.instance).RecentFiles;
                        // Entries are matched and deleted through late binding. A missing Path or
                        // Delete member throws at run time, lands in the catch below and is only
                        // logged.
                        if (recentfiles != null)
                            foreach (dynamic x in recentfiles)
                                if (x.Path.Contains(".otcoresettings"))
                                    x.Delete();

                    }
                }
                catch (Exception e)
                {
                    Logger.Error("Error Removing Recent Files", e);
                }
            }
        }
    }
}
