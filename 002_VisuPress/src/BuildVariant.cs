/*
 * Holds constants that tie this build to its resource folders and merges XAML resource
 * dictionaries from that folder into the resources of the application or of one element. Both
 * merge methods build a pack URI from the entry assembly's name and a file name, then load it. Any
 * failure is logged and swallowed, so a caller cannot tell whether the dictionary was added.
 */
using System;
using System.Reflection;
using System.Windows;
using VisuPress.Logging;

namespace VisuPress
{
    public static class BuildVariant
    {
        public const string BuildType = @"Release";

        public const string ResXNamespace = @"VisuPress.VisuPressResX.RENNEVIA_Build.";

        /// <summary>
        /// {0} is the entry assembly name and {1} is the dictionary file; %20 is the escaped space
        /// in the folder name "RENNEVIA Build".
        /// </summary>
        public const string PackInfoFormatString = @"pack://application:,,,/{0};component/VisuPressResX/RENNEVIA%20Build/{1}";
        /// <summary>
        /// Unlike PackInfoFormatString, these relative paths keep the space in the folder name
        /// unescaped, so they must be escaped before they are put into a URI.
        /// </summary>
        public const string ResourceFolder = @"VisuPressResX/RENNEVIA Build/Resources/";
        public const string SpecificFolder = @"VisuPressResX/RENNEVIA Build/";

		public static string OutputFolder = @"RENNEVIA_Release";

        static public bool IsTalmevioBuild
        {
            get { return (@"Talmevio" == BuildType); }
        }
        static public bool IsRENNEVIABuild
        {
            get { return true; }
        }

        static public void AddResourceDictionaryToAppResources(string resourceDictFilename)
        {
            try
            {
                string appName = Assembly.GetEntryAssembly().GetName().Name;
                Uri uriRes = new Uri(string.Format(PackInfoFormatString, appName, resourceDictFilename), UriKind.Absolute);
                ResourceDictionary resDict = new ResourceDictionary() { Source = uriRes };
                // Setting Source already loads the XAML, so a missing or broken file throws before
                // anything is merged. A null Application.Current also ends up in the catch.
                Application.Current.Resources.MergedDictionaries.Add(resDict);
            }
            catch (Exception ex)
            {
                Logger.LogException("AddResourceDictionarySource() failed!", ex);
            }
        }
        static public void AddResourceDictionaryToFrameworkElementResources(FrameworkElement uiElement, string resourceDictFilename)
        {
            try
            {
                string appName = Assembly.GetEntryAssembly().GetName().Name;
                Uri uriRes = new Uri(string.Format(PackInfoFormatString, appName, resourceDictFilename), UriKind.Absolute);
                ResourceDictionary resDict = new ResourceDictionary() { Source = uriRes };
                // Merged into the element's own resources, so only that element and its
                // descendants resolve the keys, not the whole application.
                uiElement.Resources.MergedDictionaries.Add(resDict);
            }
            catch (Exception ex)
            {
                Logger.LogException("AddResourceDictionarySource() failed!", ex);
            }
        }
    }
}
