/*
 * Builds a command-bar button for one plugin. The constructor lays out an icon above a label and
 * binds the icon, label, tooltip, enabled state and visibility one-way to the button's own Plugin*
 * properties. It then copies the starting values from the plugin object. Later changes go through
 * those properties, whose setters raise PropertyChanged so the bound elements refresh. A click is
 * passed on through PluginButtonClick, and the styles it looks up by key must be in scope when the
 * button is built.
 */
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace VisuPress
{
    public class CommandBarButton : Button, INotifyPropertyChanged
    {
        /// <summary>
        /// Plugin that supplies the initial text, icon and state, and the PluginId used in the
        /// element names.
        /// </summary>
        protected App_VisuPressPlugins m_vppc = null;
        
        private string m_strPluginButtonLabel = "";
        private string m_strPluginButtonTooltip = "";
        private ImageSource m_PluginButtonIcon = null;
        private bool m_PluginButtonIsEnabled = true;
        private Visibility m_PluginButtonIsVisible = Visibility.Visible;
        
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Fires on every set, even when the value is unchanged. The one-way bindings made in the
        /// constructor listen for these names, so each string passed must match its property name
        /// exactly.
        /// </summary>
        public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public CommandBarButton( App_VisuPressPlugins vpppc) : base()
        {
            m_vppc = vpppc;

            // Element names derive from PluginId, so each plugin's button and its parts get
            // distinct names, and PluginId has to form a valid element name.
            Name = vpppc.PluginId + "Button";
            // FindResource throws when a key cannot be found, so construction fails if these style
            // resources are not reachable from the button.
            Style = (Style) this.FindResource("CmdBarButtonStyle");

            //Footer Stackpanel
            StackPanel footerStackPanel = new System.Windows.Controls.StackPanel()
            {
                Style = (Style) this.FindResource("CmdBarButtonStackPanelStyle"),
            };

            //The Grid containing the Image
            Grid footerImageGrid = new System.Windows.Controls.Grid()
            { 
                Name = vpppc.PluginId + "Button_IconGrid",
                Style = (Style) this.FindResource("CmdBarItemIconGridStyle"),
            };

            Image footerImage = new System.Windows.Controls.Image()
            { 
                Name = vpppc.PluginId + "Button_Icon",
                Style = (Style) this.FindResource("CmdBarMenuItemImageStyle"),
            };

            // Source is the button itself rather than a DataContext, so these bindings keep
            // working whatever DataContext the button inherits.
            footerImage.SetBinding(Image.SourceProperty, new Binding()
            { 
                Path = new PropertyPath("PluginButtonIcon"),
                Source = this,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.OneWay
            });

            footerImageGrid.Children.Add(footerImage);

            // Text:
            TextBlock footerText = new System.Windows.Controls.TextBlock() 
            { 
                Name = vpppc.PluginId + "Button_Label",
                Style = (Style) this.FindResource("CmdBarItemLabelStyle"),
            };

            footerText.SetBinding(TextBlock.TextProperty, new Binding()
            { 
                Path = new PropertyPath("PluginButtonLabel"),
                Source = this,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.OneWay
            });
            
            footerStackPanel.Children.Add(footerImageGrid);
            footerStackPanel.Children.Add(footerText);

            // The content is the stack panel holding the image grid first, then the label.
            Content = footerStackPanel;
            
            //Commandbar Button Tooltip:
            SetBinding(ToolTipProperty, new Binding()
            { 
                Path = new PropertyPath("PluginButtonTooltip"),
                Source = this,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.OneWay
            });
            
            //Button enabled state:
            SetBinding(IsEnabledProperty, new Binding()
            { 
                Path = new PropertyPath("PluginButtonIsEnabled"),
                Source = this,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.OneWay
            });
            
            //Button visibility state:
            SetBinding(VisibilityProperty, new Binding()
            { 
                Path = new PropertyPath("PluginButtonIsVisible"),
                Source = this,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.OneWay
            });
            
            // The bindings already exist here, so each assignment also pushes the plugin's value
            // to the icon, text, tooltip, IsEnabled and Visibility. Setting ToolTip, IsEnabled or
            // Visibility directly on the button would replace these bindings, so state changes
            // should go through the Plugin* properties.
            PluginButtonLabel = m_vppc.ButtonLabel;
            PluginButtonTooltip = m_vppc.ButtonTooltip;
            PluginButtonIcon = m_vppc.ButtonIconImage;
            PluginButtonIsEnabled = m_vppc.ButtonIsEnabled;
            PluginButtonIsVisible = m_vppc.ButtonIsVisible;
            
            // Detaching before attaching keeps at most one subscription of this handler.
            Click -= CommandBarButton_Click;
            Click += CommandBarButton_Click;
        }

        private void CommandBarButton_Click(object sender, RoutedEventArgs e)
        {
            // Forwards the original sender and arguments; nothing happens when PluginButtonClick
            // has no subscribers.
            PluginButtonClick?.Invoke(sender, e);
        }

        public ImageSource PluginButtonIcon
        {
            get => m_PluginButtonIcon;
            set
            {
                m_PluginButtonIcon = value;
                NotifyPropertyChanged("PluginButtonIcon");
            }
        }

        public string PluginButtonLabel
        { 
            get => m_strPluginButtonLabel; 
            set
            {
                m_strPluginButtonLabel = value;
                NotifyPropertyChanged("PluginButtonLabel");
            }
        }
        
        public string PluginButtonTooltip
        { 
            get => m_strPluginButtonTooltip; 
            set 
            {
                m_strPluginButtonTooltip = value;
                NotifyPropertyChanged("PluginButtonTooltip");
            }
        }

        public bool PluginButtonIsEnabled
        {
            get => m_PluginButtonIsEnabled;
            set
            {
                m_PluginButtonIsEnabled = value;
                NotifyPropertyChanged("PluginButtonIsEnabled");
            }
        }

        /// <summary>
        /// Holds a Visibility value rather than a bool, so it binds straight to VisibilityProperty
        /// without a converter.
        /// </summary>
        public Visibility PluginButtonIsVisible
        {
            get => m_PluginButtonIsVisible;
            set
            {
                m_PluginButtonIsVisible = value;
                NotifyPropertyChanged("PluginButtonIsVisible");
            }
        }

        public event RoutedEventHandler PluginButtonClick;
    }
}
