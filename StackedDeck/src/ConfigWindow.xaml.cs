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
				SDConfig _Config = SDConfig.LoadConfiguration();
				// A missing configuration starts from defaults, so every field below is always set
				// before saving.
				if (_Config == null)
					_Config = new SDConfig();
				_Config.UseProxy = (chkUseProxy.IsChecked.HasValue) ? chkUseProxy.IsChecked.Value : false;
				_Config.ProxyAddress = txtProxyAddress.Text;
				_Config.ProxyPassword = pwProxyPassword.Password;
				_Config.ProxyUsername = txtProxyUsername.Text;
				// Index 0 and no selection (-1) both store 1; index n above 0 stores n + 1.
				// Window_Loaded reverses this by selecting PollingFrequency - 1, so a stored 1
				// shows index 0.
				if (cmbPollingFrequency.SelectedIndex > 0)
					_Config.PollingFrequency = cmbPollingFrequency.SelectedIndex + 1;
				else
					_Config.PollingFrequency = 1;
				_Config.SaveConfiguration();
				// The dialog closes only when saving succeeds; on failure it stays open behind the
				// error window.
				this.Close();
			}
			catch (Exception ex)
			{
				ErrorWindow _Window = new ErrorWindow();
				_Window.ShowErrorDialog(ex);
			}
		}
		void Window_Loaded(object sender, RoutedEventArgs e)
		{
			SDConfig _Config = SDConfig.LoadConfiguration();
			if (_Config != null)
			{
				chkUseProxy.IsChecked = _Config.UseProxy;
				txtProxyAddress.Text = _Config.ProxyAddress;
				txtProxyUsername.Text = _Config.ProxyUsername;
				pwProxyPassword.Password = _Config.ProxyPassword;
				// A stored PollingFrequency of 0 selects -1, which leaves the list with no
				// selection.
				cmbPollingFrequency.SelectedIndex = (_Config.PollingFrequency) - 1;

			}
		}
	}
}
