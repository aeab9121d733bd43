/*
 * Shows every unhandled UI-thread exception to the user, outer message first and then each inner
 * exception down the chain, one message box per level.
 */
using System;
using System.Windows;
using LINQToStackOverflow;
using System.Windows.Threading;

namespace StackWatcher
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message);

            var innerException = e.Exception.InnerException;

            while (innerException != null)
            {
                MessageBox.Show(innerException.Message);

                innerException = innerException.InnerException;
            }

            // Marking it handled keeps the application running instead of letting it terminate.
            e.Handled = true;
            
        }
    }
}
