using MeasuringComponents;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Talmevio.AppConstructionKit.AppControls;

namespace VisuPressPlugins
{
    #region Plug-in life cycle and wait screen

    /// <summary>
    /// Raised by a plug-in when its start has finished; returns whether the host accepted it.
    /// </summary>
    public delegate Task<bool> NotifyPluginStarted(IVisuPressPlugin sender, bool bSuccess);

    /// <summary>
    /// Raised by a plug-in when its work is done, with its result.
    /// </summary>
    public delegate void NotifyPluginFinished(IVisuPressPlugin sender, PluginFinishedResult vppResult);

    /// <summary>
    /// Raised by a plug-in after its language changed, so the host refreshes the button texts.
    /// </summary>
    public delegate void NotifyPluginTranslationChanged(IVisuPressPlugin sender, string langCode);

    /// <summary>
    /// Asks the host to show its wait screen with a message for at least the given time.
    /// </summary>
    public delegate Task NotifyPluginShowWaitScreen(IVisuPressPlugin sender, string msgToDisplay = "", int minimumDisplayTimeInMS = 0);

    /// <summary>
    /// Asks the host to change the message of the shown wait screen.
    /// </summary>
    public delegate Task NotifyPluginChangeWaitScreenMessage(IVisuPressPlugin sender, string msgToDisplay = "", int minimumDisplayTimeInMS = 0);

    /// <summary>
    /// Asks the host to hide its wait screen, at once or after the minimum display time.
    /// </summary>
    public delegate void NotifyPluginHideWaitScreen(IVisuPressPlugin sender, bool ignoreMinimumDisplayTime = false);

    #endregion Plug-in life cycle and wait screen

    #region Requests of a plug-in to the current page

    /// <summary>
    /// Statistic frames (one per visualization) of the given kind of the current record.
    /// </summary>
    public delegate Task<FrameStatistic[]> CalculateStatisticFrames(IVisuPressPlugin sender, StatisticFrameType statisticFrameType, bool useTaredValues);

    /// <summary>
    /// Statistic frame at the given reference marker of the current record.
    /// </summary>
    public delegate Task<FrameStatistic> CalculateStatisticFramesForReferenceMarker(IVisuPressPlugin sender, ReferenceMarkerItem referenceMarker, bool useTaredValues);

    /// <summary>
    /// The reference markers of the current record.
    /// </summary>
    public delegate Task<ReferenceMarkerItem[]> RequestForReferenceMarker(IVisuPressPlugin sender);

    /// <summary>
    /// The pairs of reference markers compared between the current and the reference record.
    /// </summary>
    public delegate Task<CompareModel[]> RequestForCompareModels(IVisuPressPlugin sender);

    /// <summary>
    /// Images (one per visualization) of the given sensor values, optionally with the marker of
    /// the maximum pressure.
    /// </summary>
    public delegate Task<BitmapSource[]> CalculateVisualizationImages(IVisuPressPlugin sender, float[][] sensorValues, bool withMaxMarker = false);

    /// <summary>
    /// Images (one per visualization) of the given sensor values with the given reference
    /// markers drawn in.
    /// </summary>
    public delegate Task<BitmapSource[]> CalculateVisualizationImagesWithReferenceMarker(IVisuPressPlugin sender, float[][] sensorValues, ReferenceMarkerItem[] referenceMarkers);

    /// <summary>
    /// Images (one per visualization) of the given sensor values with the mass point history.
    /// </summary>
    public delegate Task<BitmapSource[]> CalculateVisualizationImagesWithMasspointHistory(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues);

    /// <summary>
    /// Image of the centre of pressure course of the given sensor values.
    /// </summary>
    public delegate Task<BitmapSource> CalculateVisualizationCopImage(IVisuPressPlugin sender, float[][] sensorValues, bool useTaredValues);

    /// <summary>
    /// Image of the colour scale in the given size with the given number of labels.
    /// </summary>
    public delegate Task<BitmapSource> CalculateVisualizationScaleImage(IVisuPressPlugin sender, uint width, uint height, uint labelCount = 4);

    /// <summary>
    /// Border (contour) images, one per visualization.
    /// </summary>
    public delegate Task<BitmapSource[]> CalculateVisualizationBorderImage(IVisuPressPlugin sender);

    #endregion Requests of a plug-in to the current page
}
