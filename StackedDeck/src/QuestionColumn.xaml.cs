/*
 * A column control showing one site's questions for one tag. The owner sets RequestSite and Config
 * and calls StartRequestor, which requests at once and then on a DispatcherTimer. Each request
 * runs on a task, and its list replaces the column's items on the UI thread. A picked or typed tag
 * goes through ChangeTag, which raises TagUpdated and restarts requests; the close image stops the
 * timer and raises Closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LINQToStackOverflow;

namespace StackedDeck
{
    /// <summary>
    /// Interaction logic for QuestionColumn.xaml: a site's questions with one tag, most recent
    /// activity first, asked again every Config.PollingFrequency minutes.
    /// </summary>
    public partial class QuestionColumn : UserControl
    {
        public delegate void ColumnClosed(object sender, EventArgs e);
        public delegate void TagUpdatedHandler(object sender, EventArgs e);

        public event ColumnClosed Closed;
        public event TagUpdatedHandler TagUpdated;

        /// <summary>
        /// Created on the first start and reused, so its Tick handler is attached only once however
        /// often the tag changes.
        /// </summary>
        DispatcherTimer _timer;

        public QuestionColumn()
        {
            InitializeComponent();
        }

        public QuestionColumn(String tag) : this()
        {
            // Set without ChangeTag, so no TagUpdated is raised and nothing is requested until
            // StartRequestor.
            QuestionTag = tag;
            cmbTag.Text = tag;
        }

        public Site RequestSite { get; set; }

        public SDConfig Config { get; set; }

        public String QuestionTag { get; private set; }

        public List<String> TagList
        {
            get { return (List<String>)cmbTag.ItemsSource; }
            set { cmbTag.ItemsSource = value; }
        }

        /// <summary>
        /// Asks at once, then every PollingFrequency minutes; a column with no tag waits for one.
        /// </summary>
        public void StartRequestor()
        {
            if (String.IsNullOrEmpty(QuestionTag))
                return;

            if (_timer == null)
            {
                _timer = new DispatcherTimer();
                _timer.Tick += (s, e) => RequestQuestions();
            }
            // Config must be set by now; the interval is read at each start, so a changed
            // PollingFrequency applies from the next start or tag change.
            _timer.Interval = TimeSpan.FromMinutes(Config.PollingFrequency);
            _timer.Start();
            RequestQuestions();
        }

        public void StopRequestor()
        {
            if (_timer != null)
                _timer.Stop();
        }

        /// <summary>
        /// The request runs off the UI thread; its questions, or its error, come back on it.
        /// </summary>
        private void RequestQuestions()
        {
            // Site and tag are captured now, so the reply can be checked against the tag current
            // when it arrives.
            Site site = RequestSite;
            String tag = QuestionTag;
            // A new context per request picks up the current API key and proxy settings.
            StackOverflowContext context = new StackOverflowContext(Config.APIKey, site, Config.Client);

            Task.Factory.StartNew(() => new TagRequest().Execute(context, tag).Cast<Question>().Select(q => new QuestionItem()
                {
                    Title = HttpUtility.HtmlDecode(q.Title),
                    Votes = q.Score.ToString(),
                    QuestionUrl = SELinkConstructor.GetSiteLink(site, q),
                    CreateDate = q.Creation_Date,
                }).ToList())
                .ContinueWith(t =>
                {
                    // This runs on the UI context captured above; t.Exception is an
                    // AggregateException, hence InnerException. A reply for a tag that has since
                    // changed is dropped, so it can't overwrite the newer tag's list.
                    if (t.Exception != null)
                        new ErrorWindow().ShowErrorDialog(t.Exception.InnerException);
                    else if (tag == QuestionTag)
                        lstQuestions.ItemsSource = t.Result;
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void ChangeTag(String tag)
        {
            // An empty tag or the current one changes nothing and makes no request.
            if (String.IsNullOrEmpty(tag) || tag == QuestionTag)
                return;

            QuestionTag = tag;
            if (TagUpdated != null)
                TagUpdated(this, EventArgs.Empty);
            StartRequestor();
        }

        private void cmbTag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cmbTag.SelectedItem != null)
                ChangeTag((String)cmbTag.SelectedItem);
        }

        private void cmbTag_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                ChangeTag(cmbTag.Text);
        }

        private void imgClose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A request already under way still completes and may still fill the list.
            StopRequestor();
            if (Closed != null)
                Closed(this, EventArgs.Empty);
        }

        private void Question_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            QuestionItem question = (QuestionItem)((FrameworkElement)sender).DataContext;
            DefaultBrowser.Open(question.QuestionUrl);
        }
    }
}
