// Stand-in for the maker's app framework Talmevio.AppConstructionKit: the wait screen control that
// covers a view while work runs, with a message and an optional cancel button.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Talmevio.AppConstructionKit.AppControls
{
    /// <summary>
    /// Called when the user cancels the work a wait screen stands for.
    /// </summary>
    /// <param name="sender">The wait screen whose cancel button was pressed.</param>
    /// <param name="optionalFileTransferId">An id of the cancelled transfer, null if there is none.</param>
    public delegate void NotifyWaitScreenAbort(object sender, string optionalFileTransferId);

    /// <summary>
    /// A half-transparent cover with a message, a busy indicator and a cancel button that is shown
    /// only while an abort callback is set.
    /// </summary>
    public class WaitScreenCtrl : UserControl
    {
        #region Fields
        private readonly TextBlock m_MessageText = new TextBlock { TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, FontSize = 16, Margin = new Thickness(10) };
        private readonly ProgressBar m_BusyBar = new ProgressBar { Width = 200, Height = 8, IsIndeterminate = true, Margin = new Thickness(10) };
        private readonly Button m_CancelButton = new Button { Content = "Cancel", MinWidth = 100, Margin = new Thickness(10), Visibility = Visibility.Collapsed };
        private NotifyWaitScreenAbort m_AbortCallback;
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the cover.
        /// </summary>
        public WaitScreenCtrl()
        {
            Background = new SolidColorBrush(Color.FromArgb(0xA0, 0xFF, 0xFF, 0xFF));

            StackPanel panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            panel.Children.Add(m_MessageText);
            panel.Children.Add(m_BusyBar);
            panel.Children.Add(m_CancelButton);
            Content = panel;

            m_CancelButton.Click += CancelButton_Click;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The text shown on the cover.
        /// </summary>
        public string Message
        {
            get { return m_MessageText.Text; }
            set { m_MessageText.Text = value; }
        }

        /// <summary>
        /// Called when the cancel button is pressed; the button is shown only while this is set.
        /// </summary>
        public NotifyWaitScreenAbort AbortCallback
        {
            get { return m_AbortCallback; }
            set
            {
                m_AbortCallback = value;
                m_CancelButton.Visibility = (value != null) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Label of the cancel button.
        /// </summary>
        public string CancelButtonLabel
        {
            get { return m_CancelButton.Content as string; }
            set { m_CancelButton.Content = value; }
        }

        /// <summary>
        /// Tooltip of the cancel button.
        /// </summary>
        public string CancelButtonTooltip
        {
            get { return m_CancelButton.ToolTip as string; }
            set { m_CancelButton.ToolTip = value; }
        }

        /// <summary>
        /// True while the screen stands for running work; the busy indicator runs only then.
        /// </summary>
        public bool IsActive
        {
            get { return m_BusyBar.IsIndeterminate; }
            set
            {
                m_BusyBar.IsIndeterminate = value;
                m_BusyBar.Visibility = value ? Visibility.Visible : Visibility.Hidden;
            }
        }
        #endregion

        #region Event handlers
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            m_AbortCallback?.Invoke(this, null);
        }
        #endregion
    }
}
