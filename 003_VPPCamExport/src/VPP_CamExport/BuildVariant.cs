using System;
using System.Reflection;
using System.Windows;
using VisuPress.Logging;
using System.Windows.Media.Effects;

namespace VPP_CamExport
{
    /// <summary>
    /// Fixed to one customer variant: the flags and all four paths name the RENNEVIA build, so
    /// switching variants means changing every one of them together.
    /// </summary>
    public static class BuildVariant
    {
        public const string ResXNamespace = "VPP_CamExport.VisuPressResX.RENNEVIA_Build.";
        /// <summary>
        /// {0} takes the assembly name and {1} the dictionary file name; the space in "RENNEVIA
        /// Build" is written as %20 because it sits inside a URI.
        /// </summary>
        public const string PackInfoFormatString = "pack://application:,,,/{0};component/VisuPressResX/RENNEVIA%20Build/{1}";
        public const string ResourceFolder = @"VisuPressResX/RENNEVIA Build/Resources/";
        public const string SpecificFolder = @"VisuPressResX/RENNEVIA Build/";

        public static bool IsTalmevioBuild => false;
        public static bool IsRENNEVIABuild => true;

        /// <summary>
        /// Adds a new source to the resource dictionary of the running application
        /// </summary>
        /// <param name="resourceDictFilename">Name of the resource dictionary without resource folder</param>
        public static void AddResourceDictionaryToAppResources(string resourceDictFilename)
        {
            try
            {
                // The pack URI must name this plugin's assembly, not the host application's, or
                // WPF looks for the dictionary in the wrong component.
                string packPath = Assembly.GetExecutingAssembly().GetName().Name;
                var uri = new Uri(string.Format(PackInfoFormatString, packPath, resourceDictFilename), UriKind.Absolute);
                var dict = new ResourceDictionary();
                // Setting Source loads and parses the XAML at once, so a missing or malformed file
                // throws here and is only logged.
                dict.Source = uri;
                // Application.Current is null when no WPF application is running; that failure is
                // logged too.
                System.Windows.Application.Current.Resources.MergedDictionaries.Add(dict);
            }
            catch (Exception ex)
            {
                Logger.LogException("AddResourceDictionarySource() failed!", ex);
            }
        }



        /// <summary>
        /// Adds a new source to the resource dictionary of the given framework element
        /// </summary>
        /// <param name="resourceDictFilename">Name of the resource dictionary without resource folder</param>
        public static void AddResourceDictionaryToFrameworkElementResources(FrameworkElement uiElement, string resourceDictFilename)
        {
            try
            {
                string packPath = Assembly.GetExecutingAssembly().GetName().Name;
                var uri = new Uri(string.Format(PackInfoFormatString, packPath, resourceDictFilename), UriKind.Absolute);
                var dict = new ResourceDictionary();
                dict.Source = uri;
                // A null uiElement ends up in the same log entry instead of reaching the caller.
                uiElement.Resources.MergedDictionaries.Add(dict);
            }
            catch (Exception ex)
            {
                Logger.LogException("AddResourceDictionarySource() failed!", ex);
            }

        }




    }
}
