using System.Windows;
using System.Windows.Controls;

namespace StackWatcher
{
    /// <summary>
    /// Interaction logic for ErrorControl.xaml
    /// </summary>
    public partial class ErrorControl : UserControl
    {
        /// <summary>
        /// Loads the layout from the XAML.
        /// </summary>
        public ErrorControl()
        {
            InitializeComponent();
        }
    }
}
