// Stand-in for the maker's app framework Talmevio.AppConstructionKit: the application's main
// window with page frame, navigation menu, back button, wait screen and top-most screen elements,
// built in code from the calls the program makes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using Talmevio.AppConstructionKit.Navigation;

namespace Talmevio.AppConstructionKit
{
    /// <summary>
    /// Handler of the main window's Loaded event that the window awaits.
    /// </summary>
    public delegate Task MainWindowLoadedEventHandler(object sender, RoutedEventArgs e);

    /// <summary>
    /// Handler of the main window's Closing event that the window awaits before it closes.
    /// </summary>
    public delegate Task MainWindowClosingEventHandler(object sender, CancelEventArgs e);

    /// <summary>
    /// Handler called after a top-most screen element was shown or hidden.
    /// </summary>
    public delegate Task TopMostScreenVisibilityChangedEventHandler(Grid topMostScreenGrid, Visibility newVisibilityState);

    /// <summary>
    /// Handler asked to open a file that was dropped on the window; returns true if it was handled.
    /// </summary>
    public delegate Task<bool> TryOpenWithFileEventHandler(string filepath);

    /// <summary>
    /// The main window: navigation menu and back button on the left, the page frame beside them,
    /// above them the top-most screen elements and the wait screen.
    /// </summary>
    public class MainWindow : Window
    {
        #region Fields
        private const int WaitScreenZIndex = 10000;

        private readonly Grid m_RootGrid = new Grid();
        private readonly Dictionary<string, Grid> m_dictTopMostScreens = new Dictionary<string, Grid>();
        private readonly Stack<NavigationMenuItem> m_stackActivatedMenuItems = new Stack<NavigationMenuItem>();
        private bool m_bIsGoingBack = false;
        private bool m_bClosingHandled = false;
        private DateTime m_dtWaitScreenMessageShown = DateTime.MinValue;
        private int m_nWaitScreenMinimumDisplayTimeInMS = 0;
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the window.
        /// </summary>
        public MainWindow()
        {
            Width = 1280;
            Height = 800;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            AllowDrop = true;

            PageFrame = new Frame { NavigationUIVisibility = System.Windows.Navigation.NavigationUIVisibility.Hidden };
            BackButton = new Button { Content = "\u2190", Margin = new Thickness(2), Padding = new Thickness(6, 2, 6, 2), HorizontalAlignment = HorizontalAlignment.Left };
            BackButton.Click += BackButtonClick;
            PageFrame.Navigating += PageFrame_Navigating;

            NavigationMenu = new NavigationMenu { IsEnabled = false };
            NavigationMenu.MainMenu.MenuItemClicked += NavigationMenu_MenuItemClicked;
            NavigationMenu.SubMenu.MenuItemClicked += NavigationMenu_MenuItemClicked;
            NavigationMenu.MainMenu.MenuItemActivated += NavigationMenu_MenuItemActivated;
            NavigationMenu.SubMenu.MenuItemActivated += NavigationMenu_MenuItemActivated;

            StackPanel menuPanel = new StackPanel { Width = 220 };
            menuPanel.Children.Add(BackButton);
            menuPanel.Children.Add(NavigationMenu);

            DockPanel mainPanel = new DockPanel();
            DockPanel.SetDock(menuPanel, Dock.Left);
            mainPanel.Children.Add(menuPanel);
            mainPanel.Children.Add(PageFrame);
            m_RootGrid.Children.Add(mainPanel);

            WaitScreen = new WaitScreenCtrl();
            WaitScreenGrid = new Grid { Visibility = Visibility.Collapsed };
            WaitScreenGrid.Children.Add(WaitScreen);
            Panel.SetZIndex(WaitScreenGrid, WaitScreenZIndex);
            m_RootGrid.Children.Add(WaitScreenGrid);

            Content = m_RootGrid;

            Loaded += MainWindow_Loaded;
            Closing += MainWindow_Closing;
            Drop += MainWindow_Drop;
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised once the window is loaded; each handler is awaited in turn.
        /// </summary>
        public event MainWindowLoadedEventHandler OnMainWindowLoaded;

        /// <summary>
        /// Raised when the window is about to close; the window closes after all handlers have
        /// finished, unless one of them sets Cancel.
        /// </summary>
        public event MainWindowClosingEventHandler OnMainWindowClosing;

        /// <summary>
        /// Raised after a top-most screen element was shown or hidden.
        /// </summary>
        public event TopMostScreenVisibilityChangedEventHandler OnTopMostScreenVisibilityChanged;

        /// <summary>
        /// Raised for each file dropped on the window.
        /// </summary>
        public event TryOpenWithFileEventHandler OnTryOpenWithFile;

        /// <summary>
        /// Raised after a menu item was activated, by the user or by the program.
        /// </summary>
        public event NavigationMenuItemEventHandler OnMenuItemSelected;

        /// <summary>
        /// Raised when the user clicks a menu item, before it is activated.
        /// </summary>
        public event NavigationMenuItemEventHandler OnMenuItemClicked;
        #endregion

        #region Properties
        /// <summary>
        /// The frame that shows the current page.
        /// </summary>
        public Frame PageFrame { get; }

        /// <summary>
        /// The page the frame shows, or null.
        /// </summary>
        public Page CurrentPage
        {
            get { return PageFrame.Content as Page; }
        }

        /// <summary>
        /// The main and sub menu.
        /// </summary>
        public NavigationMenu NavigationMenu { get; }

        /// <summary>
        /// Returns to the previously activated menu item.
        /// </summary>
        public Button BackButton { get; }

        /// <summary>
        /// The wait screen of the window.
        /// </summary>
        public WaitScreenCtrl WaitScreen { get; }

        /// <summary>
        /// The layer that holds the wait screen; it covers the whole window while visible.
        /// </summary>
        public Grid WaitScreenGrid { get; }

        /// <summary>
        /// The window's title.
        /// </summary>
        public string WindowTitle
        {
            get { return Title; }
            set { Title = value; }
        }
        #endregion

        #region Navigation
        /// <summary>
        /// Lets the user use the navigation menu once its items are in place; until then it is
        /// disabled.
        /// </summary>
        public void RunNavigationMenu()
        {
            NavigationMenu.IsEnabled = true;
        }

        /// <summary>
        /// Activates the menu item that was active before the current one.
        /// </summary>
        public void BackButtonClick(object sender, RoutedEventArgs e)
        {
            if (m_stackActivatedMenuItems.Count < 2)
            {
                return;
            }

            m_stackActivatedMenuItems.Pop();
            NavigationMenuItem previousItem = m_stackActivatedMenuItems.Peek();
            NavigationMenuBar menuBar = NavigationMenu.MainMenu.MenuItemsSource.Contains(previousItem) ? NavigationMenu.MainMenu : NavigationMenu.SubMenu;

            m_bIsGoingBack = true;
            try
            {
                menuBar.Activate(previousItem);
            }
            finally
            {
                m_bIsGoingBack = false;
            }
        }

        /// <summary>
        /// Before the frame changes its page, the page shown so far gets its PageUnloading hook
        /// and the new page its PageLoading hook, each with the other page's name. The frame does
        /// not wait for them: the pages wait for what their hooks do in their Loaded and Unloaded
        /// handlers. Reloading the shown page raises neither. The page the frame navigates to is
        /// noted for RefreshPageContent.
        /// </summary>
        private void PageFrame_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            PageFrameExt.SetNavigationTarget(PageFrame, e.Content);

            AppPageBase oldPage = PageFrame.Content as AppPageBase;
            AppPageBase newPage = e.Content as AppPageBase;
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Refresh || ReferenceEquals(oldPage, newPage))
            {
                return;
            }

            oldPage?.RaisePageNavigationHook(false, newPage?.Name);
            newPage?.RaisePageNavigationHook(true, oldPage?.Name);
        }

        private void NavigationMenu_MenuItemClicked(NavigationMenuItem menuItem, MenuType menuType)
        {
            OnMenuItemClicked?.Invoke(menuItem, menuType);
        }

        private void NavigationMenu_MenuItemActivated(NavigationMenuItem menuItem, MenuType menuType)
        {
            if (!m_bIsGoingBack && (m_stackActivatedMenuItems.Count == 0 || !ReferenceEquals(m_stackActivatedMenuItems.Peek(), menuItem)))
            {
                m_stackActivatedMenuItems.Push(menuItem);
            }

            if (menuItem.LinkPage != null)
            {
                PageFrame.Navigate(menuItem.LinkPage);
            }

            OnMenuItemSelected?.Invoke(menuItem, menuType);
        }
        #endregion

        #region Wait screen
        /// <summary>
        /// Shows the wait screen with a message. A minimum display time keeps the message up at
        /// least that long when it is changed or hidden; an abort callback shows the cancel button.
        /// </summary>
        public void ShowWaitScreen(string msgToDisplay = "", int minimumDisplayTimeInMS = 0, NotifyWaitScreenAbort abortCallback = null)
        {
            RunOnUIThread(() =>
            {
                SetWaitScreenMessage(msgToDisplay, minimumDisplayTimeInMS, abortCallback);
                WaitScreen.IsActive = true;
                WaitScreenGrid.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// Changes the wait screen's message once the minimum display time of the previous message
        /// has passed.
        /// </summary>
        public async Task ChangeWaitScreenMessage(string msgToDisplay, int minimumDisplayTimeInMS = 0, NotifyWaitScreenAbort abortCallback = null)
        {
            int nRemainingMS = GetRemainingWaitScreenDisplayTimeInMS();
            if (nRemainingMS > 0)
            {
                await Task.Delay(nRemainingMS);
            }

            RunOnUIThread(() => SetWaitScreenMessage(msgToDisplay, minimumDisplayTimeInMS, abortCallback));
        }

        /// <summary>
        /// Hides the wait screen. Unless told to ignore it, this blocks the calling thread until
        /// the minimum display time of the current message has passed.
        /// </summary>
        public void HideWaitScreen(bool ignoreMinimumDisplayTime = false)
        {
            if (!ignoreMinimumDisplayTime)
            {
                int nRemainingMS = GetRemainingWaitScreenDisplayTimeInMS();
                if (nRemainingMS > 0)
                {
                    Thread.Sleep(nRemainingMS);
                }
            }

            RunOnUIThread(() =>
            {
                WaitScreen.IsActive = false;
                WaitScreen.AbortCallback = null;
                WaitScreenGrid.Visibility = Visibility.Collapsed;
                m_nWaitScreenMinimumDisplayTimeInMS = 0;
            });
        }

        private void SetWaitScreenMessage(string msgToDisplay, int minimumDisplayTimeInMS, NotifyWaitScreenAbort abortCallback)
        {
            WaitScreen.Message = msgToDisplay;
            WaitScreen.AbortCallback = abortCallback;
            m_dtWaitScreenMessageShown = DateTime.Now;
            m_nWaitScreenMinimumDisplayTimeInMS = Math.Max(0, minimumDisplayTimeInMS);
        }

        private int GetRemainingWaitScreenDisplayTimeInMS()
        {
            double dElapsedMS = (DateTime.Now - m_dtWaitScreenMessageShown).TotalMilliseconds;
            return (int)Math.Max(0, m_nWaitScreenMinimumDisplayTimeInMS - dElapsedMS);
        }
        #endregion

        #region Top-most screen elements
        /// <summary>
        /// Adds a hidden layer above the pages that shows the element centred: a control, or any
        /// object that implements a screen (e.g. a plug-in's view), shown as content. An empty size
        /// lets the element keep its own size. The z-index orders the layers.
        /// </summary>
        public void AddTopMostScreenElement(string elementName, object element, Size size = default(Size), int zIndex = 200)
        {
            RemoveTopMostScreenElement(elementName);

            ContentControl host = new ContentControl
            {
                Content = element,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            if (size.Width > 0 && size.Height > 0)
            {
                host.Width = size.Width;
                host.Height = size.Height;
            }

            Grid layer = new Grid
            {
                Background = new SolidColorBrush(Color.FromArgb(0x80, 0x00, 0x00, 0x00)),
                Visibility = Visibility.Hidden
            };
            layer.Children.Add(host);
            Panel.SetZIndex(layer, zIndex);

            m_dictTopMostScreens[elementName] = layer;
            m_RootGrid.Children.Add(layer);
        }

        /// <summary>
        /// Removes the layer registered under the name; an unknown name does nothing.
        /// </summary>
        public void RemoveTopMostScreenElement(string elementName)
        {
            Grid layer;
            if (m_dictTopMostScreens.TryGetValue(elementName, out layer))
            {
                // The element is released from its host, so it can be added again later.
                ((ContentControl)layer.Children[0]).Content = null;
                layer.Children.Clear();
                m_RootGrid.Children.Remove(layer);
                m_dictTopMostScreens.Remove(elementName);
            }
        }

        /// <summary>
        /// Shows or hides the layer registered under the name and then awaits the listeners of
        /// OnTopMostScreenVisibilityChanged.
        /// </summary>
        public async Task SetTopMostScreenVisibility(string elementName, Visibility visibility = Visibility.Visible)
        {
            Grid layer;
            if (!m_dictTopMostScreens.TryGetValue(elementName, out layer))
            {
                return;
            }

            layer.Visibility = visibility;

            TopMostScreenVisibilityChangedEventHandler handlers = OnTopMostScreenVisibilityChanged;
            if (handlers != null)
            {
                foreach (TopMostScreenVisibilityChangedEventHandler handler in handlers.GetInvocationList())
                {
                    await handler(layer, visibility);
                }
            }
        }

        /// <summary>
        /// Reads the visibility of the layer registered under the name; returns false and leaves
        /// the value unchanged if there is none.
        /// </summary>
        public bool GetTopMostScreenVisibility(string elementName, ref Visibility visibility)
        {
            Grid layer;
            if (!m_dictTopMostScreens.TryGetValue(elementName, out layer))
            {
                return false;
            }

            visibility = layer.Visibility;
            return true;
        }

        /// <summary>
        /// The layers that are visible now.
        /// </summary>
        public List<Grid> GetVisibleTopMostScreens()
        {
            return m_dictTopMostScreens.Values.Where(it => it.Visibility == Visibility.Visible).ToList();
        }
        #endregion

        #region Window events
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindowLoadedEventHandler handlers = OnMainWindowLoaded;
            if (handlers != null)
            {
                foreach (MainWindowLoadedEventHandler handler in handlers.GetInvocationList())
                {
                    await handler(this, e);
                }
            }
        }

        private async void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            MainWindowClosingEventHandler handlers = OnMainWindowClosing;
            if (m_bClosingHandled || handlers == null)
            {
                return;
            }

            // The window stays open until the awaited handlers are done, then closes for real.
            e.Cancel = true;
            CancelEventArgs closingArgs = new CancelEventArgs();
            foreach (MainWindowClosingEventHandler handler in handlers.GetInvocationList())
            {
                await handler(this, closingArgs);
            }

            if (!closingArgs.Cancel)
            {
                m_bClosingHandled = true;
                // When no handler had to wait, this still runs inside the Closing event, where
                // Close() is not allowed; the window closes once the event is over.
                Dispatcher.BeginInvoke(new Action(Close));
            }
        }

        private async void MainWindow_Drop(object sender, DragEventArgs e)
        {
            string[] arrFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
            TryOpenWithFileEventHandler handler = OnTryOpenWithFile;
            if (arrFiles == null || handler == null)
            {
                return;
            }

            foreach (string file in arrFiles)
            {
                await handler(file);
            }
        }
        #endregion

        #region Helpers
        private void RunOnUIThread(Action action)
        {
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.Invoke(action);
            }
        }
        #endregion
    }

    /// <summary>
    /// Reloading the page a frame shows.
    /// </summary>
    public static class PageFrameExt
    {
        private static readonly DependencyProperty IsRefreshingPageContentProperty =
            DependencyProperty.RegisterAttached("IsRefreshingPageContent", typeof(bool), typeof(PageFrameExt), new PropertyMetadata(false));

        private static readonly DependencyProperty NavigationTargetProperty =
            DependencyProperty.RegisterAttached("NavigationTarget", typeof(object), typeof(PageFrameExt), new PropertyMetadata(null));

        /// <summary>
        /// Navigates the frame to its current page again, so the page runs its Loaded handling
        /// once more. While the frame has yet to navigate to another page, that page is reloaded
        /// once the frame has navigated to it; refreshing at once would stop that navigation.
        /// Until the page is shown again, IsRefreshingPageContent returns true.
        /// </summary>
        public static void RefreshPageContent(this Frame frame)
        {
            bool bNavigationPending = !ReferenceEquals(frame.GetValue(NavigationTargetProperty), frame.Content);
            if (frame.Content == null && !bNavigationPending)
            {
                return;
            }

            frame.SetValue(IsRefreshingPageContentProperty, true);
            frame.ContentRendered -= Frame_ContentRendered;
            frame.ContentRendered += Frame_ContentRendered;
            frame.Navigated -= Frame_Navigated;
            if (bNavigationPending)
            {
                frame.Navigated += Frame_Navigated;
            }
            else
            {
                frame.Refresh();
            }
        }

        /// <summary>
        /// True while RefreshPageContent reloads the frame's page.
        /// </summary>
        public static bool IsRefreshingPageContent(this Frame frame)
        {
            return (bool)frame.GetValue(IsRefreshingPageContentProperty);
        }

        private static void Frame_ContentRendered(object sender, EventArgs e)
        {
            Frame frame = (Frame)sender;
            frame.ContentRendered -= Frame_ContentRendered;
            frame.SetValue(IsRefreshingPageContentProperty, false);
        }

        private static void Frame_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            Frame frame = (Frame)sender;
            frame.Navigated -= Frame_Navigated;
            frame.Refresh();
        }

        /// <summary>
        /// Notes the content the frame navigates to; the frame shows it once its Content is that
        /// content.
        /// </summary>
        internal static void SetNavigationTarget(Frame frame, object content)
        {
            frame.SetValue(NavigationTargetProperty, content);
        }
    }
}
