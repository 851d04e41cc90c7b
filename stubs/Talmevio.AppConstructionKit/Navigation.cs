// Stand-in for the maker's app framework Talmevio.AppConstructionKit: the two-level navigation menu
// (main menu and sub menu) of the main window, written from the calls the program makes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Talmevio.AppConstructionKit.Navigation
{
    /// <summary>
    /// Tells which of the two menu rows an item belongs to.
    /// </summary>
    public enum MenuType
    {
        MainMenu,
        SubMenu
    }

    /// <summary>
    /// Handler for a menu item that was clicked or activated.
    /// </summary>
    public delegate void NavigationMenuItemEventHandler(NavigationMenuItem menuItem, MenuType menuType);

    /// <summary>
    /// One entry of a menu row: a button with icon and label that links to the page it opens.
    /// </summary>
    public class NavigationMenuItem : Button
    {
        #region Fields
        private readonly Image m_Icon = new Image { Width = 24, Height = 24, Margin = new Thickness(0, 0, 6, 0) };
        #endregion

        #region Constructor
        /// <summary>
        /// Creates an item; a null page means that activating the item opens no page.
        /// </summary>
        public NavigationMenuItem(string name, string label, string toolTip, ImageSource icon, Page linkPage)
        {
            Name = name;
            ToolTip = toolTip;
            LinkPage = linkPage;
            ItemIcon = icon;
            HorizontalContentAlignment = HorizontalAlignment.Left;
            Margin = new Thickness(2);
            Padding = new Thickness(6, 4, 6, 4);

            StackPanel content = new StackPanel { Orientation = Orientation.Horizontal };
            content.Children.Add(m_Icon);
            content.Children.Add(new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center });
            Content = content;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The page shown in the main window's frame when the item is activated.
        /// </summary>
        public Page LinkPage { get; }

        /// <summary>
        /// The icon left of the label.
        /// </summary>
        public ImageSource ItemIcon
        {
            get { return m_Icon.Source; }
            set { m_Icon.Source = value; }
        }
        #endregion
    }

    /// <summary>
    /// One menu row. It keeps its items, the activated item and the start item.
    /// </summary>
    public class NavigationMenuBar : ItemsControl
    {
        #region Fields
        private NavigationMenuItem m_ActivatedMenuItem;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates an empty row of the given kind.
        /// </summary>
        public NavigationMenuBar(MenuType menuType)
        {
            MenuType = menuType;
            ItemsSource = MenuItemsSource;
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised when the user clicks an item, before the item is activated.
        /// </summary>
        public event NavigationMenuItemEventHandler MenuItemClicked;

        /// <summary>
        /// Raised when an item was activated.
        /// </summary>
        public event NavigationMenuItemEventHandler MenuItemActivated;
        #endregion

        #region Properties
        /// <summary>
        /// Main or sub menu.
        /// </summary>
        public MenuType MenuType { get; }

        /// <summary>
        /// The items of this row in display order.
        /// </summary>
        public ObservableCollection<NavigationMenuItem> MenuItemsSource { get; } = new ObservableCollection<NavigationMenuItem>();

        /// <summary>
        /// The activated item of this row, or null.
        /// </summary>
        public NavigationMenuItem ActivatedMenuItem
        {
            get { return m_ActivatedMenuItem; }
        }

        /// <summary>
        /// The item defined as start item, or null.
        /// </summary>
        public NavigationMenuItem StartItem { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Appends an item to the row.
        /// </summary>
        public void AddMenuItem(NavigationMenuItem menuItem)
        {
            menuItem.Click -= MenuItem_Click;
            menuItem.Click += MenuItem_Click;
            MenuItemsSource.Add(menuItem);
        }

        /// <summary>
        /// Returns the item with the given name, or null.
        /// </summary>
        public NavigationMenuItem GetMenuItem(string name)
        {
            return MenuItemsSource.FirstOrDefault(it => it.Name == name);
        }

        /// <summary>
        /// True if the given item is the activated item of this row.
        /// </summary>
        public bool IsActivated(NavigationMenuItem menuItem)
        {
            return (menuItem != null) && ReferenceEquals(m_ActivatedMenuItem, menuItem);
        }

        /// <summary>
        /// Makes the named item the start item of the row.
        /// </summary>
        public void DefineAsStartItem(string name)
        {
            StartItem = GetMenuItem(name);
        }

        /// <summary>
        /// Activates the named item; an unknown name does nothing.
        /// </summary>
        public void Activate(string name)
        {
            Activate(GetMenuItem(name));
        }

        /// <summary>
        /// Activates the item: it is marked, the other row loses its activated item, and the main
        /// window shows the item's page.
        /// </summary>
        public void Activate(NavigationMenuItem menuItem)
        {
            if (menuItem == null)
            {
                return;
            }

            SetActivatedMenuItem(menuItem);
            MenuItemActivated?.Invoke(menuItem, MenuType);
        }

        /// <summary>
        /// Marks the activated item (bold label); null clears the mark.
        /// </summary>
        internal void SetActivatedMenuItem(NavigationMenuItem menuItem)
        {
            if (m_ActivatedMenuItem != null)
            {
                m_ActivatedMenuItem.FontWeight = FontWeights.Normal;
            }

            m_ActivatedMenuItem = menuItem;

            if (m_ActivatedMenuItem != null)
            {
                m_ActivatedMenuItem.FontWeight = FontWeights.Bold;
            }
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            NavigationMenuItem menuItem = (NavigationMenuItem)sender;
            MenuItemClicked?.Invoke(menuItem, MenuType);
            Activate(menuItem);
        }
        #endregion
    }

    /// <summary>
    /// The navigation menu of the main window: a main menu row above a sub menu row.
    /// </summary>
    public class NavigationMenu : StackPanel
    {
        #region Constructor
        /// <summary>
        /// Creates both rows; activating an item in one row clears the activated item of the other.
        /// </summary>
        public NavigationMenu()
        {
            Orientation = Orientation.Vertical;
            MainMenu = new NavigationMenuBar(MenuType.MainMenu);
            SubMenu = new NavigationMenuBar(MenuType.SubMenu);
            Children.Add(MainMenu);
            Children.Add(new Separator());
            Children.Add(SubMenu);

            MainMenu.MenuItemActivated += (item, type) => SubMenu.SetActivatedMenuItem(null);
            SubMenu.MenuItemActivated += (item, type) => MainMenu.SetActivatedMenuItem(null);
        }
        #endregion

        #region Properties
        /// <summary>
        /// The upper row.
        /// </summary>
        public NavigationMenuBar MainMenu { get; }

        /// <summary>
        /// The lower row with the items that belong to the main menu's sections.
        /// </summary>
        public NavigationMenuBar SubMenu { get; }

        /// <summary>
        /// The item defined as start item of the main menu.
        /// </summary>
        public NavigationMenuItem MenuStartItem
        {
            get { return MainMenu.StartItem; }
        }
        #endregion
    }
}
