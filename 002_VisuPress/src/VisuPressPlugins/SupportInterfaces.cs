using MasterDataComponents;
using MeasuringComponents;
using MeasuringComponents.Pressure.MatrixSensor;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Talmevio.AppConstructionKit.AppControls;

namespace VisuPressPlugins
{
    /// <summary>
    /// The application: it is told when a plug-in has finished.
    /// </summary>
    public interface ISupportVisuPressPlugin
    {
        /// <summary>
        /// A plug-in has finished its work with the given result.
        /// </summary>
        void OnPluginFinished(IVisuPressPlugin sender, PluginFinishedResult vppResult);
    }

    /// <summary>
    /// A page with a command bar into which plug-in buttons are inserted.
    /// </summary>
    public interface ISupportPageMenuIntegrationPlugin
    {
        /// <summary>The command bar panel of the page.</summary>
        StackPanel PageCommandMenuElement { get; }
    }

    /// <summary>
    /// A page that hands its master data entry to plug-ins.
    /// </summary>
    public interface ISupportMasterDataOperationPlugin
    {
        /// <summary>The master data entry of the page.</summary>
        HumanPatientData CurrentMasterData { get; }
    }

    /// <summary>
    /// A page that hands its record to plug-ins.
    /// </summary>
    public interface ISupportRecordDataOperationPlugin
    {
        /// <summary>The record of the page.</summary>
        MatrixSensorDataRecordBase CurrentRecordData { get; }
    }

    /// <summary>
    /// A page that computes statistic frames for plug-ins.
    /// </summary>
    public interface ISupportGeneralStatisticDataPlugin
    {
        /// <summary>Number of sensors of the record.</summary>
        int SensorCount { get; }
        /// <summary>Pressure unit text per visualization.</summary>
        string[] PressureUnitsText { get; }
        /// <summary>Whether tared values are shown.</summary>
        bool IsTaraSelected { get; }

        /// <summary>Statistic frames (one per visualization) of the given kind.</summary>
        Task<FrameStatistic[]> GetStatisticFrames(IVisuPressPlugin sender, StatisticFrameType statisticFrameType, bool useTaredValues);
    }

    /// <summary>
    /// A page that gives plug-ins its reference markers and their statistic frames.
    /// </summary>
    public interface ISupportGeneralStatisticData2Plugin
    {
        /// <summary>The reference markers of the record.</summary>
        Task<ReferenceMarkerItem[]> GetReferenceMarker(IVisuPressPlugin sender);

        /// <summary>Statistic frame at the given reference marker.</summary>
        Task<FrameStatistic> GetStatisticFramesForReferenceMarker(IVisuPressPlugin sender, ReferenceMarkerItem referenceMarker, bool useTaredValues);
    }

    /// <summary>
    /// A page that draws images of its visualization for plug-ins.
    /// </summary>
    public interface ISupportDataVisualizationPlugin
    {
        /// <summary>Number of visualizations.</summary>
        int VisualizationCount { get; }
        /// <summary>Pressure unit text per visualization.</summary>
        string[] PressureUnitsText { get; }
        /// <summary>Colour per visualization.</summary>
        Color[] DataVisualizationColor { get; }
        /// <summary>Minimum of the colour scale.</summary>
        float ScaleMinimum { get; }
        /// <summary>Maximum of the colour scale.</summary>
        float ScaleMaximum { get; }
        /// <summary>Whether tared values are shown.</summary>
        bool IsTaraSelected { get; }

        /// <summary>Images (one per visualization) of the given sensor values.</summary>
        Task<BitmapSource[]> GetVisualizationImages(IVisuPressPlugin sender, float[][] sensorValues, bool bWithMaxMarker = false);
        /// <summary>Images of the given sensor values with the given reference markers.</summary>
        Task<BitmapSource[]> GetVisualizationImagesWithReferenceMarker(IVisuPressPlugin sender, float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers);
        /// <summary>Images of the given sensor values with the mass point history.</summary>
        Task<BitmapSource[]> GetVisualizationImagesWithMasspointHistory(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues);
        /// <summary>Centre of pressure image of the given sensor values.</summary>
        Task<BitmapSource> GetVisualizationCopImage(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues);
        /// <summary>Colour scale image.</summary>
        Task<BitmapSource> GetVisualizationScaleImage(IVisuPressPlugin sender, uint width, uint height, uint labelCount = 4);
        /// <summary>Border images, one per visualization.</summary>
        Task<BitmapSource[]> GetVisualizationBorderImage(IVisuPressPlugin sender);
    }

    /// <summary>
    /// A page that also tells plug-ins the shown frame and overlays.
    /// </summary>
    public interface ISupportDataVisualization2Plugin
    {
        /// <summary>Whether the mass points are shown.</summary>
        bool IsScpSelected { get; }
        /// <summary>Whether the centre of pressure is shown.</summary>
        bool IsCopSelected { get; }
        /// <summary>Index of the shown frame.</summary>
        int CurrentFrameIndex { get; }
        /// <summary>Kind of the shown frame.</summary>
        StatisticFrameType CurrentShownVisualization { get; }
    }

    /// <summary>
    /// A page that, in comparison mode, serves the reference record of the other program
    /// instance to plug-ins.
    /// </summary>
    public interface ISupportRecordDataComparisionPlugin
    {
        /// <summary>Whether the comparison mode runs.</summary>
        bool IsComparisionModeRunning { get; }
        /// <summary>Description and date of the reference record.</summary>
        string RecordDescriptionAndDateFromReference { get; }
        /// <summary>Number of sensors of the reference record.</summary>
        int SensorCountFromReference { get; }
        /// <summary>Pressure unit text per visualization of the reference record.</summary>
        string[] PressureUnitsTextFromReference { get; }
        /// <summary>Serial number text per visualization of the reference record.</summary>
        string[] SerialNumberTextFromReference { get; }
        /// <summary>Sensor type text per visualization of the reference record.</summary>
        string[] SensorTypeTextFromReference { get; }
        /// <summary>Sensor size text per visualization of the reference record.</summary>
        string[] SensorSizeTextFromReference { get; }
        /// <summary>Whether the reference shows tared values.</summary>
        bool IsTaraSelectedInReference { get; }

        /// <summary>Compared reference marker pairs.</summary>
        Task<CompareModel[]> GetCompareModels(IVisuPressPlugin sender);
        /// <summary>Reference markers of the reference record.</summary>
        Task<ReferenceMarkerItem[]> GetReferenceMarkerFromReference(IVisuPressPlugin sender);
        /// <summary>Statistic frames of the reference record.</summary>
        Task<FrameStatistic[]> GetStatisticFramesFromReference(IVisuPressPlugin sender, StatisticFrameType statisticFrameType, bool useTaredValues);
        /// <summary>Statistic frame at a reference marker of the reference record.</summary>
        Task<FrameStatistic> GetStatisticFramesForReferenceMarkerFromReference(IVisuPressPlugin sender, ReferenceMarkerItem referenceMarker, bool useTaredValues);
        /// <summary>Images of sensor values, drawn by the reference.</summary>
        Task<BitmapSource[]> GetVisualizationImagesFromReference(IVisuPressPlugin sender, float[][] sensorValues, bool withMaxMarker = false);
        /// <summary>Images with reference markers, drawn by the reference.</summary>
        Task<BitmapSource[]> GetVisualizationImagesWithReferenceMarkerFromReference(IVisuPressPlugin sender, float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers);
        /// <summary>Images with the mass point history, drawn by the reference.</summary>
        Task<BitmapSource[]> GetVisualizationImagesWithMasspointHistoryFromReference(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues);
        /// <summary>Centre of pressure image, drawn by the reference.</summary>
        Task<BitmapSource> GetVisualizationCopImageFromReference(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues);
        /// <summary>Colour scale image, drawn by the reference.</summary>
        Task<BitmapSource> GetVisualizationScaleImageFromReference(IVisuPressPlugin sender, uint width, uint height, uint labelCount = 4);
        /// <summary>Border images, drawn by the reference.</summary>
        Task<BitmapSource[]> GetVisualizationBorderImageFromReference(IVisuPressPlugin sender);
    }
}
