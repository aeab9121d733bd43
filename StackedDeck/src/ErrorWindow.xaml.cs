/*
 * Shows a modal error dialog. ShowErrorDialog puts the exception message up top and the stack
 * traces of the whole inner-exception chain in a details box, which the View Details checkbox
 * shows or collapses.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace StackedDeck
{
	/// <summary>
	/// Interaction logic for ErrorWindow.xaml
	/// </summary>
	public partial class ErrorWindow : Window
	{
		public ErrorWindow()
		{
			this.InitializeComponent();

		}

		void btnClose_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.Close();
		}

		public void ShowMessage(string message)
		{
			this.txtMessage.Text = message;
			this.ShowDialog();
		}

		void chkViewDetails_Checked(object sender, RoutedEventArgs e)
		{
			this.txtErrorDetails.Visibility = Visibility.Visible;
		}
		public void ShowErrorDialog(System.Exception ex)
		{
			this.txtMessage.Text = ex.Message;
			this.txtErrorDetails.Text = ex.StackTrace;
			System.Exception innerException = ex.InnerException;
			// Walks from the outermost to the innermost inner exception, adding each message and
			// trace on new lines.
			while (innerException != null)
			{
				string newText = Environment.NewLine + innerException.Message;
				newText += Environment.NewLine + "StackTrace: " + innerException.StackTrace;
				this.txtErrorDetails.Text += newText;
				innerException = innerException.InnerException;
			}

			// Blocks until the user closes the window.
			this.ShowDialog();
		}

		void chkViewDetails_Unchecked(object sender, RoutedEventArgs e)
		{
			this.txtErrorDetails.Visibility = Visibility.Collapsed;
		}
	}
}
