/*
 * Shows an error dialog whose message and detail text live in the child errorControl's text box
 * and rich text box, and makes its Owner window usable again when it closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace StackWatcher
{
    /// <summary>
    /// Interaction logic for ErrorWindow.xaml
    /// </summary>
    public partial class ErrorWindow : Window
    {
        public ErrorWindow()
        {
            InitializeComponent();
        }

        public string ErrorDetail
        {
            get
            {
                // Reads the whole rich text document from start to end as plain text, so any
                // formatting is lost.
                return new System.Windows.Documents.TextRange(errorControl.rtfError.Document.ContentStart, errorControl.rtfError.Document.ContentEnd).Text;
            }

            set
            {
                // Appends rather than replaces, so setting this twice shows both texts one after
                // the other.
                errorControl.rtfError.AppendText(value);
            }
        }

        public string ErrorMessage
        {
            get
            {
                return errorControl.txtErrorMessage.Text;
            }
            set
            {
                errorControl.txtErrorMessage.Text = value;
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Owner must be set before the window closes, because a null Owner makes this line
            // throw.
            Owner.IsEnabled = true;
        }


    }
}
