/*
 * Runs a delegate either on a thread-pool task without waiting for it, or synchronously on the WPF
 * dispatcher thread.
 */
using System;
using System.Windows;
using System.Threading.Tasks;

namespace Anwesenheitsprüfung.Concurrency
{
    class ConcurrencyHelper
    {
        public static void RunInBackground(Action func)
        {
            Task.Run(() => { func(); });
        }
        public static void RunInGUI(Action func)
        {
            Application.Current.Dispatcher.Invoke(func);
        }
    }
}
