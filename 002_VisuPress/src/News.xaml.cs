/*
 * Shows a web news page in a WebView2 control and tracks whether it has newer articles than last
 * recorded. Page_Loading prepares the WebView2 environment once and then sets the source URL.
 * Navigation outside the internal pages prefix, and any request for a new window, is cancelled and
 * handed to the system's default handler. After each successful navigation, a script collects
 * article dates; the newest becomes CurrentModifiedDate and is compared with the saved setting to
 * set VisuPressMainWindow.IsNewsPageUpdated. Page_Unloading signals an event that Page_Unloaded
 * waits on before it saves the date or ends a preload and shows the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Logging;
using VisuPress.Properties;
using VisuPressPlugins;
using Microsoft.Web.WebView2.Core;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Diagnostics;

namespace VisuPress
{
    /// <summary>
    /// Interaction logic for News.xaml
    /// </summary>
    public partial class News : VisuPressPageBase
    {
        #region propierties

        public override VisuPressPageType VisuPressPageType { get; protected set; } = VisuPressPageType.News;

        public string TranslationResourceName => "NewsPage";

        /// <summary>
        /// True while the main window reports a news preload, or while its navigation menu or main
        /// menu does not exist yet; the handlers keep the page hidden then, and Page_Unloaded
        /// treats this state as the end of a preload.
        /// </summary>
        public bool PreloadInProgress
        {
            get
            {
                if (VisuPressMainWindow.IsNewsPagePreloading || TackMainWindow.NavigationMenu == null || TackMainWindow.NavigationMenu.MainMenu == null)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Newest article time from the last successful date check, parsed back from its string
        /// form and compared with the saved setting.
        /// </summary>
        private DateTimeOffset m_dtOffsetCurrentModifiedDate;

        private DateTimeOffset dtOffsetLastModifiedDate;

        private bool IsWebView2Initilized = false;
        /// <summary>
        /// String form of the newest article time; Page_Unloaded writes it to
        /// Settings.Default.NewsPageLastModifiedDate when the page counts as updated, and a check
        /// that finds no dates leaves it unchanged.
        /// </summary>
        private string m_strCurrentModifiedDate = "";
        public string CurrentModifiedDate
        {
            get
            {
                return m_strCurrentModifiedDate;
            }
            set
            {
                m_strCurrentModifiedDate = value;
            }
        }

        /// <summary>
        /// Starts unsignaled; Page_Unloading sets it and Page_Unloaded resets it after waiting, so
        /// each unload pairs one signal with one wait.
        /// </summary>
        ManualResetEvent SignalEvent_PageUnloadingFinished = new ManualResetEvent(false);

        /// <summary>
        /// The temp path joined with "VisuPress NewsPage", recomputed on every read.
        /// </summary>
        public string UserDataFolder
        {
            get
            {
                var folderName = "VisuPress NewsPage";
                // Consolidate path for use with CoreWebView2Environment
                string tempPath = System.IO.Path.GetTempPath();
                return System.IO.Path.Combine(tempPath, folderName);
            }
        }
        #endregion propierties

        public News()
        {
            InitializeComponent();

            // Removing before adding keeps a single subscription per handler.
            this.NewsWebView.NavigationCompleted -= this.NewsWebView_NavigationCompleted;
            this.NewsWebView.NavigationCompleted += this.NewsWebView_NavigationCompleted;

            this.NewsWebView.NavigationStarting -= this.NewsWebView_NavigationStarting;
            this.NewsWebView.NavigationStarting += this.NewsWebView_NavigationStarting;
        }

        #region WebView2 features
        private void NewsWebView_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            try
            {
                // Marking the request handled stops WebView2 from opening its own window; the URI
                // goes to OpenLinkExternal instead.
                e.Handled = true;
                OpenLinkExternal(e.Uri);
            }
            catch (Exception ex)
            {
                Logger.LogException("NewsWebView_NewWindowRequested(...) failed unexpected!", ex);
            }
        }

        private void NewsWebView_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            try
            {
                // Case-insensitive prefix test against InternalPagesUrl; every other target is
                // cancelled and opened outside, so NewsPageUrl itself must start with this prefix
                // to appear in the view. If an exception occurs before Cancel is set, it is logged
                // and the navigation proceeds.
                if (!e.Uri.ToLower().StartsWith(Settings.Default.InternalPagesUrl.ToLower()))
                {
                    e.Cancel = true;
                    OpenLinkExternal(e.Uri);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("NewsWebView_NavigationStarting(...) failed unexpected!", ex);
            }
        }

        private void OpenLinkExternal(string uri)
        {
            try
            {
                // Only absolute http and https URIs are opened; anything else returns silently.
                // UseShellExecute passes the URL to the shell, which opens it with the default
                // handler for that scheme.
                if (!Uri.TryCreate(uri, UriKind.Absolute, out Uri targetUri) ||
                    (targetUri.Scheme != Uri.UriSchemeHttp && targetUri.Scheme != Uri.UriSchemeHttps))
                {
                    return;
                }

                ProcessStartInfo psi = new ProcessStartInfo
                {
                    FileName = targetUri.AbsoluteUri,
                    UseShellExecute = true
                };
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                Logger.LogException("OpenLinkExternal(...) failed unexpected!", ex);
            }
        }

        /// <summary>
        /// The reachable flag is set first, then the date check is awaited, so IsNewsPageUpdated is
        /// settled before the page becomes visible; during a preload, visibility is left to
        /// Page_Unloaded.
        /// </summary>
        private async void NewsWebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (e.IsSuccess)
            {
                VisuPressMainWindow.IsNewsPageReachable = true;
                await CheckModifiedDateOfNewsPage();
                if (!PreloadInProgress)
                {
                    this.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // A failed navigation only clears the reachable flag; date state and visibility
                // stay as they were.
                VisuPressMainWindow.IsNewsPageReachable = false;
            }
        }

        private async Task CheckModifiedDateOfNewsPage()
        {
            DateTimeOffset newestArticleTimestamp = DateTimeOffset.MinValue;
            string strCurrentModifiedDate = null;

            // Joins with commas the innerHTML of the date spans inside matching article elements;
            // ExecuteScriptAsync returns the result JSON-encoded, so a string comes back wrapped
            // in double quotes.
            string scriptGetModifiedDate = "Array.from(document.querySelectorAll(\"article[class*='category-plantapress'] span[class='newsx-grid-date']\"),el => el.innerHTML).toString();";
            try
            {
                string strAllArticlesDates = await NewsWebView.ExecuteScriptAsync(scriptGetModifiedDate);
                // ExecuteScriptAsync returns the literal "null" when the script result is null or
                // undefined.
                if (strAllArticlesDates != null && strAllArticlesDates != "" && strAllArticlesDates != "null")
                {
                    // Removing the quotes and splitting on commas gives one entry per article; an
                    // empty array yields a single empty entry that then fails to parse.
                    List<string> dateTimesList = strAllArticlesDates.Replace("\"", "").Split(',').ToList();
                    if (dateTimesList != null)
                    {
                        foreach (string dateTime in dateTimesList)
                        {
                            // Only entries that are exactly dd/MM/yyyy after trimming count, and
                            // others are skipped; the result has midnight as its time and the
                            // local offset. The strict greater-than keeps the first of several
                            // equal dates.
                            if (DateTimeOffset.TryParseExact(dateTime.Trim(), "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset dtTestTime))
                            {
                                if (dtTestTime > newestArticleTimestamp)
                                {
                                    newestArticleTimestamp = dtTestTime;
                                    // Stored as text in the current culture's default format and
                                    // parsed back below with the same culture.
                                    strCurrentModifiedDate = newestArticleTimestamp.ToString();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("NewsWebView.ExecuteScriptAsync(scriptGetModifiedDate) failed!", ex);
            }

            // When no date was found, CurrentModifiedDate and IsNewsPageUpdated keep their
            // previous values.
            if (strCurrentModifiedDate != null && strCurrentModifiedDate != "" && strCurrentModifiedDate != "null")
            {
                strCurrentModifiedDate = strCurrentModifiedDate.Replace("\"", "");
                if (DateTimeOffset.TryParse(strCurrentModifiedDate, out m_dtOffsetCurrentModifiedDate))
                {
                    CurrentModifiedDate = strCurrentModifiedDate;

                    // No saved date marks the page as updated; a saved date that fails to parse
                    // leaves the flag as it was; otherwise only a strictly newer time sets it.
                    if (Settings.Default.NewsPageLastModifiedDate == null || Settings.Default.NewsPageLastModifiedDate == "")
                    {
                        VisuPressMainWindow.IsNewsPageUpdated = true;
                    }
                    else
                    {
                        if (DateTimeOffset.TryParse(Settings.Default.NewsPageLastModifiedDate, out dtOffsetLastModifiedDate))
                        {
                            if (m_dtOffsetCurrentModifiedDate > dtOffsetLastModifiedDate)
                            {
                                VisuPressMainWindow.IsNewsPageUpdated = true;
                            }
                            else
                            {
                                VisuPressMainWindow.IsNewsPageUpdated = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs its body only until IsWebView2Initilized is set; later calls return true at once.
        /// </summary>
        private async Task<bool> InitWebView2()
        {
            if (!IsWebView2Initilized)
            {
                // Use a folder within the %TEMP% folder to store user data for the CoreWebView2.

                if (!Directory.Exists(UserDataFolder))
                {
                    // A missing folder is created; an existing one is deleted with all its
                    // contents, so data left by earlier runs is not reused.
                    Directory.CreateDirectory(UserDataFolder);
                }
                else
                {
                    Directory.Delete(UserDataFolder, true);
                }

                // Create WebView2Environment that uses the specified folder to store user
                // data for WebView2.
                try
                {
                    CoreWebView2EnvironmentOptions options = null;
                    // A null browser folder selects the installed WebView2 runtime, and null
                    // options keep its defaults; the user data folder places profile data under
                    // the temp path.
                    var environment = await CoreWebView2Environment.CreateAsync(null, UserDataFolder, options);

                    // Create WebView2 based on the environment.
                    await NewsWebView.EnsureCoreWebView2Async(environment);
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync("NewsWebView init () failed!", ex);
                }

                // CoreWebView2 exists only after EnsureCoreWebView2Async, so the new-window
                // handler is attached here rather than in the constructor.
                NewsWebView.CoreWebView2.NewWindowRequested -= this.NewsWebView_NewWindowRequested;
                NewsWebView.CoreWebView2.NewWindowRequested += this.NewsWebView_NewWindowRequested;

                IsWebView2Initilized = true;
            }
            return IsWebView2Initilized;
        }
        #endregion WebView2 features

        #region Event_Handlers
        private async Task<bool> Page_Loading(AppPageBase sender, string Name)
        {
            // Setting Source only after the awaited initialization makes the control navigate with
            // the custom environment; NavigationStarting and NavigationCompleted then handle
            // filtering and the date check.
            await InitWebView2();
            NewsWebView.Source = new Uri(Settings.Default.NewsPageUrl);
            return true;
        }

        private async void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!PreloadInProgress)
                {
                    this.Visibility = Visibility.Visible;
                }
            }
            catch (Exception exLoad)
            {
                await Logger.LogExceptionAsync("Loading News page failed! ", exLoad);
            }
        }

        private async Task<bool> Page_Unloading(AppPageBase sender, string newPageName)
        {
            //Closing/Unloading logic here
            try
            {
                // The wait cursor is replaced in finally, and finally also signals the event,
                // whether or not an exception was logged.
                this.Cursor = System.Windows.Input.Cursors.Wait;
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("Page_Unloading(...) failed!", ex);
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;

                SignalEvent_PageUnloadingFinished.Set();
            }
            return true;
        }

        private async void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Passes the event and a 2000 ms limit to VisuPressMainWindow.WaitForEvent, then
                // resets the event so the next unload waits for its own signal.
                VisuPressMainWindow.WaitForEvent(SignalEvent_PageUnloadingFinished, TimeSpan.FromMilliseconds(2000));
                SignalEvent_PageUnloadingFinished.Reset();
            }
            catch (Exception exUnLoad)
            {
                await Logger.LogExceptionAsync("Unloading News page failed! ", exUnLoad);
            }
            finally
            {
                // After a normal visit, the newest date is saved only when the page counts as
                // updated, and the flag is cleared either way; during a preload, the unload ends
                // the preload and makes the page visible instead of saving.
                if (!PreloadInProgress)
                {
                    if (VisuPressMainWindow.IsNewsPageUpdated)
                    {
                        Settings.Default.NewsPageLastModifiedDate = CurrentModifiedDate;
                        Settings.Default.Save();
                    }
                    VisuPressMainWindow.IsNewsPageUpdated = false;
                }
                else
                {
                    VisuPressMainWindow.IsNewsPagePreloading = false;

                    this.Visibility = Visibility.Visible;
                }
            }
        }
        #endregion Event_Handlers
    }
}
