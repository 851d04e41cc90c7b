/*
 * Supplies constants and two helpers that tie this build to the OSV variant: the resource paths
 * point into the "OSV Build" folder, and the variant flags are hard-coded. Both helpers build a
 * WPF pack URI from PackInfoFormatString, the executing assembly's name and a relative file name
 * passed in by the caller. They load that URI as a ResourceDictionary and merge it into either the
 * application's resources or a single element's resources. Any exception is logged and not
 * rethrown, so callers carry on without the dictionary.
 */
using System;
using System.Windows;
using System.Reflection;
using VisuPress.Logging;

namespace VPP_PdfReport
{
    //---------------------------------------------------------
    /// <summary>
    /// This class provides build variant specific constants.
    /// </summary>
    public static class BuildVariant
    {
        public const string ResXNamespace = "VPP_PdfReport.VisuPressResX.OSV_Build.";
        /// <summary>
        /// The %20 encodes the space in "OSV Build", while ResourceFolder and SpecificFolder keep
        /// the literal space. {0} receives the assembly name and {1} a path relative to the OSV
        /// Build folder.
        /// </summary>
        public const string PackInfoFormatString = "pack://application:,,,/{0};component/VisuPressResX/OSV%20Build/{1}"; // e.g.: pack://application:,,,/VPP_PdfReport;component/VisuPressResX/OSV%20Build/XamlDictionary/OSV_Keys_de-DE.xaml
        public const string ResourceFolder = "VisuPressResX/OSV Build/Resources/";
        public const string SpecificFolder = "VisuPressResX/OSV Build/";
        #region Properties
        //---------------------------------------------------------
        /// <summary>
        ///  Returns if this is a TALMEVIO build variant
        /// </summary>
        public static bool IsTalmevioBuild
        {
            get
            {
                // Fixed to false in this variant, so any code branching on it takes the
                // non-TALMEVIO path.
                return false;
            }
        }

        //---------------------------------------------------------
        /// <summary>
        ///  Returns if this is an OSV build variant
        /// </summary>
        public static bool IsOSVBuild
        {
            get
            {
                // Fixed to true, the counterpart of IsTalmevioBuild above.
                return true;
            }
        }
        #endregion Properties

        #region Methods
        //--------------------------------------------------
        /// <summary>
        /// Adds the specific Resource-File
        /// </summary>
        public static void AddResourceDictionaryToAppResources(string resourceDictFilename)
        {
            try
            {
                // The executing assembly is the one containing BuildVariant, so the URI's
                // component part names this library, not the host executable.
                string execAssyName = Assembly.GetExecutingAssembly().GetName().Name;
                var uri = new Uri(string.Format(PackInfoFormatString, execAssyName, resourceDictFilename), UriKind.Absolute);
                // Assigning Source loads and parses the XAML at once. A missing file or malformed
                // markup throws here, and the catch below leaves the merged dictionaries
                // unchanged.
                var resDict = new ResourceDictionary { Source = uri };
                // Needs a running WPF Application. Dictionaries merged later win lookups for
                // duplicate keys, so the order of calls decides which definition applies.
                Application.Current.Resources.MergedDictionaries.Add(resDict);
            }
            catch (Exception exc)
            {
                // The caller gets no signal that the dictionary was not added; only the log shows
                // it.
                Logger.LogException("AddResourceDictionarySource() failed!", exc);
            }
        }
        //--------------------------------------------------
        /// <summary>
        /// Adds the specific Resource-File to FrameworkElement resources
        /// </summary>
        public static void AddResourceDictionaryToFrameworkElementResources(FrameworkElement uiElement, string resourceDictFilename)
        {
            try
            {
                string execAssyName = Assembly.GetExecutingAssembly().GetName().Name;
                var uri = new Uri(string.Format(PackInfoFormatString, execAssyName, resourceDictFilename), UriKind.Absolute);
                var resDict = new ResourceDictionary { Source = uri };
                // Keys merged here are visible only to this element and its descendants; a null
                // uiElement causes an exception that is logged.
                uiElement.Resources.MergedDictionaries.Add(resDict);
            }
            catch (Exception exc)
            {
                Logger.LogException("AddResourceDictionarySource() failed!", exc);
            }
        }

        #endregion Methods
    }
    //---------------------------------------------------------
}
//---------------------------------------------------------
