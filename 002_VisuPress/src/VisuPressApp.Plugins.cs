using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress
{
    public partial class VisuPressApp
    {
        #region Fields

        /// <summary>
        /// Folder below the program folder that holds one sub folder per plug-in.
        /// </summary>
        private const string PluginFolderName = "Plugins";

        private CompositionContainer m_PluginContainer;

        #endregion

        #region Plugins

        /// <summary>
        /// All loaded plug-ins, keyed by PluginId.
        /// </summary>
        public Dictionary<string, App_VisuPressPlugins> VisuPressPlugins { get; } = new Dictionary<string, App_VisuPressPlugins>();

        /// <summary>
        /// The loaded plug-ins that show a screen of their own, keyed by PluginId (also part of
        /// VisuPressPlugins).
        /// </summary>
        public Dictionary<string, VisuPressScreenPlugin> ScreenPlugins { get; } = new Dictionary<string, VisuPressScreenPlugin>();

        /// <summary>
        /// Finds the plug-ins in the sub folders of the plug-in folder (MEF) and wraps each in its
        /// host adapter. A plug-in exports its part under several contracts, so only the
        /// IVisuPressPlugin contract is imported, once per PluginId.
        /// </summary>
        private void LoadPlugins()
        {
            string strPluginFolder = Path.Combine(ApplicationPath, PluginFolderName);
            if (!Directory.Exists(strPluginFolder))
            {
                return;
            }

            AggregateCatalog catalog = new AggregateCatalog();
            foreach (string strPluginDir in Directory.GetDirectories(strPluginFolder))
            {
                catalog.Catalogs.Add(new DirectoryCatalog(strPluginDir));
            }
            m_PluginContainer = new CompositionContainer(catalog);

            foreach (Lazy<IVisuPressPlugin> export in m_PluginContainer.GetExports<IVisuPressPlugin>())
            {
                try
                {
                    IVisuPressPlugin plugin = export.Value;
                    if (VisuPressPlugins.ContainsKey(plugin.PluginId))
                    {
                        continue;
                    }

                    App_VisuPressPlugins appPlugin;
                    if (plugin is IScreenPlugin)
                    {
                        VisuPressScreenPlugin screenPlugin = new VisuPressScreenPlugin(plugin);
                        appPlugin = screenPlugin;
                        if (screenPlugin.IsInitialized)
                        {
                            ScreenPlugins.Add(plugin.PluginId, screenPlugin);
                        }
                    }
                    else
                    {
                        appPlugin = new App_VisuPressPlugins(plugin);
                    }

                    // A plug-in without integration definition can't be attached to a page
                    if (appPlugin.IsInitialized)
                    {
                        VisuPressPlugins.Add(plugin.PluginId, appPlugin);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("LoadPlugins(): a plugin could not be loaded!", ex);
                }
            }
        }

        #endregion
    }
}
