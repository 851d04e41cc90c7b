namespace VPP_PdfReport
{
    //---------------------------------------------------------
    /// <summary>
    /// Numeric page ids of the report template (Resources/Export_PDF/PlantaPress_ExportPDF.html).
    /// The patient page (1), the analysis pages (2 to 6) and the COP page (7) are passed as
    /// numbers by their callers; the remarks page follows them.
    /// </summary>
    public enum PDFPageId
    {
        /// <summary>
        /// The page with the diagnosis and analysis remarks of the record.
        /// </summary>
        PageAnalyseRemarks = 8
    }
}
