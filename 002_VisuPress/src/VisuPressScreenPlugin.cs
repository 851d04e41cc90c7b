/*
 * Shows a plugin's control as a top-most screen element of the main window. Initialization
 * registers the element under PluginId, the plugin button calls Show, and the plugin's finished
 * callback calls Hide. Show and Hide check IsVisible, then toggle the back button on the page
 * dispatcher. They then queue a main-window dispatcher call that notifies the plugin, sends the
 * GUI-enabled status and sets the element's visibility. IsVisible reads that visibility back from
 * the window.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using Newtonsoft.Json.Linq;
using System.Windows;
using VisuPress.CoreTypes;
using static Helpers.DeviceType;

namespace VisuPress // !!! Dont change the namespace. Its the core also !!!
{
    public class VisuPressScreenPlugin : App_VisuPressPlugins
    {
        /// <summary>
        /// .ctor
        /// </summary>
        /// <param name="vpp"></param>
        public VisuPressScreenPlugin(VisuPressPlugins.IVisuPressPlugin vpp) : base(vpp) { }


        protected override bool InitVisuPressPluginSupport()
        {
            // The base result is not used. The element is added even if base initialization
            // failed, and m_bIsInitialized decides the return value.
            base.InitVisuPressPluginSupport();
            AddPluginControlAsTopMostScreenElement();
            return m_bIsInitialized;
        }


        public void RemovePluginControlAsTopMostScreenElement()
        {
            TackMainWindow.RemoveTopMostScreenElement(PluginId);
        }


        public void AddPluginControlAsTopMostScreenElement()
        {
            TackMainWindow.AddTopMostScreenElement(PluginId, VPP, ScreenSize, 199);
        }


        /// <summary>
        /// Vigator button clicked
        /// </summary>
        protected override void OnPluginButtonClick(object sender, RoutedEventArgs e)
        {
            Show();
        }


        protected override void OnPluginFinished(VisuPressPlugins.IVisuPressPlugin sender, VisuPressPlugins.PluginFinishedResult vppResult)
        {
            Hide();
        }


        public Size ScreenSize
        {
            get { return VPP.ScreenSize; }
        }


        public void Show()
        {
            if (IsInitialized && false == IsVisible)
            {
                // Both dispatcher calls are queued, so Show returns before the element is visible.
                // IsVisible reports the change only after the inner call has run.
                CurrentPage.Dispatcher.InvokeAsync(() =>
                {
                    if (null != TackMainWindow.BackButton)
                    {
                        TackMainWindow.BackButton.IsEnabled = false;
                    }

                    TackMainWindow.Dispatcher.InvokeAsync(async () =>
                    {
                        // Order on show: the plugin is told first, then the GUI is disabled, then
                        // the element becomes visible.
                        VPP.OnShow();
                        await VisuPressApp.ProxySend_ChangeIsGuiEnabledStatus(false);
                        await TackMainWindow.SetTopMostScreenVisibility(PluginId, Visibility.Visible);
                    });
                });
            }
        }

        public void Hide()
        {
            if (IsInitialized && IsVisible)
            {
                CurrentPage.Dispatcher.InvokeAsync(() =>
                {
                    if (null != TackMainWindow.BackButton)
                    {
                        TackMainWindow.BackButton.IsEnabled = true;
                    }

                    TackMainWindow.Dispatcher.InvokeAsync(async () =>
                    {
                        // Reverse of Show: the plugin is told, the GUI is re-enabled, then the
                        // element is collapsed.
                        VPP.OnHide();
                        await VisuPressApp.ProxySend_ChangeIsGuiEnabledStatus(true);
                        await TackMainWindow.SetTopMostScreenVisibility(PluginId, Visibility.Collapsed);
                    });
                });
            }
        }


        public bool IsVisible
        {
            get
            {
                // vis starts as Visible, so the result is true unless the call writes another
                // value. Hidden and Collapsed both give false.
                Visibility vis = Visibility.Visible;
                TackMainWindow.GetTopMostScreenVisibility(PluginId, ref vis);

                if (Visibility.Visible == vis)
                    return true;

                return false;
            }
        }
    }
}
