/*
 * Code-behind for an error popup control; its constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace StackWatcher
{
    public partial class ErrorPopup : UserControl
    {
        public ErrorPopup()
        {
            InitializeComponent();
        }
    }
}
