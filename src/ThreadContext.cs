/*
 * Runs an action on the WPF application's UI thread, directly if already there, otherwise through
 * the dispatcher.
 */
using System;

namespace Lic3Conf
{
    public static class ThreadContext
    {
        public static void InvokeOnUiThread(Action action)
        {
            if (System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                // Dispatcher.Invoke blocks the calling thread until the action has finished on the
                // UI thread.
                System.Windows.Application.Current.Dispatcher.Invoke(action);
            }
        }
    }
}
