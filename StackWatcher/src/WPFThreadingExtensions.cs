/*
 * Runs a delegate on a WPF object's dispatcher thread, calling it directly when already there and
 * otherwise blocking on a synchronous Invoke at the given priority.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace StackWatcher
{
    public static class WPFThreadingExtensions
    {
        public static void InvokeIfRequired(this DispatcherObject control, Action methodcall, DispatcherPriority priorityForCall)
        {
            if (control.Dispatcher.Thread != Thread.CurrentThread)
                control.Dispatcher.Invoke(priorityForCall, methodcall);
            else
                methodcall.Invoke();
        }
    }
}
