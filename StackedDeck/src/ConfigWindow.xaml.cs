/*
 * Lets the user edit proxy settings and the polling frequency. Window_Loaded fills the controls
 * from the stored SDConfig. btnSave_Click writes the controls back, saves the config and closes
 * the window, or shows an ErrorWindow if anything throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace StackedDeck
{
	/// <summary>
	/// Interaction logic for ConfigWindow.xaml
	/// </summary>
	public partial class ConfigWindow : Window
	{
		public ConfigWindow()
		{
			this.InitializeComponent();

		}
		
		void btnSave_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				SDConfig config = SDConfig.LoadConfiguration();
				// Starts from a new SDConfig when nothing loads.
				if (config == null)
					config = new SDConfig();
				// An indeterminate checkbox, where IsChecked is null, counts as unchecked.
				config.UseProxy = (chkUseProxy.IsChecked.HasValue) ? chkUseProxy.IsChecked.Value : false;
				config.ProxyAddress = txtProxyAddress.Text;
				config.ProxyPassword = pwProxyPassword.Password;
				config.ProxyUsername = txtProxyUsername.Text;
				// Both index 0 and no selection (-1) give a frequency of 1; otherwise index 2
				// gives 3. This matches Window_Loaded subtracting 1 when it restores the
				// selection.
				if (cmbPollingFrequency.SelectedIndex > 0)
					config.PollingFrequency = cmbPollingFrequency.SelectedIndex + 1;
				else
					config.PollingFrequency = 1;
				config.SaveConfiguration();
				this.Close();
			}
			catch (Exception ex)
			{
				ErrorWindow window = new ErrorWindow();
				window.ShowErrorDialog(ex);
			}
		}
		void Window_Loaded(object sender, RoutedEventArgs e)
		{
			SDConfig config = SDConfig.LoadConfiguration();
			if (config != null)
			{
				chkUseProxy.IsChecked = config.UseProxy;
				txtProxyAddress.Text = config.ProxyAddress;
				txtProxyUsername.Text = config.ProxyUsername;
				pwProxyPassword.Password = config.ProxyPassword;
				cmbPollingFrequency.SelectedIndex = (config.PollingFrequency) - 1;

			}
		}
	}
}
