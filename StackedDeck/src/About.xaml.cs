using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace StackedDeck
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Not wired in the markup, which uses PreviewMouseDown on each link instead (a Hyperlink
        /// handles the left button before its MouseDown); opens whatever URI the link carries.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            DefaultBrowser.Open(e.Uri.ToString());
        }

        /// <summary>
        /// The window has no system chrome (WindowStyle None), so this image is the only close
        /// control.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Hyperlink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Each link has its own handler because the target address is fixed here, not taken
            // from the Hyperlink.
            DefaultBrowser.Open("http://www.author-site.example");
        }

        private void Hyperlink_MouseDown_1(object sender, MouseButtonEventArgs e)
        {
            DefaultBrowser.Open("http://www.opensource.org/licenses/mit-license.php");
        }

        private void Hyperlink_MouseDown_2(object sender, MouseButtonEventArgs e)
        {
            DefaultBrowser.Open("http://www.bitbucket.org/sample-user/stackeddeck");
        }             
    }
}
