// Small working replacement for the third-party input toolkit's AutoCompleteBox (not served here):
// a text box that offers the items of its ItemsSource starting with the typed text in a drop-down.
using System;
using System.Collections;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace System.Windows.Controls
{
    /// <summary>
    /// Text box with a drop-down of the <see cref="ItemsSource"/> items that start with the typed text
    /// (case-insensitive); picking an item puts it into the text box.
    /// </summary>
    public class AutoCompleteBox : UserControl
    {
        #region DependencyProperties

        /// <summary>
        /// Identifies the <see cref="Text"/> property.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(AutoCompleteBox),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        /// <summary>
        /// Identifies the <see cref="ItemsSource"/> property.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(AutoCompleteBox),
                new FrameworkPropertyMetadata(null, OnItemsSourceChanged));

        /// <summary>
        /// Identifies the <see cref="TextChanged"/> event.
        /// </summary>
        public static readonly RoutedEvent TextChangedEvent =
            EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AutoCompleteBox));

        #endregion

        #region Fields

        private readonly TextBox m_textBox = new TextBox();
        private readonly ListBox m_listBox = new ListBox();
        private readonly Popup m_popup = new Popup();

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the text box and its drop-down.
        /// </summary>
        public AutoCompleteBox()
        {
            m_popup.Child = m_listBox;
            m_popup.PlacementTarget = m_textBox;
            m_popup.Placement = PlacementMode.Bottom;
            m_popup.StaysOpen = false;
            m_listBox.MaxHeight = 200;
            m_popup.Opened += (sender, e) => { m_listBox.MinWidth = m_textBox.ActualWidth; };

            m_textBox.TextChanged += TextBox_TextChanged;
            m_textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
            m_listBox.PreviewMouseLeftButtonUp += ListBox_PreviewMouseLeftButtonUp;

            Grid grid = new Grid();
            grid.Children.Add(m_textBox);
            grid.Children.Add(m_popup);
            Content = grid;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The text in the text box.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The items offered; each is compared by its text.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised when <see cref="Text"/> changes.
        /// </summary>
        public event RoutedEventHandler TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        #endregion

        #region Methods

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteBox box = (AutoCompleteBox)d;
            string strText = (string)e.NewValue ?? "";
            if (box.m_textBox.Text != strText)
            {
                box.m_textBox.Text = strText;
            }

            box.RaiseEvent(new RoutedEventArgs(TextChangedEvent, box));
            box.UpdateDropDown();
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AutoCompleteBox)d).UpdateDropDown();
        }

        /// <summary>
        /// Fills the drop-down with the items that start with the text and opens it while the text
        /// box has the keyboard focus and there is something to offer.
        /// </summary>
        private void UpdateDropDown()
        {
            string strText = Text ?? "";
            object[] arrMatches = (ItemsSource == null || strText.Length == 0)
                ? new object[0]
                : ItemsSource.Cast<object>().Where(it => it != null && it.ToString().StartsWith(strText, StringComparison.CurrentCultureIgnoreCase)).ToArray();

            m_listBox.ItemsSource = arrMatches;
            m_popup.IsOpen = arrMatches.Length > 0 && m_textBox.IsKeyboardFocusWithin
                && !(arrMatches.Length == 1 && string.Equals(arrMatches[0].ToString(), strText, StringComparison.CurrentCulture));
        }

        /// <summary>
        /// Puts the item into the text box and closes the drop-down.
        /// </summary>
        private void Accept(object item)
        {
            if (item != null)
            {
                Text = item.ToString();
                m_textBox.CaretIndex = m_textBox.Text.Length;
            }
            m_popup.IsOpen = false;
            m_textBox.Focus();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The inner text box's event stays inside; the box raises its own TextChanged.
            e.Handled = true;
            Text = m_textBox.Text;
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!m_popup.IsOpen)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Down:
                    m_listBox.SelectedIndex = Math.Min(m_listBox.SelectedIndex + 1, m_listBox.Items.Count - 1);
                    e.Handled = true;
                    break;
                case Key.Up:
                    m_listBox.SelectedIndex = Math.Max(m_listBox.SelectedIndex - 1, 0);
                    e.Handled = true;
                    break;
                case Key.Enter:
                    if (m_listBox.SelectedItem != null)
                    {
                        Accept(m_listBox.SelectedItem);
                        e.Handled = true;
                    }
                    break;
                case Key.Escape:
                    m_popup.IsOpen = false;
                    e.Handled = true;
                    break;
            }
        }

        private void ListBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ItemsControl.ContainerFromElement(m_listBox, e.OriginalSource as DependencyObject) is ListBoxItem item)
            {
                Accept(item.Content);
            }
        }

        #endregion
    }
}
