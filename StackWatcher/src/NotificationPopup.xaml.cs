/*
 * Code-behind for the notification balloon. It opens clicked question links in the default browser
 * and closes the balloon of its parent TaskbarIcon when the close image is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using H.NotifyIcon;
using System.Windows.Navigation;

namespace StackWatcher
{
    /// <summary>
    /// Interaction logic for NotificationPopup.xaml
    /// </summary>
    public partial class NotificationPopup : UserControl
    {

        public NotificationPopup()
        {
            InitializeComponent();
        }

        private void questionLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var link = (Hyperlink)sender;
            string uri = link.NavigateUri.ToString();
            // Hands the link to DefaultBrowser.Open, which starts the registry's HTTP handler with
            // the URI quoted.
            DefaultBrowser.Open(uri);
            // Marks the event handled so the framework does not attempt its own navigation as
            // well.
            e.Handled = true;
        }

        private void imgClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Finds the tray icon hosting this popup and closes its balloon.
            TaskbarIcon taskBarIcon = TaskbarIcon.GetParentTaskbarIcon(this);
            taskBarIcon.CloseBalloon();
        }


    }
}
