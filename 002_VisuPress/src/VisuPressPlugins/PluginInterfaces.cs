using MasterDataComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace VisuPressPlugins
{
    /// <summary>
    /// A plug-in of the program. The program finds it through MEF (exported as this interface),
    /// initializes it with its own version and starts it from the button the plug-in gets on the
    /// pages its integration definition names.
    /// </summary>
    public interface IVisuPressPlugin
    {
        /// <summary>
        /// Unique id of the plug-in.
        /// </summary>
        string PluginId { get; }

        /// <summary>
        /// Short description of the plug-in (name and maker).
        /// </summary>
        string PluginInformations { get; }

        /// <summary>
        /// Size of the plug-in's screen when shown on top of the main window.
        /// </summary>
        Size ScreenSize { get; }

        /// <summary>
        /// Initializes the plug-in for the given program version; returns the pages it integrates
        /// into, or null when it does not integrate.
        /// </summary>
        PluginIntegrationDefinition InitializePlugin(FileVersionInfo visuPressFileVersionInfo);

        /// <summary>
        /// Starts the plug-in; returns whether it started.
        /// </summary>
        Task<bool> OnStartPlugin();

        /// <summary>
        /// The plug-in's screen was shown.
        /// </summary>
        void OnShow();

        /// <summary>
        /// The plug-in's screen was hidden.
        /// </summary>
        void OnHide();

        /// <summary>Raised when the start has finished.</summary>
        event NotifyPluginStarted PluginStarted;
        /// <summary>Raised when the work is done.</summary>
        event NotifyPluginFinished PluginFinished;
        /// <summary>Asks the host to show its wait screen.</summary>
        event NotifyPluginShowWaitScreen PluginShowWaitScreen;
        /// <summary>Asks the host to change the wait screen message.</summary>
        event NotifyPluginChangeWaitScreenMessage PluginChangeWaitScreenMessage;
        /// <summary>Asks the host to hide its wait screen.</summary>
        event NotifyPluginHideWaitScreen PluginHideWaitScreen;
    }

    /// <summary>
    /// A plug-in shown as a screen on top of the main window.
    /// </summary>
    public interface IScreenPlugin
    {
        /// <summary>
        /// Switches the plug-in to the language with the given culture name.
        /// </summary>
        void OnTranslationChange(string langCode);
    }

    /// <summary>
    /// A plug-in with a button in the command bar of a page.
    /// </summary>
    public interface IVisuPressPluginMenuIntegration
    {
        /// <summary>Position of the button in the command bar.</summary>
        int ButtonMenuIndex { get; }
        /// <summary>Icon of the button.</summary>
        ImageSource ButtonIconImage { get; }
        /// <summary>Label of the button, in the current language.</summary>
        string ButtonLabel { get; }
        /// <summary>Tool tip of the button, in the current language.</summary>
        string ButtonTooltip { get; }

        /// <summary>
        /// Switches the plug-in to the language with the given culture name.
        /// </summary>
        void OnTranslationChange(string langCode);

        /// <summary>Raised after the language changed.</summary>
        event NotifyPluginTranslationChanged PluginTranslationChanged;
    }

    /// <summary>
    /// A plug-in that works on the current master data entry.
    /// </summary>
    public interface IMasterDataOperationPlugin
    {
        /// <summary>The master data entry of the current page.</summary>
        HumanPatientData CurrentMasterData { get; set; }
    }

    /// <summary>
    /// A plug-in that works on the current record.
    /// </summary>
    public interface IRecordDataOperationPlugin
    {
        /// <summary>The record of the current page.</summary>
        MatrixSensorDataRecordBase CurrentRecordData { get; set; }
    }

    /// <summary>
    /// A plug-in that asks the page for statistic frames.
    /// </summary>
    public interface IGeneralStatisticDataPlugin
    {
        /// <summary>Number of sensors of the current record.</summary>
        int SensorCount { get; set; }
        /// <summary>Pressure unit text per visualization.</summary>
        string[] PressureUnitsText { get; set; }
        /// <summary>Whether tared values are shown.</summary>
        bool IsTaraSelected { get; set; }

        /// <summary>Statistic frames of the current record.</summary>
        event CalculateStatisticFrames GetStatisticFrames;
    }

    /// <summary>
    /// A plug-in that asks the page for statistic frames and reference markers.
    /// </summary>
    public interface IGeneralStatisticData2Plugin
    {
        /// <summary>Number of sensors of the current record.</summary>
        int SensorCount { get; set; }
        /// <summary>Pressure unit text per visualization.</summary>
        string[] PressureUnitsText { get; set; }
        /// <summary>Whether tared values are shown.</summary>
        bool IsTaraSelected { get; set; }

        /// <summary>Statistic frames of the current record.</summary>
        event CalculateStatisticFrames GetStatisticFrames;
        /// <summary>Reference markers of the current record.</summary>
        event RequestForReferenceMarker GetReferenceMarker;
        /// <summary>Statistic frame at a reference marker of the current record.</summary>
        event CalculateStatisticFramesForReferenceMarker GetStatisticFramesForReferenceMarker;
    }

    /// <summary>
    /// A plug-in that asks the page for images of the visualization.
    /// </summary>
    public interface IDataVisualizationPlugin
    {
        /// <summary>Number of visualizations.</summary>
        int VisualizationCount { get; set; }
        /// <summary>Pressure unit text per visualization.</summary>
        string[] PressureUnitsText { get; set; }
        /// <summary>Colour per visualization.</summary>
        Color[] DataVisualizationColor { get; set; }
        /// <summary>Minimum of the colour scale.</summary>
        float ScaleMinimum { get; set; }
        /// <summary>Maximum of the colour scale.</summary>
        float ScaleMaximum { get; set; }
        /// <summary>Whether tared values are shown.</summary>
        bool IsTaraSelected { get; set; }

        /// <summary>Images of sensor values.</summary>
        event CalculateVisualizationImages GetVisualizationImages;
        /// <summary>Images of sensor values with reference markers.</summary>
        event CalculateVisualizationImagesWithReferenceMarker GetVisualizationImagesWithReferenceMarker;
        /// <summary>Images of sensor values with the mass point history.</summary>
        event CalculateVisualizationImagesWithMasspointHistory GetVisualizationImagesWithMasspointHistory;
        /// <summary>Centre of pressure image.</summary>
        event CalculateVisualizationCopImage GetVisualizationCopImage;
        /// <summary>Colour scale image.</summary>
        event CalculateVisualizationScaleImage GetVisualizationScaleImage;
        /// <summary>Border images.</summary>
        event CalculateVisualizationBorderImage GetVisualizationBorderImage;
    }

    /// <summary>
    /// A plug-in that asks the page for images of the visualization and also needs the shown
    /// frame and overlays.
    /// </summary>
    public interface IDataVisualization2Plugin
    {
        /// <summary>Number of visualizations.</summary>
        int VisualizationCount { get; set; }
        /// <summary>Pressure unit text per visualization.</summary>
        string[] PressureUnitsText { get; set; }
        /// <summary>Colour per visualization.</summary>
        Color[] DataVisualizationColor { get; set; }
        /// <summary>Minimum of the colour scale.</summary>
        float ScaleMinimum { get; set; }
        /// <summary>Maximum of the colour scale.</summary>
        float ScaleMaximum { get; set; }
        /// <summary>Whether tared values are shown.</summary>
        bool IsTaraSelected { get; set; }
        /// <summary>Whether the mass points are shown.</summary>
        bool IsScpSelected { get; set; }
        /// <summary>Whether the centre of pressure is shown.</summary>
        bool IsCopSelected { get; set; }
        /// <summary>Index of the shown frame.</summary>
        int CurrentFrameIndex { get; set; }
        /// <summary>Kind of the shown frame.</summary>
        StatisticFrameType CurrentShownVisualization { get; set; }

        /// <summary>Images of sensor values.</summary>
        event CalculateVisualizationImages GetVisualizationImages;
        /// <summary>Images of sensor values with the mass point history.</summary>
        event CalculateVisualizationImagesWithMasspointHistory GetVisualizationImagesWithMasspointHistory;
        /// <summary>Centre of pressure image.</summary>
        event CalculateVisualizationCopImage GetVisualizationCopImage;
        /// <summary>Colour scale image.</summary>
        event CalculateVisualizationScaleImage GetVisualizationScaleImage;
        /// <summary>Border images.</summary>
        event CalculateVisualizationBorderImage GetVisualizationBorderImage;
    }

    /// <summary>
    /// A plug-in that compares the current record with the reference record of a second program
    /// instance (comparison mode).
    /// </summary>
    public interface IRecordDataComparisionPlugin
    {
        /// <summary>Whether the comparison mode runs.</summary>
        bool IsComparisionModeRunning { get; set; }
        /// <summary>Description and date of the reference record.</summary>
        string RecordDescriptionAndDateFromReference { get; set; }
        /// <summary>Number of sensors of the reference record.</summary>
        int SensorCountFromReference { get; set; }
        /// <summary>Pressure unit text per visualization of the reference record.</summary>
        string[] PressureUnitsTextFromReference { get; set; }
        /// <summary>Serial number text per visualization of the reference record.</summary>
        string[] SerialNumberTextFromReference { get; set; }
        /// <summary>Sensor type text per visualization of the reference record.</summary>
        string[] SensorTypeTextFromReference { get; set; }
        /// <summary>Sensor size text per visualization of the reference record.</summary>
        string[] SensorSizeTextFromReference { get; set; }
        /// <summary>Whether the reference shows tared values.</summary>
        bool IsTaraSelectedInReference { get; set; }

        /// <summary>Compared reference marker pairs.</summary>
        event RequestForCompareModels GetCompareModels;
        /// <summary>Reference markers of the reference record.</summary>
        event RequestForReferenceMarker GetReferenceMarkerFromReference;
        /// <summary>Statistic frames of the reference record.</summary>
        event CalculateStatisticFrames GetStatisticFramesFromReference;
        /// <summary>Statistic frame at a reference marker of the reference record.</summary>
        event CalculateStatisticFramesForReferenceMarker GetStatisticFramesForReferenceMarkerFromReference;
        /// <summary>Images of sensor values, drawn by the reference.</summary>
        event CalculateVisualizationImages GetVisualizationImagesFromReference;
        /// <summary>Images with reference markers, drawn by the reference.</summary>
        event CalculateVisualizationImagesWithReferenceMarker GetVisualizationImagesWithReferenceMarkerFromReference;
        /// <summary>Images with the mass point history, drawn by the reference.</summary>
        event CalculateVisualizationImagesWithMasspointHistory GetVisualizationImagesWithMasspointHistoryFromReference;
        /// <summary>Centre of pressure image, drawn by the reference.</summary>
        event CalculateVisualizationCopImage GetVisualizationCopImageFromReference;
        /// <summary>Colour scale image, drawn by the reference.</summary>
        event CalculateVisualizationScaleImage GetVisualizationScaleImageFromReference;
        /// <summary>Border images, drawn by the reference.</summary>
        event CalculateVisualizationBorderImage GetVisualizationBorderImageFromReference;
    }
}
