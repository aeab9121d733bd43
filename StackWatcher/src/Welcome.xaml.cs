/*
 * Shows the welcome window and, when it closes, brings back and focuses its owner window if one
 * was set.
 */
using System;
using System.Windows;

namespace StackWatcher
{
    /// <summary>
    /// Interaction logic for Welcome.xaml
    /// </summary>
    public partial class Welcome : Window
    {
        public Welcome()
        {
            InitializeComponent();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (this.Owner != null)
            {
                Owner.Show();
                Owner.Activate();
            }
        }
    }
}
