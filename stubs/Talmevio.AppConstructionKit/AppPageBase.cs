// Stand-in for the maker's app framework Talmevio.AppConstructionKit: the base class of all pages
// (translated strings, property notification, command bar button highlighting) and the page
// interfaces, written from the calls the program makes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Talmevio.AppConstructionKit.AppPage
{
    /// <summary>
    /// A page that names the resource file of its translated strings.
    /// </summary>
    public interface ITranslation
    {
        /// <summary>
        /// File name of the page's string resources (the extension is ignored).
        /// </summary>
        string TranslationResourceName { get; }
    }

    /// <summary>
    /// Marks a page that loads its files after construction, once it is loaded.
    /// </summary>
    public interface ILoadFiles
    {
    }

    /// <summary>
    /// Handler of a page's navigation hooks; gets the page and the name of the other page of the
    /// navigation (empty if there is none).
    /// </summary>
    public delegate Task<bool> PageNavigationEventHandler(AppPageBase sender, string pageName);

    /// <summary>
    /// Base class of the application's pages.
    /// </summary>
    public class AppPageBase : Page, INotifyPropertyChanged
    {
        #region Nested types
        /// <summary>
        /// State of a command bar button that can be switched on and off.
        /// </summary>
        public enum ToggleStatus
        {
            Off,
            On,
            AllOn,
            Checked,
            Unchecked,
            Active,
            Inactive,
            HistoryView,
            Toggled,
            LeftButtonIsOn
        }
        #endregion

        #region Fields
        /// <summary>
        /// The resource manager of the page's translated strings; built by InitResourceManager.
        /// </summary>
        protected ResourceManager m_RM = null;

        private readonly Dictionary<Button, DispatcherTimer> m_dictHighlightTimers = new Dictionary<Button, DispatcherTimer>();
        private readonly Dictionary<Button, Brush> m_dictHighlightOriginalBrushes = new Dictionary<Button, Brush>();
        #endregion

        #region Constructor
        /// <summary>
        /// Creates the page.
        /// </summary>
        public AppPageBase()
        {
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised when the main window's frame starts to navigate to this page, before it is
        /// loaded; the name is the one of the page shown so far.
        /// </summary>
        public event PageNavigationEventHandler PageLoading;

        /// <summary>
        /// Raised when the main window's frame starts to navigate away from this page, before it
        /// is unloaded; the name is the one of the page shown next.
        /// </summary>
        public event PageNavigationEventHandler PageUnloading;
        #endregion

        #region INotifyPropertyChanged
        /// <summary>
        /// Raised when a property of the page changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property (the calling property if none is named).
        /// </summary>
        public void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Properties
        /// <summary>
        /// The running application.
        /// </summary>
        public Application CurrentApp
        {
            get { return Application.Current; }
        }

        /// <summary>
        /// Command bar buttons blink only while this is true.
        /// </summary>
        public bool UseHighlightning { get; set; } = false;
        #endregion

        #region Page life cycle
        /// <summary>
        /// Builds m_RM; pages override it to choose their resource file.
        /// </summary>
        protected virtual void InitResourceManager()
        {
        }

        /// <summary>
        /// Called when a page is shown: the main window's title becomes the given text.
        /// </summary>
        public void Init(string windowTitle)
        {
            MainWindow mainWindow = Application.Current?.MainWindow as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.WindowTitle = windowTitle;
            }
        }

        /// <summary>
        /// Called when a device has finished transferring a record; pages that download records
        /// override it. The base does nothing.
        /// </summary>
        public virtual Task OnEndUpdateTransferData(Dictionary<string, string> newDownloadedRecordInfo, float[] newDownloadedSensorTara,
            Dictionary<ushort, byte[]> newDownloadedSensorInfo, SortedDictionary<DateTime, float[]> newDownloadedRecordPressureData,
            SortedDictionary<DateTime, FtdiCommunication.MatrixSensor.IMU.MatrixIMUData> newDownloadedRecordIMUData, bool finishedSuccessful, int nSensorConnectionIndex)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs the PageLoading (or PageUnloading) handlers one after the other; a handler that
        /// fails is logged and the next one runs.
        /// </summary>
        internal async Task RaisePageNavigationHook(bool bIsLoading, string otherPageName)
        {
            PageNavigationEventHandler handlers = bIsLoading ? PageLoading : PageUnloading;
            if (handlers == null)
            {
                return;
            }

            foreach (PageNavigationEventHandler handler in handlers.GetInvocationList())
            {
                try
                {
                    await handler(this, otherPageName ?? string.Empty);
                }
                catch (Exception e)
                {
                    await VisuPress.Logging.Logger.LogExceptionAsync("Page navigation hook of " + Name + " failed!", e);
                }
            }
        }
        #endregion

        #region String resources
        /// <summary>
        /// The translated string with the given key in the current UI culture; an empty string if
        /// the key is unknown.
        /// </summary>
        public string GetPageStringResource(string key)
        {
            if (m_RM == null)
            {
                InitResourceManager();
            }

            return m_RM?.GetString(key, CultureInfo.CurrentUICulture) ?? string.Empty;
        }

        /// <summary>
        /// A list stored as one translated string whose entries are separated by ';'.
        /// </summary>
        public List<string> GetPageStringListResource(string key)
        {
            string value = GetPageStringResource(key);
            if (string.IsNullOrEmpty(value))
            {
                return new List<string>();
            }

            return value.Split(';').Select(it => it.Trim()).ToList();
        }

        /// <summary>
        /// A table stored as one translated string of ','-separated "name:number" entries, in the
        /// order of the string; entries without a number are left out.
        /// </summary>
        public Dictionary<string, int> GetPageStringIntDictResource(string key)
        {
            Dictionary<string, int> dict = new Dictionary<string, int>();
            foreach (string entry in GetPageStringResource(key).Split(','))
            {
                int nSeparator = entry.LastIndexOf(':');
                int nValue;
                if (nSeparator > 0 && int.TryParse(entry.Substring(nSeparator + 1).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out nValue))
                {
                    dict[entry.Substring(0, nSeparator).Trim()] = nValue;
                }
            }

            return dict;
        }
        #endregion

        #region Command bar buttons
        /// <summary>
        /// Lets a button blink between two background brushes until DehighlightingButton is called
        /// or it has blinked the given number of times (0 = without end).
        /// </summary>
        /// <param name="button">The button that is highlighted.</param>
        /// <param name="blinkTarget">The control whose background blinks; null for the button itself.</param>
        /// <param name="nBlinkCount">Number of blinks, 0 without end.</param>
        /// <param name="brushFrom">Background between the blinks.</param>
        /// <param name="brushTo">Background while lit.</param>
        /// <param name="dBlinkIntervalInSeconds">Time between two changes of the background.</param>
        protected void HighlightingButton(Button button, Control blinkTarget = null, int nBlinkCount = 0, Brush brushFrom = null, Brush brushTo = null, double dBlinkIntervalInSeconds = 0.5)
        {
            if (!UseHighlightning || button == null)
            {
                return;
            }

            DehighlightingButton(button);

            Control target = blinkTarget ?? button;
            m_dictHighlightOriginalBrushes[button] = target.Background;

            int nChanges = 0;
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(dBlinkIntervalInSeconds > 0 ? dBlinkIntervalInSeconds : 0.5) };
            timer.Tick += (s, e) =>
            {
                nChanges++;
                target.Background = (nChanges % 2 == 1) ? brushTo : brushFrom;
                if (nBlinkCount > 0 && nChanges >= 2 * nBlinkCount)
                {
                    DehighlightingButton(button);
                }
            };
            timer.Tag = target;
            m_dictHighlightTimers[button] = timer;
            timer.Start();
        }

        /// <summary>
        /// Stops the blinking of a button and gives it back its background.
        /// </summary>
        protected void DehighlightingButton(Button button)
        {
            DispatcherTimer timer;
            if (button == null || !m_dictHighlightTimers.TryGetValue(button, out timer))
            {
                return;
            }

            timer.Stop();
            ((Control)timer.Tag).Background = m_dictHighlightOriginalBrushes[button];
            m_dictHighlightTimers.Remove(button);
            m_dictHighlightOriginalBrushes.Remove(button);
        }

        /// <summary>
        /// True while the button blinks.
        /// </summary>
        protected bool IsButtonHighlighted(Button button)
        {
            return (button != null) && m_dictHighlightTimers.ContainsKey(button);
        }

        /// <summary>
        /// Shows a command bar button as switched on (bold label) or off (Off, Unchecked, Inactive).
        /// </summary>
        protected void ToggleButton(Button button, ToggleStatus toggleStatus)
        {
            if (button == null)
            {
                return;
            }

            bool bIsOff = (toggleStatus == ToggleStatus.Off) || (toggleStatus == ToggleStatus.Unchecked) || (toggleStatus == ToggleStatus.Inactive);
            button.FontWeight = bIsOff ? FontWeights.Normal : FontWeights.Bold;
        }
        #endregion
    }
}
