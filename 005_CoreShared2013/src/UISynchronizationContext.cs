/*
 * Keeps one WindowsFormsSynchronizationContext for the add-in and installs it on threads that have
 * none, so async continuations started on those threads resume through it.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace CoreShared2013
{
    public class UISynchronizationContext
    { 
        private static SynchronizationContext _syncContext;
        public static void SetThreadContext()
        {
            try
            {
                // The first call on a thread with no context creates and stores one. If that
                // thread already has a context, nothing is stored and GetUISynchronizationContext
                // keeps returning null.
                if (_syncContext == null)
                {
                    if (SynchronizationContext.Current == null)
                    {
                        _syncContext = new WindowsFormsSynchronizationContext();
                        SynchronizationContext.SetSynchronizationContext(_syncContext);
                    }
                }
                else
                {
                    if (SynchronizationContext.Current == null)
                    {
                        SynchronizationContext.SetSynchronizationContext(_syncContext);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }

        public static SynchronizationContext GetUISynchronizationContext()
        {
            return _syncContext;
        }
    }


}
