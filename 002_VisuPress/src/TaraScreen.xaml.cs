/*
 * Drives a tare step screen where the user picks the left or right sensor, sees each sensor's tare
 * state, and continues, resets or cancels. The control is its own DataContext, so its XAML binds
 * to the dependency properties declared here for header, description, images, button labels and
 * tooltips. On load it selects the left sensor by simulating a click, and after that the selection
 * lives in the sensor buttons' Tag values and in TaraSensorSelectionIndex. Setting
 * CurrentVisuPressSensorType switches the sensor button texts and tooltips between device families
 * and resizes the picture columns. Tare flags arrive from outside through ShowTaredState, and
 * button clicks leave through the Continue, Reset and Cancel events.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;
using VisuPress.CoreTypes;

namespace VisuPress
{
    /// <summary>
    /// Interaction logic for TaraScreen.xaml
    /// </summary>
    public partial class TaraScreen : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every CLR wrapper below also calls this. Bindings and XAML call SetValue directly and
        /// skip the wrapper, so the extra notification only fires when code assigns through the
        /// property.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// 0 means the left sensor is selected and 1 the right; only SelectSensorButton_Click sets
        /// it. The default 0 matches the left sensor that is selected on load.
        /// </summary>
        public static readonly DependencyProperty TaraSensorSelectionIndexProperty =
            DependencyProperty.Register("TaraSensorSelectionIndex", typeof(int), typeof(TaraScreen), new PropertyMetadata(0));
        public int TaraSensorSelectionIndex
        {
            get { return (int)GetValue(TaraSensorSelectionIndexProperty); }
            set
            {
                SetValue(TaraSensorSelectionIndexProperty, value);
                NotifyPropertyChanged("TaraSensorSelectionIndex");
            }
        }

        /// <summary>
        /// Starts at PLANTA_PRO, but the setter's grid-column work runs only when the property is
        /// assigned, so until then the column widths come from the XAML.
        /// </summary>
        private VisuPressSensorType m_eCurrentVisuPressSensorType = VisuPressSensorType.PLANTA_PRO;

        public TaraScreen(string name)
        {
            InitializeComponent();
            // Making the control its own DataContext lets the XAML bind to the properties declared
            // here by name.
            this.DataContext = this;
            this.Name = name;
        }

        private void TaraScreenDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Selects the left sensor on each load. If LButton's Tag is already set, because left
            // was selected before, the call only repaints its background.
            SelectSensorButton_Click( LButton, new RoutedEventArgs());
        }

        /// <summary>
        /// Registered without metadata, so this and the other text and image properties start as
        /// null until set.
        /// </summary>
        public static readonly DependencyProperty ScreenHeaderTextProperty =
            DependencyProperty.Register("ScreenHeaderText", typeof(string), typeof(TaraScreen));
        public string ScreenHeaderText
        {
            get { return (string)GetValue(ScreenHeaderTextProperty); }
            set 
            { 
                SetValue(ScreenHeaderTextProperty, value);
                NotifyPropertyChanged("ScreenHeaderText");
            }
        }

        public static readonly DependencyProperty DescriptionTextProperty =
            DependencyProperty.Register("DescriptionText", typeof(string), typeof(TaraScreen));
        public string DescriptionText
        {
            get { return (string)GetValue(DescriptionTextProperty); }
            set 
            { 
                SetValue(DescriptionTextProperty, value);
                NotifyPropertyChanged("DescriptionText");
            }
        }

        public static readonly DependencyProperty WizardImageSourceProperty =
            DependencyProperty.Register("WizardImageSource", typeof(ImageSource), typeof(TaraScreen));
        public ImageSource WizardImageSource
        {
            get { return (ImageSource)GetValue(WizardImageSourceProperty); }
            set 
            { 
                SetValue(WizardImageSourceProperty, value);
                NotifyPropertyChanged("WizardImageSource");
            }
        }

        public static readonly DependencyProperty LeftDeviceImageSourceProperty =
            DependencyProperty.Register("LeftDeviceImageSource", typeof(ImageSource), typeof(TaraScreen));
        public ImageSource LeftDeviceImageSource
        {
            get { return (ImageSource)GetValue(LeftDeviceImageSourceProperty); }
            set 
            { 
                SetValue(LeftDeviceImageSourceProperty, value);
                NotifyPropertyChanged("LeftDeviceImageSource");
            }
        }

        public static readonly DependencyProperty RightDeviceImageSourceProperty =
            DependencyProperty.Register("RightDeviceImageSource", typeof(ImageSource), typeof(TaraScreen));
        public ImageSource RightDeviceImageSource
        {
            get { return (ImageSource)GetValue(RightDeviceImageSourceProperty); }
            set 
            { 
                SetValue(RightDeviceImageSourceProperty, value);
                NotifyPropertyChanged("RightDeviceImageSource");
            }
        }

        // Continue Button:
        public static readonly DependencyProperty ContinueButtonLabelProperty =
            DependencyProperty.Register("ContinueButtonLabel", typeof(string), typeof(TaraScreen));
        public string ContinueButtonLabel
        {
            get { return (string)GetValue(ContinueButtonLabelProperty); }
            set 
            { 
                SetValue(ContinueButtonLabelProperty, value);
                NotifyPropertyChanged("ContinueButtonLabel");
            }
        }

        public static readonly DependencyProperty ContinueButtonTooltipProperty =
            DependencyProperty.Register("ContinueButtonTooltip", typeof(string), typeof(TaraScreen));
        public string ContinueButtonTooltip
        {
            get { return (string)GetValue(ContinueButtonTooltipProperty); }
            set 
            { 
                SetValue(ContinueButtonTooltipProperty, value);
                NotifyPropertyChanged("ContinueButtonTooltip");
            }
        }

        /// <summary>Visu: Set IsTared per Property</summary>
        public static readonly DependencyProperty IsLeftDeviceTaredProperty =
            DependencyProperty.Register("IsLeftDeviceTared", typeof(bool), typeof(TaraScreen));
        /// <summary>
        /// Usually set through ShowTaredState; the wrapper also raises PropertyChanged for
        /// INotifyPropertyChanged listeners.
        /// </summary>
        public bool IsLeftDeviceTared
        {
            get { return (bool)GetValue(IsLeftDeviceTaredProperty); }
            set 
            { 
                SetValue(IsLeftDeviceTaredProperty, value);
                NotifyPropertyChanged("IsLeftDeviceTared");
            }
        }

        /// <summary>Visu: Set IsTared per Property</summary>
        public static readonly DependencyProperty IsRightDeviceTaredProperty =
            DependencyProperty.Register("IsRightDeviceTared", typeof(bool), typeof(TaraScreen));
        public bool IsRightDeviceTared
        {
            get { return (bool)GetValue(IsRightDeviceTaredProperty); }
            set 
            { 
                SetValue(IsRightDeviceTaredProperty, value);
                NotifyPropertyChanged("IsRightDeviceTared");
            }
        }
        public event RoutedEventHandler OnContinueClick;
        /// <summary>
        /// Raises OnContinueClick on the control's dispatcher with the clicked button as sender,
        /// and Invoke waits until the handlers return. Nothing is raised when no handler is
        /// attached.
        /// </summary>
        private void SetTaraPressureContinue_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (OnContinueClick != null)
                {
                    OnContinueClick?.Invoke(sender, e);
                }
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        // Reset Button:
        public static readonly DependencyProperty ResetTaraButtonLabelProperty =
            DependencyProperty.Register("ResetTaraButtonLabel", typeof(string), typeof(TaraScreen));
        public string ResetTaraButtonLabel
        {
            get { return (string)GetValue(ResetTaraButtonLabelProperty); }
            set 
            { 
                SetValue(ResetTaraButtonLabelProperty, value);
                NotifyPropertyChanged("ResetTaraButtonLabel");
            }
        }
        
        public static readonly DependencyProperty ResetTaraButtonTooltipProperty =
            DependencyProperty.Register("ResetTaraButtonTooltip", typeof(string), typeof(TaraScreen));
        public string ResetTaraButtonTooltip
        {
            get { return (string)GetValue(ResetTaraButtonTooltipProperty); }
            set 
            { 
                SetValue(ResetTaraButtonTooltipProperty, value);
                NotifyPropertyChanged("ResetTaraButtonTooltip");
            }
        }

        //Visu: Reset button clicked
        public event RoutedEventHandler OnResetClick;
        /// <summary>
        /// Same pattern as Continue: the reset click leaves through OnResetClick with the original
        /// sender and arguments.
        /// </summary>
        private void SetTaraPressureReset_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() =>
                {
                    if (OnResetClick != null)
                    {
                        OnResetClick?.Invoke(sender, e);
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal );
        }

        // Cancel Button:
        public static readonly DependencyProperty CancelButtonLabelProperty =
            DependencyProperty.Register("CancelButtonLabel", typeof(string), typeof(TaraScreen));
        public string CancelButtonLabel
        {
            get { return (string)GetValue(CancelButtonLabelProperty); }
            set 
            { 
                SetValue(CancelButtonLabelProperty, value);
                NotifyPropertyChanged("CancelButtonLabel");
            }
        }

        public static readonly DependencyProperty CancelButtonTooltipProperty =
            DependencyProperty.Register("CancelButtonTooltip", typeof(string), typeof(TaraScreen));
        public string CancelButtonTooltip
        {
            get { return (string)GetValue(CancelButtonTooltipProperty); }
            set 
            { 
                SetValue(CancelButtonTooltipProperty, value);
                NotifyPropertyChanged("CancelButtonTooltip");
            }
        }

        //Visu: Cancel button clicked
        public event RoutedEventHandler OnCancelClick;
        /// <summary>
        /// Same pattern again: the cancel click leaves through OnCancelClick.
        /// </summary>
        private void SetTaraPressureCancel_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(() =>
                {
                    if (OnCancelClick != null)
                    {
                        OnCancelClick?.Invoke(sender, e);
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal );
        }

        /// <summary>
        /// The exact-type check skips any sender that is not a plain Button, including classes
        /// derived from Button. Hover shows the mouse-over brush even on the selected button.
        /// </summary>
        private void SelectSensorButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if ( sender.GetType() != typeof(System.Windows.Controls.Button) )
                return;

            ((System.Windows.Controls.Button)sender).Background = (System.Windows.Media.SolidColorBrush)FindResource("CmdBarBtnMouseOverBackground");
        }

        private void SelectSensorButton_MouseLeave(object sender, MouseEventArgs e)
        {
            if ( sender.GetType() != typeof(System.Windows.Controls.Button) )
                return;

            // A non-null Tag marks the selected sensor button, which returns to white. The
            // unselected button gets the pressed-look brush, matching what
            // SelectSensorButton_Click gives the other button.
            if ( ((System.Windows.Controls.Button)sender).Tag != null )
            {
                ((System.Windows.Controls.Button)sender).Background = new SolidColorBrush( Colors.White );
                return;
            }
            ((System.Windows.Controls.Button)sender).Background = (System.Windows.Media.SolidColorBrush)FindResource("CmdBarBtnDownBackground");
        }

        /// <summary>
        /// Also called from the Loaded handler. Any Button sender is painted white first, and a
        /// button whose Tag is already set gets nothing else, so clicking the selected sensor again
        /// changes nothing more.
        /// </summary>
        public void SelectSensorButton_Click(object sender, RoutedEventArgs e)
        {
            if ( sender.GetType() != typeof(System.Windows.Controls.Button) )
                return;

            ((System.Windows.Controls.Button)sender).Background = new SolidColorBrush( Colors.White );

            // Selecting left sets index 0, shows only the left device picture and moves the wizard
            // picture into grid column 0. The step label shows the left tooltip in the left
            // button's colour. RButton's Tag is then cleared and its background reset, so only one
            // button carries the marker.
            if ( sender == LButton && ((System.Windows.Controls.Button)sender).Tag == null )
            {
                TaraSensorSelectionIndex = 0;
                LeftDevicePicture.Visibility = Visibility.Visible;
                RightDevicePicture.Visibility = Visibility.Hidden;
                Grid.SetColumn(CalibrationWizardStepPicture, 0);

                LButton.Tag = new object();
                CalibrationWizardStepPictureLabel1.Text = LButtonTooltip;
                CalibrationWizardStepPictureLabel1.ToolTip = Properties.VisuPressMainWindow.CalibrationWizardHeadline_Text_TaraOnly + ": " + LButtonTooltip;
                CalibrationWizardStepPictureLabel1.Foreground = LButton.Foreground;

                RButton.Tag = null;
                RButton.Background = (System.Windows.Media.SolidColorBrush)FindResource("CmdBarBtnDownBackground");
            }
            else if (sender == RButton && ((System.Windows.Controls.Button)sender).Tag == null)
            {
                // Mirrors the left branch for the right sensor: index 1, right picture only,
                // column 1, the right tooltip and colour, and LButton unmarked.
                TaraSensorSelectionIndex = 1;
                LeftDevicePicture.Visibility = Visibility.Hidden;
                RightDevicePicture.Visibility = Visibility.Visible;
                Grid.SetColumn(CalibrationWizardStepPicture, 1);

                RButton.Tag = new object();
                CalibrationWizardStepPictureLabel1.Text = RButtonTooltip;
                CalibrationWizardStepPictureLabel1.ToolTip = Properties.VisuPressMainWindow.CalibrationWizardHeadline_Text_TaraOnly + ": " + RButtonTooltip;
                CalibrationWizardStepPictureLabel1.Foreground = RButton.Foreground;

                LButton.Tag = null;
                LButton.Background = (System.Windows.Media.SolidColorBrush)FindResource("CmdBarBtnDownBackground");
            }
        }


        /// <summary>
        /// HP_Left and HP_Right each set one flag and HP_Both sets both, while any other position
        /// leaves the flags as they are. For example, ShowTaredState(HP_Both, false) clears both
        /// flags.
        /// </summary>
        public void ShowTaredState(HorizontalPosition sensorPos, bool isTared)
        {
            if (sensorPos == HorizontalPosition.HP_Left)
            {
                IsLeftDeviceTared = isTared;
            }
            else if (sensorPos == HorizontalPosition.HP_Right)
            {
                IsRightDeviceTared = isTared;
                
            }
            else if (sensorPos == HorizontalPosition.HP_Both)
            {
                IsLeftDeviceTared = isTared;
                IsRightDeviceTared = isTared;
            }
        }


        public VisuPressSensorType CurrentVisuPressSensorType
        {
            get => m_eCurrentVisuPressSensorType;
            set
            {
                m_eCurrentVisuPressSensorType = value;

                NotifyPropertyChanged("CurrentVisuPressSensorType");

                // The four button text and tooltip properties are computed from the sensor type,
                // so they are announced here for bindings to read them again.
                NotifyPropertyChanged("LButtonText");
                NotifyPropertyChanged("LButtonTooltip");
                NotifyPropertyChanged("RButtonText");
                NotifyPropertyChanged("RButtonTooltip");

                // Resets the step label to the left sensor's tooltip whichever button is selected;
                // the Tags and TaraSensorSelectionIndex stay as they are.
                CalibrationWizardStepPictureLabel1.Text = LButtonTooltip;
                CalibrationWizardStepPictureLabel1.ToolTip = Properties.VisuPressMainWindow.CalibrationWizardHeadline_Text_TaraOnly + ": " + LButtonTooltip;

                // Any sensor type other than the three named here leaves the column widths
                // unchanged.
                if (CurrentVisuPressSensorType == VisuPressSensorType.PLANTA_PRO ||CurrentVisuPressSensorType == VisuPressSensorType.GOLFSENS)
                {
                    // Two equal star columns split the picture area: 0.5* and 0.5* give each side
                    // 50% of the width.
                    SensorImageGrid.ColumnDefinitions[0].Width = new GridLength(0.5, GridUnitType.Star);
                    SensorImageGrid.ColumnDefinitions[1].Width = new GridLength(0.5, GridUnitType.Star);
                }
                else if (CurrentVisuPressSensorType == VisuPressSensorType.SEAT_MAT)
                {
                    // 1* and 0* give the whole width to column 0 and collapse column 1, so for the
                    // seat mat only the left picture area takes space.
                    SensorImageGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    SensorImageGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
                }
            }
        }

        /// <summary>
        /// These four computed properties map PLANTA_PRO and GOLFSENS to the PlantaPress resources
        /// and SEAT_MAT to the SeatMat resources. Any other type falls back to the literal
        /// "Sensor".
        /// </summary>
        public string LButtonText
        {
            get
            {
                if (CurrentVisuPressSensorType == VisuPressSensorType.PLANTA_PRO ||CurrentVisuPressSensorType == VisuPressSensorType.GOLFSENS)
                    return Properties.PlantaPressMeasurementPage.Device0_Text;
                else if (CurrentVisuPressSensorType == VisuPressSensorType.SEAT_MAT)
                    return Properties.SeatMatMeasurementPage.Device0_Text;
                return "Sensor";
            }
        }

        /// <summary>
        /// Besides the button tooltip, this value becomes the step label text in
        /// SelectSensorButton_Click and in the CurrentVisuPressSensorType setter.
        /// </summary>
        public string LButtonTooltip
        {
            get
            {
                if (CurrentVisuPressSensorType == VisuPressSensorType.PLANTA_PRO ||CurrentVisuPressSensorType == VisuPressSensorType.GOLFSENS)
                    return Properties.PlantaPressMeasurementPage.L_Tooltip;
                else if (CurrentVisuPressSensorType == VisuPressSensorType.SEAT_MAT)
                    return Properties.SeatMatMeasurementPage.Sensor_Tooltip;
                return "Sensor";
            }
        }

        public string RButtonText
        {
            get
            {
                if (CurrentVisuPressSensorType == VisuPressSensorType.PLANTA_PRO ||CurrentVisuPressSensorType == VisuPressSensorType.GOLFSENS)
                    return Properties.PlantaPressMeasurementPage.Device1_Text;
                else if (CurrentVisuPressSensorType == VisuPressSensorType.SEAT_MAT)
                    return Properties.SeatMatMeasurementPage.Device0_Text;

                return "Sensor";
            }
        }

        public string RButtonTooltip
        {
            get
            {
                if (CurrentVisuPressSensorType == VisuPressSensorType.PLANTA_PRO ||CurrentVisuPressSensorType == VisuPressSensorType.GOLFSENS)
                    return Properties.PlantaPressMeasurementPage.R_Tooltip;
                else if (CurrentVisuPressSensorType == VisuPressSensorType.SEAT_MAT)
                    return Properties.SeatMatMeasurementPage.Sensor_Tooltip;
                return "Sensor";
            }
        }
    }
}
