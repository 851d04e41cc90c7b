namespace VisuPress.CoreTypes
{
    /// <summary>
    /// Kind of a remark item of a record: a plain remark (no marker) or one of the markers set
    /// during recording, analysis or diagnosis. Several names stand for the same kind.
    /// </summary>
    public enum MarkerType
    {
        /// <summary>Not a valid marker.</summary>
        NotAValidMarker = -1,

        /// <summary>Plain remark, no marker.</summary>
        None = 0,
        /// <summary>Same as <see cref="None"/>.</summary>
        NoMarker = None,
        /// <summary>Same as <see cref="None"/>.</summary>
        NotSpecified = None,
        /// <summary>Same as <see cref="None"/>.</summary>
        Undefined = None,
        /// <summary>Same as <see cref="None"/>.</summary>
        Unknown = None,
        /// <summary>Same as <see cref="None"/>: remark taken over from the master data.</summary>
        MasterData = None,

        /// <summary>Marker (with comment) set during the live recording.</summary>
        LiveMarker = 1,
        /// <summary>Same as <see cref="LiveMarker"/>.</summary>
        Live = LiveMarker,
        /// <summary>Same as <see cref="LiveMarker"/>.</summary>
        LiveComment = LiveMarker,
        /// <summary>Same as <see cref="LiveMarker"/>.</summary>
        LiveRecording = LiveMarker,
        /// <summary>Same as <see cref="LiveMarker"/>.</summary>
        MarkerType_LiveMarker = LiveMarker,

        /// <summary>Marker set while analysing a record.</summary>
        AnalyseMarker = 2,
        /// <summary>Same as <see cref="AnalyseMarker"/>.</summary>
        Analyse = AnalyseMarker,
        /// <summary>Same as <see cref="AnalyseMarker"/>.</summary>
        AnalyseRecording = AnalyseMarker,
        /// <summary>Same as <see cref="AnalyseMarker"/>.</summary>
        AnalysedMarker = AnalyseMarker,
        /// <summary>Same as <see cref="AnalyseMarker"/>.</summary>
        AnalysisMarker = AnalyseMarker,

        /// <summary>Reference marker (a frame used for comparisons).</summary>
        ReferenceMarker = 3,
        /// <summary>Same as <see cref="ReferenceMarker"/>.</summary>
        Reference = ReferenceMarker,
        /// <summary>Same as <see cref="ReferenceMarker"/>.</summary>
        REFERENCE_MARKER = ReferenceMarker,
        /// <summary>Same as <see cref="ReferenceMarker"/>.</summary>
        ReferenceRecording = ReferenceMarker,

        /// <summary>Diagnosis remark.</summary>
        DiagnosisMarker = 4,
        /// <summary>Same as <see cref="DiagnosisMarker"/>.</summary>
        Diagnosis = DiagnosisMarker,

        /// <summary>Marker at the frame of the maximum pressure.</summary>
        MaxPressure = 5
    }
}
