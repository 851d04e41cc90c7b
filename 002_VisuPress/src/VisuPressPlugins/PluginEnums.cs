namespace VisuPressPlugins
{
    /// <summary>
    /// Page of the host a plug-in integrates into. The names the pages report and the names the
    /// plug-ins and the host look up stand for the same value where they mean the same page: both
    /// measurement pages (foot plate and seat mat) are the measurement page.
    /// </summary>
    public enum VisuPressPageType
    {
        /// <summary>Measurement page.</summary>
        MeasurementPage = 0,
        /// <summary>Same as <see cref="MeasurementPage"/>.</summary>
        MeasurePage = MeasurementPage,
        /// <summary>Same as <see cref="MeasurementPage"/>: the foot plate measurement page.</summary>
        PlantaPress_Pressure = MeasurementPage,
        /// <summary>Same as <see cref="MeasurementPage"/>: the seat mat measurement page.</summary>
        SeatMat = MeasurementPage,

        /// <summary>Master data details page.</summary>
        MasterDataPage = 1,
        /// <summary>Same as <see cref="MasterDataPage"/>.</summary>
        MasterDataDetailsView = MasterDataPage,

        /// <summary>Master data overview page.</summary>
        MasterDataOverview = 2,
        /// <summary>News page.</summary>
        News = 3,
        /// <summary>Settings page.</summary>
        settingspage = 4
    }

    /// <summary>
    /// How a plug-in is integrated into the menu of a page. Every plug-in gets a button in the
    /// command bar of the page, which starts it; the names the plug-ins use stand for that.
    /// </summary>
    public enum MenuIntegrationType
    {
        /// <summary>Button in the command bar of the page.</summary>
        CommandBar = 0,
        /// <summary>Same as <see cref="CommandBar"/>: the plug-in's screen replaces the page content while it runs.</summary>
        ContainedAndReplaced = CommandBar,
        /// <summary>Same as <see cref="CommandBar"/>: the plug-in brings its own button icon and texts.</summary>
        CustomPluginButton = CommandBar
    }

    /// <summary>
    /// Mode of the master data details page.
    /// </summary>
    public enum MasterDataMode
    {
        /// <summary>Browsing an existing entry.</summary>
        BrowseData = 0,
        /// <summary>Editing an existing entry.</summary>
        EditData = 1,
        /// <summary>Entering a new entry.</summary>
        AddData = 2
    }

    /// <summary>
    /// Kind of the statistic frame a plug-in asks for, resp. the page currently shows. Several
    /// names stand for the same kind.
    /// </summary>
    public enum StatisticFrameType
    {
        /// <summary>No statistic frame (e.g. the centre of pressure diagram is shown).</summary>
        NONE = 0,
        /// <summary>Same as <see cref="NONE"/>.</summary>
        Raw = NONE,

        /// <summary>The currently selected (interpolated) frame.</summary>
        CurrentFrame = 1,
        /// <summary>Same as <see cref="CurrentFrame"/>.</summary>
        CURRENT = CurrentFrame,
        /// <summary>Same as <see cref="CurrentFrame"/>.</summary>
        SELECTED = CurrentFrame,
        /// <summary>Same as <see cref="CurrentFrame"/>.</summary>
        SelectionArea = CurrentFrame,
        /// <summary>Same as <see cref="CurrentFrame"/>.</summary>
        Interpolated = CurrentFrame,
        /// <summary>Same as <see cref="CurrentFrame"/>.</summary>
        Tared = CurrentFrame,
        /// <summary>Same as <see cref="CurrentFrame"/>.</summary>
        Live = CurrentFrame,
        /// <summary>Same as <see cref="CurrentFrame"/>.</summary>
        SpatialStatisticFrame = CurrentFrame,

        /// <summary>Frame of the maximum pressure of every cell.</summary>
        Maximum = 2,
        /// <summary>Same as <see cref="Maximum"/>.</summary>
        Max = Maximum,
        /// <summary>Same as <see cref="Maximum"/>.</summary>
        MAX_PRESSURE = Maximum,
        /// <summary>Same as <see cref="Maximum"/>.</summary>
        MaxPressureFrame = Maximum,
        /// <summary>Same as <see cref="Maximum"/>.</summary>
        MaximumFrame = Maximum,
        /// <summary>Same as <see cref="Maximum"/>.</summary>
        MAXPRESSUREIMAGE = Maximum,

        /// <summary>Frame of the average pressure of every cell.</summary>
        Average = 3,
        /// <summary>Same as <see cref="Average"/>.</summary>
        Avg = Average,
        /// <summary>Same as <see cref="Average"/>.</summary>
        AVERAGE_PRESSURE = Average,
        /// <summary>Same as <see cref="Average"/>.</summary>
        AvgPressureFrame = Average,
        /// <summary>Same as <see cref="Average"/>.</summary>
        AverageFrame = Average,
        /// <summary>Same as <see cref="Average"/>.</summary>
        AVGPRESSUREIMAGE = Average,

        /// <summary>Difference frame.</summary>
        Difference = 4,
        /// <summary>Same as <see cref="Difference"/>.</summary>
        DiffPressureFrame = Difference,
        /// <summary>Same as <see cref="Difference"/>.</summary>
        DIFFPRESSUREIMAGE = Difference
    }

    /// <summary>
    /// Kind of image drawn of a frame: the plain coloured image, or the image with the marker of
    /// the maximum pressure. Several names stand for the same kind.
    /// </summary>
    public enum VisualizationImageType
    {
        /// <summary>Plain coloured image.</summary>
        Normal = 0,
        /// <summary>Same as <see cref="Normal"/>.</summary>
        Default = Normal,
        /// <summary>Same as <see cref="Normal"/>.</summary>
        SENSORVALUEIMAGE = Normal,
        /// <summary>Same as <see cref="Normal"/>.</summary>
        AllSensorFrames = Normal,
        /// <summary>Same as <see cref="Normal"/>.</summary>
        ColoredWithOutRGBFilter = Normal,

        /// <summary>Coloured image with the marker of the maximum pressure.</summary>
        MaxPressureFrame = 1,
        /// <summary>Same as <see cref="MaxPressureFrame"/>.</summary>
        MAXIMAGE = MaxPressureFrame,
        /// <summary>Same as <see cref="MaxPressureFrame"/>.</summary>
        Composite = MaxPressureFrame,
        /// <summary>Same as <see cref="MaxPressureFrame"/>.</summary>
        WithMaxPressureMarker = MaxPressureFrame,
        /// <summary>Same as <see cref="MaxPressureFrame"/>.</summary>
        ColoredAndSensorMaxPointWithOutRGBFilter = MaxPressureFrame
    }
}
