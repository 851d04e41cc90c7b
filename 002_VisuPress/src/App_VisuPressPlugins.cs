
/*
 * Wraps one plugin object so the host application can talk to it. The constructor stores the
 * plugin and calls InitVisuPressPluginSupport, which asks the plugin for its integration
 * definition. When a definition comes back, it subscribes to the plugin's start, finish,
 * wait-screen and translation events. Pages pass themselves to InitializePluginSupport,
 * UpdatePluginSupport and DeinitializePluginSupport, which test which page interfaces the page
 * implements. For each capability the plugin also implements, they hook page methods onto plugin
 * request delegates or copy page values into plugin properties. The command-bar button starts the
 * plugin through StartPlugin, which first pushes a "*" update from the current page on the
 * dispatcher.
 */
using Helpers;

using FTD2XX_NET;

using MasterDataComponents;

using MeasuringComponents;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ServiceModel;
using System.ComponentModel.Composition.Hosting;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Principal;

using System.Threading.Tasks;

using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;

using VisuPress.Logging;

using VisuPressPlugins;

namespace VisuPress
{
    /// <summary>
    /// Represents the base class for VisuPressPlugins. (VPP)
    /// </summary>
    public class App_VisuPressPlugins
    {
        #region Properties

        /// <summary>
        /// Flag that is true if plugin has been initialized, else false.
        /// </summary>
        protected bool m_bIsInitialized = false;

        /// <summary>
        /// Reads m_bIsInitialized, which InitVisuPressPluginSupport sets to true only on the path
        /// where the plugin returned a non-null integration definition. A null plugin or a null
        /// definition leaves it false. Nothing in this class sets it back to false.
        /// </summary>
        public bool IsInitialized
        {
            get { return m_bIsInitialized; }
        }


        /// <summary>
        /// Returns the VisuPressApp.
        /// </summary>
        protected VisuPressApp VisuPressApp { get { return (VisuPressApp)Application.Current; } }

        /// <summary>
        /// Returns the MainWindow of the VisuPressApp.
        /// </summary>
        protected MainWindow TackMainWindow { get { return (MainWindow)VisuPressApp.MainWindow; } }

        /// <summary>
        /// Returns the current FrameContent of the VisuPressApp as VisuPressPageBase.
        /// </summary>
        protected VisuPressPageBase CurrentPage { get { return (VisuPressPageBase)TackMainWindow.PageFrame.Content; } }

        /// <summary>
        /// Requests the integration definition of the plugin.
        /// </summary>
        public PluginIntegrationDefinition IntegrationDefinition { get; protected set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor of App_VisuPressPlugins.
        /// </summary>
        /// <param name="vpp"></param>
        public App_VisuPressPlugins(IVisuPressPlugin vpp)
        {
            // The plugin is stored before InitVisuPressPluginSupport runs, because that method,
            // every Support* property and every typed VPP_* view read VPP. VPP has only a getter,
            // so the wrapped plugin is fixed for the lifetime of this wrapper.
            this.VPP = vpp;

            // Initialization runs from inside the base constructor. A derived class that overrides
            // InitVisuPressPluginSupport therefore has its override called before the derived
            // constructor body has run, so fields set in that body are not yet available to the
            // override.
            InitVisuPressPluginSupport();
        }

        /// <summary>
        /// Calls callback OnStartPlugin from plugin.
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        public async Task<bool> StartPlugin(object sender)
        {
            // With no plugin there is nothing to start, so the method returns false without
            // touching the page or the dispatcher.
            if (this.VPP != null)
            {
                // Update plugin binding infos
                await Helpers.CurrentAppDispatcher.InvokeAsync(() =>
                {
                    // "*" is the only property name that the statistic, visualization,
                    // master-data, record-data and comparison update methods act on, while the
                    // menu-integration update ignores it. This call therefore refreshes every data
                    // value the plugin reads from the current page before the plugin starts. It
                    // runs through the application dispatcher because CurrentPage reads the main
                    // window's frame content.
                    UpdatePluginSupport(CurrentPage, new System.ComponentModel.PropertyChangedEventArgs("*"));

                }, System.Windows.Threading.DispatcherPriority.Normal);

                // Start plugin
                bool bOnStartPluginSuccess = await this.VPP.OnStartPlugin();

                // The result is exactly what the plugin's OnStartPlugin reports. The wrapper adds
                // no check of its own, and the awaited dispatcher update above has already
                // finished by this point.
                return bOnStartPluginSuccess;
            }

            return false;
        }

        #endregion

        #region PluginSupport Methods

        /// <summary>
        /// Initializes plugin.
        /// </summary>
        /// <returns></returns>
        protected virtual bool InitVisuPressPluginSupport()
        {
            // The file version information of the assembly that contains this class is read and
            // handed to the plugin's InitializePlugin. It is read even when VPP is null, although
            // it is only used inside the branch below.
            System.Diagnostics.FileVersionInfo fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);

            if (VPP != null)
            {
                // A null definition means no events are wired and m_bIsInitialized stays as it
                // was. A non-null definition is kept in IntegrationDefinition, whose
                // IntegratePluginInPage lookups drive every later visibility and enablement
                // decision.
                this.IntegrationDefinition = this.VPP.InitializePlugin(fileVersionInfo);

                // Register events
                if (this.IntegrationDefinition != null)
                {
                    // Plugin started/finished
                    this.VPP.PluginStarted -= new NotifyPluginStarted(VPP_PluginStartedCallback);
                    // Each handler is removed before it is added, so calling this method again
                    // does not attach it twice. Two delegates built from the same target and
                    // method compare equal, and removing a handler that is not attached has no
                    // effect.
                    this.VPP.PluginStarted += new NotifyPluginStarted(VPP_PluginStartedCallback);
                    this.VPP.PluginFinished -= new NotifyPluginFinished(PluginFinishedCallback);
                    // PluginFinishedCallback passes the finish result on to the OnPluginFinished
                    // hook and then to the application.
                    this.VPP.PluginFinished += new NotifyPluginFinished(PluginFinishedCallback);

                    // Plugin WaitScreen
                    this.VPP.PluginShowWaitScreen -= this.PluginShowWaitScreenCallback;
                    // The three wait-screen handlers turn plugin requests into ShowWaitScreen,
                    // ChangeWaitScreenMessage and HideWaitScreen calls on the main window, each
                    // run through the application dispatcher.
                    this.VPP.PluginShowWaitScreen += this.PluginShowWaitScreenCallback;
                    this.VPP.PluginChangeWaitScreenMessage -= this.PluginChangeWaitScreenMessageCallback;
                    this.VPP.PluginChangeWaitScreenMessage += this.PluginChangeWaitScreenMessageCallback;
                    this.VPP.PluginHideWaitScreen -= this.PluginHideWaitScreenCallback;
                    this.VPP.PluginHideWaitScreen += this.PluginHideWaitScreenCallback;

                    // Translations
                    if (this.SupportMenuIntegration)
                    {
                        VPP_MenuIntegration.PluginTranslationChanged -= new NotifyPluginTranslationChanged(TranslationChangedCallback);
                        // Translation events are only wired for menu-integration plugins, since
                        // only they expose the button texts. After subscribing, the plugin
                        // immediately receives the name of the app's currently selected language.
                        VPP_MenuIntegration.PluginTranslationChanged += new NotifyPluginTranslationChanged(TranslationChangedCallback);

                        // Load default translation
                        VPP_MenuIntegration.OnTranslationChange(VisuPressApp.CurrentSelectedLanguage.Name);
                    }

                    // Reached whenever the definition is non-null, whether or not the plugin
                    // supports menu integration.
                    this.m_bIsInitialized = true;
                }
            }

            // The method returns the field rather than a local result, so a repeated call reports
            // true once any earlier call has succeeded.
            return m_bIsInitialized;
        }

        #region Callbacks from IVisuPressPlugin

        private async Task VPP_PluginStartingCallback(IVisuPressPlugin sender)
        {
            try
            {
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("VPP_PluginStartingCallback(...) failed!", ex);
            }
        }

        /// <summary>
        /// The try block returns true at once, so this handler reports success to the plugin for
        /// every PluginStarted event. The logging path after the catch is only reached if code
        /// inside the try throws.
        /// </summary>
        private async Task<bool> VPP_PluginStartedCallback(IVisuPressPlugin sender, bool bSuccess)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("VPP_PluginStartedCallback(...) failed!", ex);
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Is used for initializing the support of each plugin interface.
        /// </summary>
        /// <param name="sender"></param>
        public void InitializePluginSupport(object sender)
        {
            // The checks are independent ifs, not else-ifs, so a page that implements several
            // support interfaces has each one wired. For example, a page implementing both
            // ISupportDataVisualizationPlugin and ISupportDataVisualization2Plugin is passed to
            // both init methods. Each init method then checks the plugin side too, so only
            // capabilities that both page and plugin share get connected.
            if (sender is ISupportGeneralStatisticDataPlugin)
            {
                InitGeneralStatisticDataSupport(sender);
            }
            if (sender is ISupportGeneralStatisticData2Plugin)
            {
                InitGeneralStatisticData2Support(sender);
            }
            if (sender is ISupportDataVisualizationPlugin)
            {
                InitDataVisualizationSupport(sender);
            }
            if (sender is ISupportDataVisualization2Plugin)
            {
                InitDataVisualization2Support(sender);
            }
            if (sender is ISupportPageMenuIntegrationPlugin)
            {
                InitMenuIntegrationSupport(sender);
            }
            if (sender is ISupportMasterDataOperationPlugin)
            {
                InitMasterDataOperationSupport(sender);
            }
            if (sender is ISupportRecordDataOperationPlugin)
            {
                InitRecordDataOperationSupport(sender);
            }
            if (sender is ISupportRecordDataComparisionPlugin)
            {
                InitRecordDataComparisionSupport(sender);
            }
        }

        /// <summary>
        /// Is used for deinitialization of support of each plugin interface.
        /// </summary>
        /// <param name="sender"></param>
        public void DeinitializePluginSupport(object sender)
        {
            // Mirrors InitializePluginSupport interface by interface. Each deinit method builds
            // delegates from this same sender, so it must be the page instance that was given to
            // InitializePluginSupport for the removal to match.
            if (sender is ISupportGeneralStatisticDataPlugin)
            {
                DeinitGeneralStatisticDataSupport(sender);
            }
            if (sender is ISupportGeneralStatisticData2Plugin)
            {
                DeinitGeneralStatisticData2Support(sender);
            }
            if (sender is ISupportDataVisualizationPlugin)
            {
                DeinitDataVisualizationSupport(sender);
            }
            if (sender is ISupportDataVisualization2Plugin)
            {
                DeinitDataVisualization2Support(sender);
            }
            if (sender is ISupportPageMenuIntegrationPlugin)
            {
                DeinitMenuIntegrationSupport(sender);
            }
            if (sender is ISupportMasterDataOperationPlugin)
            {
                DeinitMasterDataOperationSupport(sender);
            }
            if (sender is ISupportRecordDataOperationPlugin)
            {
                DeinitRecordDataOperationSupport(sender);
            }
            if (sender is ISupportRecordDataComparisionPlugin)
            {
                DeinitRecordDataComparisionSupport(sender);
            }
        }

        /// <summary>
        /// Is used for updating data interface of each plugin (eg. GetVisualizationCount).
        /// </summary>
        /// <param name="sender"></param>
        public void UpdatePluginSupport(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A null event argument makes the whole update a no-op. The called methods read
            // e.PropertyName without any null check of their own.
            if (e != null)
            {
                // As in InitializePluginSupport, every support interface the sender implements
                // gets its own update call, in the same fixed order.
                if (sender is ISupportGeneralStatisticDataPlugin)
                {
                    this.UpdateGeneralStatisticDataSupport(sender, e);
                }
                if (sender is ISupportGeneralStatisticData2Plugin)
                {
                    this.UpdateGeneralStatisticData2Support(sender, e);
                }
                if (sender is ISupportDataVisualizationPlugin)
                {
                    this.UpdateDataVisualizationSupport(sender, e);
                }
                if (sender is ISupportDataVisualization2Plugin)
                {
                    this.UpdateDataVisualization2Support(sender, e);
                }
                if (sender is ISupportPageMenuIntegrationPlugin)
                {
                    this.UpdateMenuIntegrationSupport(sender, e);
                }
                if (sender is ISupportMasterDataOperationPlugin)
                {
                    this.UpdateMasterDataOperationSupport(sender, e);
                }
                if (sender is ISupportRecordDataOperationPlugin)
                {
                    this.UpdateRecordDataOperationSupport(sender, e);
                }
                if (sender is ISupportRecordDataComparisionPlugin)
                {
                    this.UpdateRecordDataComparisionSupport(sender, e);
                }
            }
        }
        #endregion

        #region MenuIntegration - CommandBarButton

        /// <summary>
        /// Set once by the constructor. The Support* properties test its runtime type on each read,
        /// and the VPP_* properties return it cast to one interface or null.
        /// </summary>
        protected IVisuPressPlugin VPP { get; }

        /// <summary>
        /// Created lazily by InsertCommandBarButtonTo and replaced there when the existing instance
        /// still has a parent. TranslationChangedCallback and UpdateMenuIntegrationSupport act on
        /// whichever instance is current, and a replaced instance no longer receives those updates.
        /// </summary>
        public CommandBarButton CommandBarButton;
        /// <summary>
        /// Inserts a Plugin-CommandBarButton on the end of the MenuIntegrationElement-StackPanelElement.
        /// </summary>
        /// <param name="panelElem"></param>
        public void InsertCommandBarButtonTo(StackPanel panelElem, int posIndex = -1)
        {
            // A null panel is ignored silently, so a page without a command menu element gets no
            // button and no error.
            if (panelElem == null)
            {
                return;
            }

            try
            {
                // Without menu integration no button is ever created. CommandBarButton then stays
                // null, and the later enable, visibility and translation updates skip it.
                if (this.SupportMenuIntegration)
                {
                    if (CommandBarButton == null)
                    {
                        // The new button's Click goes to PluginButtonClickCallback, which starts
                        // the plugin. The remove before the add follows the same no-duplicate
                        // pattern used for the plugin events.
                        this.CommandBarButton = new CommandBarButton(this);
                        this.CommandBarButton.Click -= new RoutedEventHandler(PluginButtonClickCallback);
                        this.CommandBarButton.Click += new RoutedEventHandler(PluginButtonClickCallback);
                    }
                    else
                    {
                        // Handle a special case when a CommandBarButton is still a child of another panel! The panel will not accept is fo a new container, because it has already a container!
                        if (CommandBarButton.Parent != null)
                        {
                            // The fresh instance gets its own Click subscription. The old instance
                            // is not removed from its previous panel here and keeps its own Click
                            // handler.
                            this.CommandBarButton = new CommandBarButton(this);
                            this.CommandBarButton.Click -= new RoutedEventHandler(PluginButtonClickCallback);
                            this.CommandBarButton.Click += new RoutedEventHandler(PluginButtonClickCallback);
                        }
                    }

                    // Find old button and remove it
                    CommandBarButton currentChild = null;
                    // Looks for a child button with the same Name, such as one left over from an
                    // earlier call. If several match, only the last one found is removed. The
                    // removal waits until after the loop, because changing Children while it is
                    // being enumerated would break the enumeration.
                    foreach (var child in panelElem.Children)
                    {
                        if (child.GetType() == typeof(CommandBarButton) && ((CommandBarButton)child).Name == this.CommandBarButton.Name)
                        {
                            currentChild = (CommandBarButton)child;
                        }
                    }
                    if (currentChild != null)
                    {
                        // If the current button is itself a child of this panel, it is removed
                        // here and re-inserted below, which moves it to the configured index.
                        panelElem.Children.Remove(currentChild);
                    }

                    // Insert new button to panel
                    if (!panelElem.Children.Contains(this.CommandBarButton))
                    {

                        // Insert accepts indexes from 0 up to Count, so the plugin's
                        // ButtonMenuIndex is used when it fits and the button is appended
                        // otherwise. For example, with 3 children an index of 3 inserts at the
                        // end, while an index of 5 falls back to Add.
                        if(panelElem.Children.Count >= VPP_MenuIntegration.ButtonMenuIndex)
                        {
                            panelElem.Children.Insert(VPP_MenuIntegration.ButtonMenuIndex, this.CommandBarButton);
                        }
                        else
                        {
                            panelElem.Children.Add(this.CommandBarButton);
                        }
                    }

                    // Forces a synchronous measure and arrange pass, so the panel is laid out with
                    // the new button before this method returns.
                    panelElem.UpdateLayout();
                }
            }
            catch (Exception exc)
            {
                string temp = exc.Message;
            }
        }

        /// <summary>
        /// Returns the plugin cast to the menu interface, or null when it lacks that interface.
        /// Callers therefore either check SupportMenuIntegration first or use the null-conditional
        /// operator, as the button properties further down do.
        /// </summary>
        protected IVisuPressPluginMenuIntegration VPP_MenuIntegration
        {
            get
            {
                if (this.SupportMenuIntegration)
                {
                    return (IVisuPressPluginMenuIntegration)VPP;
                }
                return null;
            }
        }

        /// <summary>
        /// Calls ChangeTranslation callback of VPP with a new language code.
        /// </summary>
        /// <param name="langCode"></param>
        public void ChangeTranslation(string langCode)
        {
            // A plugin implementing both interfaces receives only the IScreenPlugin call, because
            // that branch is tested first. A plugin implementing neither is left alone.
            if (VPP is IVisuPressPluginMenuIntegration || VPP is IScreenPlugin)
            {
                if (VPP is IScreenPlugin)
                {
                    ((IScreenPlugin)VPP).OnTranslationChange(langCode);
                }
                else if (VPP is IVisuPressPluginMenuIntegration)
                {
                    ((IVisuPressPluginMenuIntegration)VPP).OnTranslationChange(langCode);
                }
            }
        }

        /// <summary>
        /// Looks up the definition for the sender's own page type. Only a CommandBar menu
        /// integration places the button into the page's command menu element, and a page type
        /// missing from IntegratePluginInPage gets no button. The two updates below run in either
        /// case.
        /// </summary>
        protected void InitMenuIntegrationSupport(object sender)
        {

            if (this.SupportMenuIntegration)
            {
                // Integrate plugin button into page command bar (MenuIntegrationType.CommandBar)
                PageIntegrationDefinition definition = null;
                if (this.IntegrationDefinition.IntegratePluginInPage.TryGetValue(((IVisuPressPage)sender).VisuPressPageType, out definition))
                {
                    if (definition.IntegrateInMenu == MenuIntegrationType.CommandBar)
                    {
                        InsertCommandBarButtonTo(((ISupportPageMenuIntegrationPlugin)sender).PageCommandMenuElement);
                    }
                }

                // Update interface
                UpdateMenuIntegrationSupport(sender, new System.ComponentModel.PropertyChangedEventArgs("CurrentVisualizationMode"));
                // Together with the call above, this sets the button's enabled state and
                // visibility for both the measure-page and the master-data-page definitions right
                // after insertion. Two calls are needed because UpdateMenuIntegrationSupport
                // handles one mode name per call.
                UpdateMenuIntegrationSupport(sender, new System.ComponentModel.PropertyChangedEventArgs("CurrentMasterDataMode"));
            }
        }

        /// <summary>
        /// No menu-integration state is undone here. The button inserted by
        /// InitMenuIntegrationSupport stays in its panel until a later InsertCommandBarButtonTo
        /// call removes or replaces it.
        /// </summary>
        protected void DeinitMenuIntegrationSupport(object sender)
        {
            if (this.SupportMenuIntegration)
            {

            }
        }

        /// <summary>
        /// Acts only on the two mode names and ignores every other name, including "*". It looks up
        /// the definition under the fixed MeasurePage or MasterDataPage key, not the sender's page
        /// type. The definition's runtime type must equal the expected type exactly (GetType ==),
        /// so a derived definition type would not match.
        /// </summary>
        protected void UpdateMenuIntegrationSupport(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.SupportMenuIntegration)
            {
                if (sender is IVisuPressPage)
                {
                    try
                    {
                        // Both modes are read before the property name is tested, so any exception
                        // from either getter ends the update through the catch below, even when
                        // only one of the two modes is needed.
                        VisualizationMode visualizationMode = ((IVisuPressPage)sender).CurrentVisualizationMode;
                        MasterDataMode masterDataMode = ((IVisuPressPage)sender).CurrentMasterDataMode;

                        PageIntegrationDefinition definition = null;
                        if (e.PropertyName == "CurrentVisualizationMode")
                        {
                            if (this.IntegrationDefinition.IntegratePluginInPage.TryGetValue(VisuPressPageType.MeasurePage, out definition))
                            {
                                if (definition.GetType() == typeof(MeasurementPageIntegrationDefinition))
                                {
                                    if (this.CommandBarButton != null)
                                    {
                                        // The measure-page definition maps the page's current
                                        // visualization mode to an enabled flag and a Visibility.
                                        // For example, if it reports Collapsed for that mode, the
                                        // button leaves the command bar's layout until a later
                                        // mode change makes it visible again.
                                        this.CommandBarButton.IsEnabled = ((MeasurementPageIntegrationDefinition)definition).GetPluginEnabledInMode(visualizationMode);
                                        this.CommandBarButton.Visibility = ((MeasurementPageIntegrationDefinition)definition).GetPluginVisibilityInMode(visualizationMode);
                                    }
                                }
                            }
                        }
                        else if (e.PropertyName == "CurrentMasterDataMode")
                        {
                            // The master-data counterpart of the branch above, keyed by the page's
                            // current master-data mode and using the
                            // MasterDataDetailsPageIntegrationDefinition mapping instead.
                            if (this.IntegrationDefinition.IntegratePluginInPage.TryGetValue(VisuPressPageType.MasterDataPage, out definition))
                            {
                                if (definition.GetType() == typeof(MasterDataDetailsPageIntegrationDefinition))
                                {
                                    if (this.CommandBarButton != null)
                                    {
                                        this.CommandBarButton.IsEnabled = ((MasterDataDetailsPageIntegrationDefinition)definition).GetPluginEnabledInMode(masterDataMode);
                                        this.CommandBarButton.Visibility = ((MasterDataDetailsPageIntegrationDefinition)definition).GetPluginVisibilityInMode(masterDataMode);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Computed from VPP's runtime type on every read. Because VPP never changes, the result is
        /// fixed for the wrapper's lifetime, and the same holds for every other Support* property
        /// below.
        /// </summary>
        public bool SupportMenuIntegration
        {
            get
            {
                if (VPP is IVisuPressPluginMenuIntegration)
                {
                    return true;
                }
                return false;
            }
        }

        #endregion

        #region IGeneralStatisticData - InvasiveStatistic - EventMarker

        /// <summary>
        /// The typed view of the plugin for general statistic data, or null when the plugin lacks
        /// that interface. It follows the same pattern as VPP_MenuIntegration.
        /// </summary>
        protected IGeneralStatisticDataPlugin VPP_GeneralStatisticData
        {
            get
            {
                if (this.SupportGeneralStatisticData)
                {
                    return (IGeneralStatisticDataPlugin)VPP;
                }
                return null;
            }
        }

        /// <summary>
        /// Attaches the page's GetStatisticFrames method to the plugin's delegate member, so the
        /// plugin can ask the page for statistic frames. Re-initializing the same page does not add
        /// a second copy, because the delegate built here equals the one removed just before it.
        /// </summary>
        public void InitGeneralStatisticDataSupport(object sender)
        {
            if (this.SupportGeneralStatisticData)
            {
                if (sender is ISupportGeneralStatisticDataPlugin)
                {
                    VPP_GeneralStatisticData.GetStatisticFrames -= new CalculateStatisticFrames(((ISupportGeneralStatisticDataPlugin)sender).GetStatisticFrames);
                    VPP_GeneralStatisticData.GetStatisticFrames += new CalculateStatisticFrames(((ISupportGeneralStatisticDataPlugin)sender).GetStatisticFrames);
                }
            }
        }

        /// <summary>
        /// The removal only matches when sender is the same page instance that was passed to
        /// InitGeneralStatisticDataSupport. A delegate built from a different page leaves the
        /// original attached.
        /// </summary>
        public void DeinitGeneralStatisticDataSupport(object sender)
        {
            if (this.SupportGeneralStatisticData)
            {
                if (sender is ISupportGeneralStatisticDataPlugin)
                {
                    VPP_GeneralStatisticData.GetStatisticFrames -= new CalculateStatisticFrames(((ISupportGeneralStatisticDataPlugin)sender).GetStatisticFrames);
                }
            }
        }

        /// <summary>
        /// Values are copied only when all of these hold: the sender is a page, the frame's current
        /// page also supports this interface, the plugin has a definition for the sender's page
        /// type, that definition reports Visible for the sender's visualization mode, and the
        /// property name is "*". The second check looks at CurrentPage, while the data itself comes
        /// from sender.
        /// </summary>
        protected void UpdateGeneralStatisticDataSupport(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.SupportGeneralStatisticData)
            {
                if (sender is IVisuPressPage)
                {
                    if (CurrentPage is ISupportGeneralStatisticDataPlugin)
                    {
                        VisualizationMode mode = ((IVisuPressPage)sender).CurrentVisualizationMode;

                        PageIntegrationDefinition definition = null;
                        // TryGetValue returns false for page types the plugin has no definition
                        // for, which skips the copy without error.
                        if (IntegrationDefinition.IntegratePluginInPage.TryGetValue(((IVisuPressPage)sender).VisuPressPageType, out definition))
                        {
                            if (((MeasurementPageIntegrationDefinition)(definition)).GetPluginVisibilityInMode(mode) == Visibility.Visible)
                            {
                                if (e.PropertyName == "*")
                                {
                                    // Sensor count, pressure unit text and tara selection are
                                    // pushed into plugin properties. The plugin therefore sees the
                                    // values as of the last "*" update, such as the one
                                    // StartPlugin sends before starting it, and not live page
                                    // state.
                                    VPP_GeneralStatisticData.SensorCount = ((ISupportGeneralStatisticDataPlugin)sender).SensorCount;
                                    VPP_GeneralStatisticData.PressureUnitsText = ((ISupportGeneralStatisticDataPlugin)sender).PressureUnitsText;

                                    VPP_GeneralStatisticData.IsTaraSelected = ((ISupportGeneralStatisticDataPlugin)sender).IsTaraSelected;
                                }
                            }
                        }
                    }
                }
            }
        }

        public bool SupportGeneralStatisticData
        {
            get
            {
                if (VPP is IGeneralStatisticDataPlugin)
                {
                    return true;
                }
                return false;
            }
        }

        #endregion

        #region IGeneralStatisticData2 - InvasiveStatistic - EventMarker

        protected IGeneralStatisticData2Plugin VPP_GeneralStatisticData2
        {
            get
            {
                if (this.SupportGeneralStatisticData2)
                {
                    return (IGeneralStatisticData2Plugin)VPP;
                }
                return null;
            }
        }

        /// <summary>
        /// The sender is cast on to ISupportGeneralStatisticDataPlugin to reach GetStatisticFrames.
        /// A page supporting the second interface must therefore also implement the first, or that
        /// cast throws.
        /// </summary>
        public void InitGeneralStatisticData2Support(object sender)
        {
            if (this.SupportGeneralStatisticData2)
            {
                if (sender is ISupportGeneralStatisticData2Plugin)
                {
                    VPP_GeneralStatisticData2.GetStatisticFrames -= new CalculateStatisticFrames(((ISupportGeneralStatisticDataPlugin)(ISupportGeneralStatisticData2Plugin)sender).GetStatisticFrames);
                    VPP_GeneralStatisticData2.GetStatisticFrames += new CalculateStatisticFrames(((ISupportGeneralStatisticDataPlugin)(ISupportGeneralStatisticData2Plugin)sender).GetStatisticFrames);
                    // The second version adds two request delegates: the reference marker, and
                    // statistic frames computed for a reference marker. Both follow the same
                    // remove-then-add pattern.
                    VPP_GeneralStatisticData2.GetReferenceMarker -= new RequestForReferenceMarker(((ISupportGeneralStatisticData2Plugin)sender).GetReferenceMarker);
                    VPP_GeneralStatisticData2.GetReferenceMarker += new RequestForReferenceMarker(((ISupportGeneralStatisticData2Plugin)sender).GetReferenceMarker);
                    VPP_GeneralStatisticData2.GetStatisticFramesForReferenceMarker -= new CalculateStatisticFramesForReferenceMarker(((ISupportGeneralStatisticData2Plugin)sender).GetStatisticFramesForReferenceMarker);
                    VPP_GeneralStatisticData2.GetStatisticFramesForReferenceMarker += new CalculateStatisticFramesForReferenceMarker(((ISupportGeneralStatisticData2Plugin)sender).GetStatisticFramesForReferenceMarker);
                }
            }
        }

        /// <summary>
        /// Detaches all three delegates attached by InitGeneralStatisticData2Support, using the
        /// same double cast, so the page instance must again be the one used at initialization.
        /// </summary>
        public void DeinitGeneralStatisticData2Support(object sender)
        {
            if (this.SupportGeneralStatisticData2)
            {
                if (sender is ISupportGeneralStatisticData2Plugin)
                {
                    VPP_GeneralStatisticData2.GetStatisticFrames -= new CalculateStatisticFrames(((ISupportGeneralStatisticDataPlugin)(ISupportGeneralStatisticData2Plugin)sender).GetStatisticFrames);
                    VPP_GeneralStatisticData2.GetReferenceMarker -= new RequestForReferenceMarker(((ISupportGeneralStatisticData2Plugin)sender).GetReferenceMarker);
                    VPP_GeneralStatisticData2.GetStatisticFramesForReferenceMarker -= new CalculateStatisticFramesForReferenceMarker(((ISupportGeneralStatisticData2Plugin)sender).GetStatisticFramesForReferenceMarker);
                }
            }
        }

        /// <summary>
        /// Uses the same five gates as UpdateGeneralStatisticDataSupport, with CurrentPage tested
        /// against the second-version interface instead.
        /// </summary>
        protected void UpdateGeneralStatisticData2Support(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.SupportGeneralStatisticData2)
            {
                if (sender is IVisuPressPage)
                {
                    if (CurrentPage is ISupportGeneralStatisticData2Plugin)
                    {
                        VisualizationMode mode = ((IVisuPressPage)sender).CurrentVisualizationMode;

                        PageIntegrationDefinition definition = null;
                        if (IntegrationDefinition.IntegratePluginInPage.TryGetValue(((IVisuPressPage)sender).VisuPressPageType, out definition))
                        {
                            if (((MeasurementPageIntegrationDefinition)(definition)).GetPluginVisibilityInMode(mode) == Visibility.Visible)
                            {
                                if (e.PropertyName == "*")
                                {
                                    // Copies the same three values as the first version, read
                                    // through the first-version interface. The double cast carries
                                    // the same requirement that the page implement both
                                    // interfaces.
                                    VPP_GeneralStatisticData2.SensorCount = ((ISupportGeneralStatisticDataPlugin)(ISupportGeneralStatisticData2Plugin)sender).SensorCount;
                                    VPP_GeneralStatisticData2.PressureUnitsText = ((ISupportGeneralStatisticDataPlugin)(ISupportGeneralStatisticData2Plugin)sender).PressureUnitsText;

                                    VPP_GeneralStatisticData2.IsTaraSelected = ((ISupportGeneralStatisticDataPlugin)(ISupportGeneralStatisticData2Plugin)sender).IsTaraSelected;
                                }
                            }
                        }
                    }
                }
            }
        }

        public bool SupportGeneralStatisticData2
        {
            get
            {
                if (VPP is IGeneralStatisticData2Plugin)
                {
                    return true;
                }
                return false;
            }
        }

        #endregion

        #region IDataVisualization

        protected IDataVisualizationPlugin VPP_DataVisualization
        {
            get
            {
                if (this.SupportDataVisualization)
                {
                    return (IDataVisualizationPlugin)VPP;
                }
                return null;
            }
        }

        /// <summary>
        /// Attaches six image request delegates from the page. This method does not test the
        /// sender's interface itself and relies on InitializePluginSupport having already matched
        /// ISupportDataVisualizationPlugin.
        /// </summary>
        protected void InitDataVisualizationSupport(object sender)
        {
            if (this.SupportDataVisualization)
            {
                VPP_DataVisualization.GetVisualizationImages -= new CalculateVisualizationImages(((ISupportDataVisualizationPlugin)sender).GetVisualizationImages);
                VPP_DataVisualization.GetVisualizationImages += new CalculateVisualizationImages(((ISupportDataVisualizationPlugin)sender).GetVisualizationImages);
                VPP_DataVisualization.GetVisualizationImagesWithReferenceMarker -= new CalculateVisualizationImagesWithReferenceMarker(((ISupportDataVisualizationPlugin)sender).GetVisualizationImagesWithReferenceMarker);
                VPP_DataVisualization.GetVisualizationImagesWithReferenceMarker += new CalculateVisualizationImagesWithReferenceMarker(((ISupportDataVisualizationPlugin)sender).GetVisualizationImagesWithReferenceMarker);
                VPP_DataVisualization.GetVisualizationImagesWithMasspointHistory -= new CalculateVisualizationImagesWithMasspointHistory(((ISupportDataVisualizationPlugin)sender).GetVisualizationImagesWithMasspointHistory);
                VPP_DataVisualization.GetVisualizationImagesWithMasspointHistory += new CalculateVisualizationImagesWithMasspointHistory(((ISupportDataVisualizationPlugin)sender).GetVisualizationImagesWithMasspointHistory);
                VPP_DataVisualization.GetVisualizationCopImage -= new CalculateVisualizationCopImage(((ISupportDataVisualizationPlugin)sender).GetVisualizationCopImage);
                VPP_DataVisualization.GetVisualizationCopImage += new CalculateVisualizationCopImage(((ISupportDataVisualizationPlugin)sender).GetVisualizationCopImage);
                VPP_DataVisualization.GetVisualizationScaleImage -= new CalculateVisualizationScaleImage(((ISupportDataVisualizationPlugin)sender).GetVisualizationScaleImage);
                VPP_DataVisualization.GetVisualizationScaleImage += new CalculateVisualizationScaleImage(((ISupportDataVisualizationPlugin)sender).GetVisualizationScaleImage);
                VPP_DataVisualization.GetVisualizationBorderImage -= new CalculateVisualizationBorderImage(((ISupportDataVisualizationPlugin)sender).GetVisualizationBorderImage);
                VPP_DataVisualization.GetVisualizationBorderImage += new CalculateVisualizationBorderImage(((ISupportDataVisualizationPlugin)sender).GetVisualizationBorderImage);
            }
        }

        /// <summary>
        /// Detaches the same six delegates, guarded by an explicit interface check on the sender.
        /// The delegates match only for the page instance used at initialization.
        /// </summary>
        protected void DeinitDataVisualizationSupport(object sender)
        {
            if (this.SupportDataVisualization)
            {
                if (sender is ISupportDataVisualizationPlugin)
                {
                    VPP_DataVisualization.GetVisualizationImages -= new CalculateVisualizationImages(((ISupportDataVisualizationPlugin)sender).GetVisualizationImages);
                    VPP_DataVisualization.GetVisualizationImagesWithReferenceMarker -= new CalculateVisualizationImagesWithReferenceMarker(((ISupportDataVisualizationPlugin)sender).GetVisualizationImagesWithReferenceMarker);
                    VPP_DataVisualization.GetVisualizationImagesWithMasspointHistory -= new CalculateVisualizationImagesWithMasspointHistory(((ISupportDataVisualizationPlugin)sender).GetVisualizationImagesWithMasspointHistory);
                    VPP_DataVisualization.GetVisualizationCopImage -= new CalculateVisualizationCopImage(((ISupportDataVisualizationPlugin)sender).GetVisualizationCopImage);
                    VPP_DataVisualization.GetVisualizationScaleImage -= new CalculateVisualizationScaleImage(((ISupportDataVisualizationPlugin)sender).GetVisualizationScaleImage);
                    VPP_DataVisualization.GetVisualizationBorderImage -= new CalculateVisualizationBorderImage(((ISupportDataVisualizationPlugin)sender).GetVisualizationBorderImage);
                }
            }
        }

        /// <summary>
        /// Uses the same gates as the statistic updates: both pages support the interface, a
        /// definition exists, it is Visible for the visualization mode, and the name is "*".
        /// </summary>
        protected void UpdateDataVisualizationSupport(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.SupportDataVisualization)
            {
                if (sender is IVisuPressPage)
                {
                    if (CurrentPage is ISupportDataVisualizationPlugin)
                    {
                        VisualizationMode visualizationMode = ((IVisuPressPage)sender).CurrentVisualizationMode;

                        PageIntegrationDefinition definition = null;
                        if (IntegrationDefinition.IntegratePluginInPage.TryGetValue(((IVisuPressPage)sender).VisuPressPageType, out definition))
                        {
                            if (((MeasurementPageIntegrationDefinition)(definition)).GetPluginVisibilityInMode(visualizationMode) == Visibility.Visible)
                            {
                                if (e.PropertyName == "*")
                                {
                                    // The plugin's copies of count, units, color, scale limits and
                                    // tara flag are refreshed only on a "*" update. A change on
                                    // the page between updates is not seen by the plugin until the
                                    // next one.
                                    this.VPP_DataVisualization.VisualizationCount = ((ISupportDataVisualizationPlugin)sender).VisualizationCount;
                                    this.VPP_DataVisualization.PressureUnitsText = ((ISupportDataVisualizationPlugin)sender).PressureUnitsText;

                                    this.VPP_DataVisualization.DataVisualizationColor = ((ISupportDataVisualizationPlugin)sender).DataVisualizationColor;

                                    this.VPP_DataVisualization.ScaleMinimum = ((ISupportDataVisualizationPlugin)sender).ScaleMinimum;
                                    this.VPP_DataVisualization.ScaleMaximum = ((ISupportDataVisualizationPlugin)sender).ScaleMaximum;

                                    this.VPP_DataVisualization.IsTaraSelected = ((ISupportDataVisualizationPlugin)sender).IsTaraSelected;
                                }
                            }
                        }
                    }
                }
            }
        }

        public bool SupportDataVisualization
        {
            get
            {
                if (VPP is IDataVisualizationPlugin)
                {
                    return true;
                }
                return false;
            }
        }

        #endregion IDataVisualization

        #region IDataVisualization2

        protected IDataVisualization2Plugin VPP_DataVisualization2
        {
            get
            {
                if (this.SupportDataVisualization2)
                {
                    return (IDataVisualization2Plugin)VPP;
                }
                return null;
            }
        }

        /// <summary>
        /// The sender is cast on to ISupportDataVisualizationPlugin for each method, so a page
        /// offering the second interface must also implement the first. Five image delegates are
        /// wired here, each removed before it is added.
        /// </summary>
        protected void InitDataVisualization2Support(object sender)
        {
            if (this.SupportDataVisualization2)
            {
                if (sender is ISupportDataVisualization2Plugin)
                {
                    VPP_DataVisualization2.GetVisualizationImages -= new CalculateVisualizationImages(((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).GetVisualizationImages);
                    VPP_DataVisualization2.GetVisualizationImages += new CalculateVisualizationImages(((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).GetVisualizationImages);
                    VPP_DataVisualization2.GetVisualizationImagesWithMasspointHistory -= new CalculateVisualizationImagesWithMasspointHistory(((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).GetVisualizationImagesWithMasspointHistory);
                    VPP_DataVisualization2.GetVisualizationImagesWithMasspointHistory += new CalculateVisualizationImagesWithMasspointHistory(((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).GetVisualizationImagesWithMasspointHistory);
                    VPP_DataVisualization2.GetVisualizationCopImage -= new CalculateVisualizationCopImage(((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).GetVisualizationCopImage);
                    VPP_DataVisualization2.GetVisualizationCopImage += new CalculateVisualizationCopImage(((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).GetVisualizationCopImage);
                    VPP_DataVisualization2.GetVisualizationScaleImage -= new CalculateVisualizationScaleImage(((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).GetVisualizationScaleImage);
                    VPP_DataVisualization2.GetVisualizationScaleImage += new CalculateVisualizationScaleImage(((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).GetVisualizationScaleImage);
                    VPP_DataVisualization2.GetVisualizationBorderImage -= new CalculateVisualizationBorderImage(((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).GetVisualizationBorderImage);
                    VPP_DataVisualization2.GetVisualizationBorderImage += new CalculateVisualizationBorderImage(((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).GetVisualizationBorderImage);
                }
            }
        }

        /// <summary>
        /// Detaches the five delegates attached by InitDataVisualization2Support, built from the
        /// same page instance.
        /// </summary>
        protected void DeinitDataVisualization2Support(object sender)
        {
            if (this.SupportDataVisualization2)
            {
                if (sender is ISupportDataVisualization2Plugin)
                {
                    VPP_DataVisualization2.GetVisualizationImages -= new CalculateVisualizationImages(((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).GetVisualizationImages);
                    VPP_DataVisualization2.GetVisualizationImagesWithMasspointHistory -= new CalculateVisualizationImagesWithMasspointHistory(((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).GetVisualizationImagesWithMasspointHistory);
                    VPP_DataVisualization2.GetVisualizationCopImage -= new CalculateVisualizationCopImage(((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).GetVisualizationCopImage);
                    VPP_DataVisualization2.GetVisualizationScaleImage -= new CalculateVisualizationScaleImage(((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).GetVisualizationScaleImage);
                    VPP_DataVisualization2.GetVisualizationBorderImage -= new CalculateVisualizationBorderImage(((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).GetVisualizationBorderImage);
                }
            }
        }

        /// <summary>
        /// Uses the same gates as UpdateDataVisualizationSupport, with CurrentPage tested against
        /// the second-version interface.
        /// </summary>
        protected void UpdateDataVisualization2Support(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.SupportDataVisualization2)
            {
                if (sender is IVisuPressPage)
                {
                    if (CurrentPage is ISupportDataVisualization2Plugin)
                    {
                        VisualizationMode visualizationMode = ((IVisuPressPage)sender).CurrentVisualizationMode;

                        PageIntegrationDefinition definition = null;
                        if (IntegrationDefinition.IntegratePluginInPage.TryGetValue(((IVisuPressPage)sender).VisuPressPageType, out definition))
                        {
                            if (((MeasurementPageIntegrationDefinition)(definition)).GetPluginVisibilityInMode(visualizationMode) == Visibility.Visible)
                            {
                                if (e.PropertyName == "*")
                                {
                                    this.VPP_DataVisualization2.VisualizationCount = ((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).VisualizationCount;
                                    this.VPP_DataVisualization2.PressureUnitsText = ((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).PressureUnitsText;

                                    this.VPP_DataVisualization2.DataVisualizationColor = ((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).DataVisualizationColor;

                                    this.VPP_DataVisualization2.ScaleMinimum = ((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).ScaleMinimum;
                                    this.VPP_DataVisualization2.ScaleMaximum = ((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).ScaleMaximum;

                                    this.VPP_DataVisualization2.IsTaraSelected = ((ISupportDataVisualizationPlugin)(ISupportDataVisualization2Plugin)sender).IsTaraSelected;
                                    // Beyond the first-version values, the second version also
                                    // copies IsScpSelected, IsCopSelected, the current frame index
                                    // and the currently shown visualization, read through
                                    // ISupportDataVisualization2Plugin.
                                    this.VPP_DataVisualization2.IsScpSelected = ((ISupportDataVisualization2Plugin)sender).IsScpSelected;
                                    this.VPP_DataVisualization2.IsCopSelected = ((ISupportDataVisualization2Plugin)sender).IsCopSelected;
                                    this.VPP_DataVisualization2.CurrentFrameIndex = ((ISupportDataVisualization2Plugin)sender).CurrentFrameIndex;
                                    this.VPP_DataVisualization2.CurrentShownVisualization = ((ISupportDataVisualization2Plugin)sender).CurrentShownVisualization;
                                }
                            }
                        }
                    }
                }
            }
        }

        public bool SupportDataVisualization2
        {
            get
            {
                if (VPP is IDataVisualization2Plugin)
                {
                    return true;
                }
                return false;
            }
        }

        #endregion IDataVisualization2

        #region IMasterData

        protected IMasterDataOperationPlugin VPP_MasterDataOperation
        {
            get
            {
                if (this.SupportMasterDataOperation)
                {
                    return (IMasterDataOperationPlugin)VPP;
                }
                return null;
            }
        }

        /// <summary>
        /// Master-data plugins receive data only through UpdateMasterDataOperationSupport. No
        /// delegates are attached here, so there is nothing for the matching deinit step to remove.
        /// </summary>
        protected void InitMasterDataOperationSupport(object sender)
        {
            if (this.SupportMasterDataOperation)
            {
               
            }
        }

        protected void DeinitMasterDataOperationSupport(object sender)
        {
            if (this.SupportMasterDataOperation)
            {
                
            }
        }

        protected void UpdateMasterDataOperationSupport(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.SupportMasterDataOperation)
            {
                if (sender is IVisuPressPage)
                {
                    if (CurrentPage is ISupportMasterDataOperationPlugin)
                    {
                        // The visibility test uses the master-data mode for a master-data details
                        // definition and the visualization mode otherwise.
                        VisualizationMode mode = ((IVisuPressPage)sender).CurrentVisualizationMode;

                        PageIntegrationDefinition definition = null;
                        if (IntegrationDefinition.IntegratePluginInPage.TryGetValue(((IVisuPressPage)sender).VisuPressPageType, out definition))
                        {
                            // The "is" test also accepts types derived from
                            // MasterDataDetailsPageIntegrationDefinition. For example, on a
                            // master-data page whose definition marks the current master-data mode
                            // Visible, the data is copied whatever the visualization mode is.
                            if ((definition is MasterDataDetailsPageIntegrationDefinition
                                ? ((MasterDataDetailsPageIntegrationDefinition)definition).GetPluginVisibilityInMode(((IVisuPressPage)sender).CurrentMasterDataMode)
                                : ((MeasurementPageIntegrationDefinition)(definition)).GetPluginVisibilityInMode(mode)) == Visibility.Visible)
                            {
                                if (e.PropertyName == "*")
                                {
                                    // On each "*" update that passes the checks, the plugin's
                                    // CurrentMasterData is set to whatever the page's
                                    // CurrentMasterData getter returns.
                                    this.VPP_MasterDataOperation.CurrentMasterData = ((ISupportMasterDataOperationPlugin)sender).CurrentMasterData;
                                }
                            }
                        }
                    }
                }
            }
        }

        public bool SupportMasterDataOperation
        {
            get
            {
                if (VPP is IMasterDataOperationPlugin)
                {
                    return true;
                }
                return false;
            }
        }

        #endregion IMasterDataOperation

        #region IRecordDataOperation

        protected IRecordDataOperationPlugin VPP_RecordDataOperation
        {
            get
            {
                if (this.SupportRecordDataOperation)
                {
                    return (IRecordDataOperationPlugin)VPP;
                }
                return null;
            }
        }

        /// <summary>
        /// Like the master-data case, record-data plugins are fed only through the update method,
        /// so this step attaches nothing.
        /// </summary>
        protected void InitRecordDataOperationSupport(object sender)
        {
            if (this.SupportRecordDataOperation)
            {

            }
        }

        protected void DeinitRecordDataOperationSupport(object sender)
        {
            if (this.SupportRecordDataOperation)
            {

            }
        }

        /// <summary>
        /// Uses the same visibility gate as the statistic updates, tested against the page's
        /// visualization mode.
        /// </summary>
        protected void UpdateRecordDataOperationSupport(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.SupportRecordDataOperation)
            {
                if (sender is IVisuPressPage)
                {
                    if (CurrentPage is ISupportRecordDataOperationPlugin)
                    {
                        VisualizationMode mode = ((IVisuPressPage)sender).CurrentVisualizationMode;

                        PageIntegrationDefinition definition = null;
                        if (IntegrationDefinition.IntegratePluginInPage.TryGetValue(((IVisuPressPage)sender).VisuPressPageType, out definition))
                        {
                            if (((MeasurementPageIntegrationDefinition)(definition)).GetPluginVisibilityInMode(mode) == Visibility.Visible)
                            {
                                if (e.PropertyName == "*")
                                {
                                    // Hands the page's current record to the plugin on each "*"
                                    // update that passes the checks.
                                    this.VPP_RecordDataOperation.CurrentRecordData = ((ISupportRecordDataOperationPlugin)sender).CurrentRecordData;
                                }
                            }
                        }
                    }
                }
            }
        }

        public bool SupportRecordDataOperation
        {
            get
            {
                if (VPP is IRecordDataOperationPlugin)
                {
                    return true;
                }
                return false;
            }
        }

        #endregion

        #region IRecordDataComparision

        protected IRecordDataComparisionPlugin VPP_RecordDataComparision
        {
            get
            {
                if (this.SupportRecordDataComparision)
                {
                    return (IRecordDataComparisionPlugin)VPP;
                }
                return null;
            }
        }

        /// <summary>
        /// Attaches ten request delegates, each bound to the page's method of the same name. They
        /// reuse the delegate types of the statistic and visualization interfaces, so each
        /// FromReference page method must have the same signature as its non-reference counterpart.
        /// </summary>
        public void InitRecordDataComparisionSupport(object sender)
        {
            if (this.SupportRecordDataComparision)
            {
                if (sender is ISupportRecordDataComparisionPlugin)
                {
                    VPP_RecordDataComparision.GetCompareModels -= new RequestForCompareModels(((ISupportRecordDataComparisionPlugin)sender).GetCompareModels);
                    VPP_RecordDataComparision.GetCompareModels += new RequestForCompareModels(((ISupportRecordDataComparisionPlugin)sender).GetCompareModels);

                    VPP_RecordDataComparision.GetReferenceMarkerFromReference -= new RequestForReferenceMarker(((ISupportRecordDataComparisionPlugin)sender).GetReferenceMarkerFromReference);
                    VPP_RecordDataComparision.GetReferenceMarkerFromReference += new RequestForReferenceMarker(((ISupportRecordDataComparisionPlugin)sender).GetReferenceMarkerFromReference);
                    VPP_RecordDataComparision.GetStatisticFramesFromReference -= new CalculateStatisticFrames(((ISupportRecordDataComparisionPlugin)sender).GetStatisticFramesFromReference);
                    VPP_RecordDataComparision.GetStatisticFramesFromReference += new CalculateStatisticFrames(((ISupportRecordDataComparisionPlugin)sender).GetStatisticFramesFromReference);
                    VPP_RecordDataComparision.GetStatisticFramesForReferenceMarkerFromReference -= new CalculateStatisticFramesForReferenceMarker(((ISupportRecordDataComparisionPlugin)sender).GetStatisticFramesForReferenceMarkerFromReference);
                    VPP_RecordDataComparision.GetStatisticFramesForReferenceMarkerFromReference += new CalculateStatisticFramesForReferenceMarker(((ISupportRecordDataComparisionPlugin)sender).GetStatisticFramesForReferenceMarkerFromReference);

                    VPP_RecordDataComparision.GetVisualizationImagesFromReference -= new CalculateVisualizationImages(((ISupportRecordDataComparisionPlugin)sender).GetVisualizationImagesFromReference);
                    VPP_RecordDataComparision.GetVisualizationImagesFromReference += new CalculateVisualizationImages(((ISupportRecordDataComparisionPlugin)sender).GetVisualizationImagesFromReference);
                    VPP_RecordDataComparision.GetVisualizationImagesWithReferenceMarkerFromReference -= new CalculateVisualizationImagesWithReferenceMarker(((ISupportRecordDataComparisionPlugin)sender).GetVisualizationImagesWithReferenceMarkerFromReference);
                    VPP_RecordDataComparision.GetVisualizationImagesWithReferenceMarkerFromReference += new CalculateVisualizationImagesWithReferenceMarker(((ISupportRecordDataComparisionPlugin)sender).GetVisualizationImagesWithReferenceMarkerFromReference);
                    VPP_RecordDataComparision.GetVisualizationImagesWithMasspointHistoryFromReference -= new CalculateVisualizationImagesWithMasspointHistory(((ISupportRecordDataComparisionPlugin)sender).GetVisualizationImagesWithMasspointHistoryFromReference);
                    VPP_RecordDataComparision.GetVisualizationImagesWithMasspointHistoryFromReference += new CalculateVisualizationImagesWithMasspointHistory(((ISupportRecordDataComparisionPlugin)sender).GetVisualizationImagesWithMasspointHistoryFromReference);
                    VPP_RecordDataComparision.GetVisualizationCopImageFromReference -= new CalculateVisualizationCopImage(((ISupportRecordDataComparisionPlugin)sender).GetVisualizationCopImageFromReference);
                    VPP_RecordDataComparision.GetVisualizationCopImageFromReference += new CalculateVisualizationCopImage(((ISupportRecordDataComparisionPlugin)sender).GetVisualizationCopImageFromReference);
                    VPP_RecordDataComparision.GetVisualizationScaleImageFromReference -= new CalculateVisualizationScaleImage(((ISupportRecordDataComparisionPlugin)sender).GetVisualizationScaleImageFromReference);
                    VPP_RecordDataComparision.GetVisualizationScaleImageFromReference += new CalculateVisualizationScaleImage(((ISupportRecordDataComparisionPlugin)sender).GetVisualizationScaleImageFromReference);
                    VPP_RecordDataComparision.GetVisualizationBorderImageFromReference -= new CalculateVisualizationBorderImage(((ISupportRecordDataComparisionPlugin)sender).GetVisualizationBorderImageFromReference);
                    VPP_RecordDataComparision.GetVisualizationBorderImageFromReference += new CalculateVisualizationBorderImage(((ISupportRecordDataComparisionPlugin)sender).GetVisualizationBorderImageFromReference);
                }
            }
        }

        /// <summary>
        /// Detaches the compare-model, reference-marker and statistic-frame delegates. The
        /// delegates are built from this sender, which must be the same page instance given to
        /// InitRecordDataComparisionSupport for the removal to match.
        /// </summary>
        public void DeinitRecordDataComparisionSupport(object sender)
        {
            if (this.SupportRecordDataComparision)
            {
                if (sender is ISupportRecordDataComparisionPlugin)
                {
                    VPP_RecordDataComparision.GetCompareModels -= new RequestForCompareModels(((ISupportRecordDataComparisionPlugin)sender).GetCompareModels);
                    VPP_RecordDataComparision.GetReferenceMarkerFromReference -= new RequestForReferenceMarker(((ISupportRecordDataComparisionPlugin)sender).GetReferenceMarkerFromReference);
                    VPP_RecordDataComparision.GetStatisticFramesFromReference -= new CalculateStatisticFrames(((ISupportRecordDataComparisionPlugin)sender).GetStatisticFramesFromReference);
                    VPP_RecordDataComparision.GetStatisticFramesForReferenceMarkerFromReference -= new CalculateStatisticFramesForReferenceMarker(((ISupportRecordDataComparisionPlugin)sender).GetStatisticFramesForReferenceMarkerFromReference);
                }
            }
        }

        /// <summary>
        /// Uses the same visibility gate as the other data updates, tested against the page's
        /// visualization mode.
        /// </summary>
        protected void UpdateRecordDataComparisionSupport(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.SupportRecordDataComparision)
            {
                if (sender is IVisuPressPage)
                {
                    if (CurrentPage is ISupportRecordDataComparisionPlugin)
                    {
                        VisualizationMode mode = ((IVisuPressPage)sender).CurrentVisualizationMode;

                        PageIntegrationDefinition definition = null;
                        if (IntegrationDefinition.IntegratePluginInPage.TryGetValue(((IVisuPressPage)sender).VisuPressPageType, out definition))
                        {
                            if (((MeasurementPageIntegrationDefinition)(definition)).GetPluginVisibilityInMode(mode) == Visibility.Visible)
                            {
                                if (e.PropertyName == "*")
                                {
                                    // Pushes the comparison-mode flag and the reference record's
                                    // description, sensor count, units, serial number, sensor
                                    // type, sensor size and tara flag into plugin properties. As
                                    // elsewhere, these are refreshed only on "*" updates.
                                    VPP_RecordDataComparision.IsComparisionModeRunning = ((ISupportRecordDataComparisionPlugin)sender).IsComparisionModeRunning;
                                    VPP_RecordDataComparision.RecordDescriptionAndDateFromReference = ((ISupportRecordDataComparisionPlugin)sender).RecordDescriptionAndDateFromReference;
                                    VPP_RecordDataComparision.SensorCountFromReference = ((ISupportRecordDataComparisionPlugin)sender).SensorCountFromReference;
                                    VPP_RecordDataComparision.PressureUnitsTextFromReference = ((ISupportRecordDataComparisionPlugin)sender).PressureUnitsTextFromReference;
                                    VPP_RecordDataComparision.SerialNumberTextFromReference = ((ISupportRecordDataComparisionPlugin)sender).SerialNumberTextFromReference;
                                    VPP_RecordDataComparision.SensorTypeTextFromReference = ((ISupportRecordDataComparisionPlugin)sender).SensorTypeTextFromReference;
                                    VPP_RecordDataComparision.SensorSizeTextFromReference = ((ISupportRecordDataComparisionPlugin)sender).SensorSizeTextFromReference;
                                    VPP_RecordDataComparision.IsTaraSelectedInReference = ((ISupportRecordDataComparisionPlugin)sender).IsTaraSelectedInReference;
                                }
                            }
                        }
                    }
                }
            }
        }

        public bool SupportRecordDataComparision
        {
            get
            {
                if (VPP is IRecordDataComparisionPlugin)
                {
                    return true;
                }
                return false;
            }
        }

        #endregion IRecordDataComparision

        #region Callbacks from IMenuIntegration

        /// <summary>
        /// Forwarded from the plugin on every read. Nothing is cached.
        /// </summary>
        public string PluginId { get { return this.VPP.PluginId; } }

        /// <summary>
        /// These three forward to the menu-integration view and yield null for a plugin without
        /// menu integration, because of the null-conditional access.
        /// </summary>
        public ImageSource ButtonIconImage { get { return this.VPP_MenuIntegration?.ButtonIconImage; } }
        public string ButtonLabel { get { return this.VPP_MenuIntegration?.ButtonLabel; } }
        public string ButtonTooltip { get { return this.VPP_MenuIntegration?.ButtonTooltip; } }

        /// <summary>
        /// Stored value with no change notification. UpdateMenuIntegrationSupport sets the button's
        /// own Visibility and IsEnabled directly rather than this field or m_bButtonIsEnabled.
        /// </summary>
        Visibility m_bButtonIsVisible = System.Windows.Visibility.Visible;
        public Visibility ButtonIsVisible
        {
            get { return m_bButtonIsVisible; }
            set { m_bButtonIsVisible = value; }
        }

        bool m_bButtonIsEnabled = true;
        public bool ButtonIsEnabled
        {
            get { return m_bButtonIsEnabled; }
            set { m_bButtonIsEnabled = value; }
        }

        /// <summary>
        /// async void because it is used as a RoutedEventHandler. StartPlugin, including its
        /// dispatcher update, finishes before OnPluginButtonClick runs, and its bool result is
        /// discarded.
        /// </summary>
        protected async void PluginButtonClickCallback(object sender, RoutedEventArgs e)
        {
            await StartPlugin(sender);

            OnPluginButtonClick(sender, e);
        }

        /// <summary>
        /// Hook for derived classes, called after StartPlugin has finished whatever its result. The
        /// base implementation does nothing.
        /// </summary>
        protected virtual void OnPluginButtonClick(object sender, RoutedEventArgs e)
        {

        }

        #endregion Callbacks from IMenuIntegration

        #region Callbacks from IVisuPressPlugin

        /// <summary>
        /// Forwarded from the plugin on every read, like PluginId.
        /// </summary>
        public string PluginInformations { get { return this.VPP.PluginInformations; } }

        public event NotifyPluginStarted PluginStarted;

        /// <summary>
        /// Runs the derived-class hook first, then forwards the same sender and result to the
        /// application. The explicit cast to ISupportVisuPressPlugin requires the running
        /// application object to implement that interface.
        /// </summary>
        protected void PluginFinishedCallback(IVisuPressPlugin sender, PluginFinishedResult vppResult)
        {
            OnPluginFinished(sender, vppResult);

            if (! (this.VisuPressApp is null))
            {
                ((ISupportVisuPressPlugin)this.VisuPressApp)?.OnPluginFinished(sender, vppResult);
            }
        }

        /// <summary>
        /// Hook for derived classes, called before the application is notified. The base
        /// implementation does nothing.
        /// </summary>
        protected virtual void OnPluginFinished(IVisuPressPlugin sender, PluginFinishedResult vppResult)
        {

        }

        /// <summary>
        /// Raises change notifications for Label, Tooltip and ImageIcon on the current button, so
        /// anything bound to those properties re-reads them after the plugin changes language. The
        /// langCode argument is not read here.
        /// </summary>
        protected void TranslationChangedCallback(IVisuPressPlugin sender, string langCode)
        {
            if (this.CommandBarButton != null)
            {
                this.CommandBarButton.NotifyPropertyChanged("Label");
                this.CommandBarButton.NotifyPropertyChanged("Tooltip");
                this.CommandBarButton.NotifyPropertyChanged("ImageIcon");
            }
        }


        /// <summary>
        /// Runs ShowWaitScreen through the application dispatcher at Normal priority, so the window
        /// call happens on that dispatcher's thread whichever thread raised the plugin event. The
        /// returned task completes once the queued call has run, and the null-conditional skips the
        /// call when there is no main window.
        /// </summary>
        protected async Task PluginShowWaitScreenCallback(IVisuPressPlugin sender, string msgToDisplay = "", int minimumDisplayTimeInMS = 0)
        {
            await CurrentAppDispatcher.InvokeAsync(() =>
            {
                TackMainWindow?.ShowWaitScreen(msgToDisplay, minimumDisplayTimeInMS);

            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Same dispatcher pattern as the show callback. The message and minimum display time are
        /// passed on unchanged.
        /// </summary>
        protected async Task PluginChangeWaitScreenMessageCallback(IVisuPressPlugin sender, string msgToDisplay = "", int minimumDisplayTimeInMS = 0)
        {
            await CurrentAppDispatcher.InvokeAsync(() =>
            {
                TackMainWindow?.ChangeWaitScreenMessage(msgToDisplay, minimumDisplayTimeInMS);

            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Unlike show and change, this handler is async void, so the plugin's call returns at the
        /// first await, before the queued HideWaitScreen has run on the dispatcher.
        /// </summary>
        protected async void PluginHideWaitScreenCallback(IVisuPressPlugin sender, bool ignoreMinimumDisplayTime = false)
        {
            await CurrentAppDispatcher.InvokeAsync(() =>
            {
                TackMainWindow?.HideWaitScreen(ignoreMinimumDisplayTime);

            }, System.Windows.Threading.DispatcherPriority.Normal);
        }
        #endregion
    }
}
