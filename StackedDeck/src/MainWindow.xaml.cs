/*
 * Main window that shows one question column per saved or added site and tag. On load it reads the
 * config, queues the fetch of the site list, and rebuilds the saved columns. A site's tag list is
 * fetched once and cached for later columns on that site. Adding, retagging or closing a column
 * writes the tag layout back into the shared config and saves it. Most handlers catch every
 * exception and show it in an error window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Serialization;
using StackedDeck.Properties;
using LINQToStackOverflow;
using System.Windows.Threading;

namespace StackedDeck
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shared with each column and replaced whenever the config is reloaded from disk.
        /// </summary>
        SDConfig _config;
        /// <summary>
        /// Cache of tag names per site, filled by GetSiteTags so each site is fetched once.
        /// </summary>
        Dictionary<Site, List<String>> _tagDictionary = new Dictionary<Site, List<String>>();

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {           
            try
            {
                //Load settings
                _config = SDConfig.LoadConfiguration();

                // Both of these read _config, so it must be loaded first. The site list is only
                // queued here, so saved columns are built before the combo box fills.
                LoadSESites();
                LoadColumns();

                cmbSites.Focus();
            }
            catch (Exception ex)
            {
                ErrorWindow window = new ErrorWindow();
                window.ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// Queues the site fetch on the window's dispatcher. The call returns at once, and the work
        /// runs later on the UI thread.
        /// </summary>
        private void LoadSESites()
        {
            //Make sure this is happening async
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                List<Site> sites;

                try
                {                        
                    // With no config, or with the proxy turned off, the sites are fetched without
                    // the proxy client.
                    sites = null;
                    //try with the proxy if it's set
                    if (_config != null && _config.UseProxy)
                    {                            
                        if (_config.UseProxy)
                            sites = StackOverflowContext.Sites(_config.Client).Select(s => s).ToList();
                    }
                    else
                        sites = StackOverflowContext.Sites().Select(s => s).ToList();

                    cmbSites.ItemsSource = sites;
                }
                catch (Exception ex)
                {
                    ErrorWindow window = new ErrorWindow();
                    window.ShowErrorDialog(ex);
                }
            }));
        }

        /// <summary>
        /// A cached site gets its list at once. Otherwise the fetch is queued and the column
        /// receives its list when that queued work runs.
        /// </summary>
        private void GetSiteTags(QuestionColumn column)
        {
            if (!_tagDictionary.ContainsKey(column.RequestSite))
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        // Checked again because two columns on the same site can both queue a
                        // fetch before either runs. The second then reuses the first one's result
                        // instead of adding a duplicate key.
                        if (!_tagDictionary.ContainsKey(column.RequestSite))
                        {
                            StackOverflowContext context = new StackOverflowContext(_config.APIKey, column.RequestSite);
                            // Asks for tags sorted by name with a page size of 100 and keeps only
                            // their names.
                            var tags = context.Tags.Where(t => t.SortBy == TagSortType.Name && t.PageSize == 100).ToList().Select(t => t.Name).ToList();
                            _tagDictionary.Add(column.RequestSite, tags);
                        }
                        column.TagList = _tagDictionary[column.RequestSite];
                    }
                    catch (Exception ex)
                    {
                        ErrorWindow window = new ErrorWindow();
                        window.ShowErrorDialog(ex);
                    }
                }));

                return;
            }

            column.TagList = _tagDictionary[column.RequestSite];
        }

        private void btnAddColumn_Click(object sender, RoutedEventArgs e)
        {
            if (cmbSites.SelectedItem != null)
                AddColumn(null, (Site)cmbSites.SelectedItem);
            else
            {
                ErrorWindow window = new ErrorWindow();
                window.ShowMessage("Please select a site.");
            }
        }

        /// <summary>
        /// A null or empty tag gives an untagged column. Returns null on failure, after the error
        /// has been shown.
        /// </summary>
        private QuestionColumn AddColumn(String tag, Site site)
        {
            try
            {
                QuestionColumn column;
                if (String.IsNullOrEmpty(tag))
                    column = new QuestionColumn();
                else
                    column = new QuestionColumn(tag);

                column.Closed += new QuestionColumn.ColumnClosed(column_Closed);
                column.TagUpdated += new QuestionColumn.TagUpdatedHandler(column_TagUpdated);
                // Uses the count before adding, so with two columns present the new one is named
                // Column2.
                column.Name = "Column" + ColumnPanel.Children.Count.ToString();
                column.RequestSite = site;
                column.Config = _config;
                ColumnPanel.Children.Add(column);
                DockPanel.SetDock(column, Dock.Left);

                // Called after RequestSite is set, because the tag lookup is keyed on it.
                GetSiteTags(column);

                return column;
            }
            catch (Exception ex)
            {
                ErrorWindow window = new ErrorWindow();
                window.ShowErrorDialog(ex);

                return null;
            }
        }

        /// <summary>
        /// Rebuilds the saved layout from scratch out of every column in panel order, then saves
        /// it. Closed columns drop out, and each site's list follows column order.
        /// </summary>
        void column_TagUpdated(object sender, EventArgs e)
        {
            try
            {
                _config.Tags = new Dictionary<Site, List<String>>();
                foreach(QuestionColumn c in ColumnPanel.Children)
                {
                    if (!_config.Tags.ContainsKey(c.RequestSite))
                        _config.Tags.Add(c.RequestSite, new List<string>());

                    // Two columns with the same site and tag both add an entry, so that tag is
                    // saved twice.
                    _config.Tags[c.RequestSite].Add(c.QuestionTag);
                }

                _config.SaveConfiguration();
            }
            catch (Exception ex)
            {
                ErrorWindow window = new ErrorWindow();
                window.ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// Each saved site and tag pair becomes a column that starts requesting at once. A column
        /// that failed to build comes back null and is skipped.
        /// </summary>
        private void LoadColumns()
        {
            try
            {
                if (_config != null && _config.Tags != null)
                {
                    foreach (Site key in _config.Tags.Keys)
                    {
                        foreach (String tag in _config.Tags[key])
                        {
                            QuestionColumn column = AddColumn(tag, key);
                            if (column != null)
                                column.StartRequestor();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorWindow window = new ErrorWindow();
                window.ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// The column leaves the panel before the question is asked. The answer only decides
        /// whether the saved config still lists its tag.
        /// </summary>
        private void column_Closed(object sender, EventArgs e)
        {
            try
            {
                QuestionColumn column = (QuestionColumn)sender;

                ColumnPanel.Children.Remove(column);

                MessageBoxResult result = MessageBox.Show(this, "Do you want this column to reappear on restart?", "Remove Column", MessageBoxButton.YesNo);
                // On Yes nothing is saved, so the tag stays in the config and the column returns
                // on restart.
                if (result == MessageBoxResult.No && _config != null && _config.Tags != null && _config.Tags.ContainsKey(column.RequestSite))
                {
                    // List.Remove drops only the first matching entry, so one copy of a duplicated
                    // tag is kept.
                    _config.Tags[column.RequestSite].Remove(column.QuestionTag);
                    _config.SaveConfiguration();
                }
            }
            catch (Exception ex)
            {
                ErrorWindow eWindow = new ErrorWindow();
                eWindow.ShowErrorDialog(ex);
            }
        }
                        
        private void btnClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                ErrorWindow window = new ErrorWindow();
                window.ShowErrorDialog(ex);
            }
        }

        /// <summary>
        /// Every column's requestor is stopped before the columns are removed from the panel.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            foreach(QuestionColumn column in ColumnPanel.Children)
            {
                column.StopRequestor();
            }

            ColumnPanel.Children.Clear();
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnMaximize_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Sizes the window to the primary screen's maximized area and moves it to the top-left
            // corner. WindowState is left as it is.
            Height = SystemParameters.MaximizedPrimaryScreenHeight;
            Width = SystemParameters.MaximizedPrimaryScreenWidth;
            Top = 0;
            Left = 0;
        }

        private void btnMinimize_MouseDown(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void btnConfig_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ConfigWindow window = new ConfigWindow();
                window.ShowDialog();
                // The dialog saved its own copy; a later save of the columns must not undo it.
                _config = SDConfig.LoadConfiguration();
            }
            catch (Exception ex)
            {
                ErrorWindow eWindow = new ErrorWindow();
                eWindow.ShowErrorDialog(ex);
            }
        }

        private void btnHelp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            About about = new About();
            about.ShowDialog();
        }

        private void cmbSites_DropDownOpened(object sender, EventArgs e)
        {
            // An empty list means the site fetch failed or has not run yet. The config is reread,
            // so a changed proxy setting applies, and the fetch is queued again.
            if (cmbSites.Items.Count == 0)
            {
                _config = SDConfig.LoadConfiguration();
                LoadSESites();
            }
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DefaultBrowser.Open("http://www.author-site.example");
        }

        
    }
}
