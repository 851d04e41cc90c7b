#region Using Directives

using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Direct2D.Controls.Charts;
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Helpers.Extensions;
using VisuPress.Logging;
using VisuPressPlugins;

#endregion

namespace VisuPress.PlantaPress
{
    #region UI

    /// <summary>
    /// VisuPress page, that is used to view records or to prepare data for measuring.
    /// </summary>
    public partial class Measurement : PlantaPressPageBase, ISupportGeneralStatisticDataPlugin, ISupportRecordDataComparisionPlugin
    {
        /// <summary>
        /// Initializes Gait Profile chart and chart preview with data values and colors.
        /// </summary>
        /// <param name="timeAxisMin">Lowest frame index of the time axis.</param>
        /// <param name="timeAxisMax">Highest frame index of the time axis.</param>
        /// <returns>True: charts have been initialized; false: otherwise.</returns>
        public bool InitializeGaitProfileChart( int timeAxisMin, int timeAxisMax )
        {
            // Returns false rather than throwing, because the caller on SizeChanged does not check
            // for exceptions.
            try
            {
                // The Direct2D controls can be disposed when the page unloads. Touching them then
                // would fail.
                if( GaitProfileChartCtrl.IsDisposed || ChartPreviewCtrl.IsDisposed )
                {
                    return false;
                }

                m_ChartItemIndex = 0;
                int nativeChartItemsSize;
                if( GaitProfileCanvas != null && GaitProfileCanvas.ActualWidth > 0 )
                {
                    nativeChartItemsSize = (int)GaitProfileCanvas.ActualWidth;
                }
                else
                {
                    // Fallback width used before the canvas has been laid out, so one chart item
                    // maps to one pixel.
                    nativeChartItemsSize = 744;
                }

                m_ChartItemsSize = CalcIdealChartItemsSize( nativeChartItemsSize );
                int beginIdx = 0;
                int endIdx = m_ChartItemsSize;
                // For short records, or a non-positive size, the first range is capped at the
                // record length.
                if( m_ChartItemsSize > timeAxisMax || m_ChartItemsSize <= 0 )
                {
                    endIdx = timeAxisMax;
                }

                GaitProfileChartCtrl.DataColors.Clear();
                ChartPreviewCtrl.DataColors.Clear();
                ChartPreviewCtrl.WindowDataColors.Clear();

                for( int nStreamIdx = 0; nStreamIdx < ConnectionManager.Connection.Clients.ConnectionCount; nStreamIdx++ )
                {
                    int nStreamVisIdx = 0;
                    // The chart slot comes from the sensor's horizontal position, not the stream
                    // order. The colour keys below use the stream index cast to the same enum.
                    int chartItemIndex = (int)CurrentDeviceSetInfo.GetHorizontalPosition( nStreamIdx );
                    HorizontalPosition position = (HorizontalPosition)nStreamIdx;
                    string gaitProfileColorKey = "GaitProfileChart." + position.Stringified() + "DataColor";
                    string previewColorKey = "ChartPreviewCtrl." + position.Stringified() + "DataColor";
                    string previewWindowColorKey = "ChartPreviewCtrl.Window" + position.Stringified() + "DataColor";

                    // -1, -1 mark the initial load without an explicit data range.
                    GaitProfileChartCtrl.SetChartDataValues( chartItemIndex,
                                                             GetGaitProfileData( nStreamIdx, nStreamVisIdx, beginIdx, endIdx ), -1, -1 );
                    // Each colour list gets one entry per stream, in stream order, so the lists
                    // stay parallel to the data.
                    ChartPreviewCtrl.DataColors.Add( ( (SolidColorBrush)FindResource( previewColorKey ) ).Color );
                    ChartPreviewCtrl.WindowDataColors.Add( ( (SolidColorBrush)FindResource( previewWindowColorKey ) ).Color );
                    GaitProfileChartCtrl.DataColors.Add( ( (SolidColorBrush)FindResource( gaitProfileColorKey ) ).Color );
                }

                ClearGaitProfilePreview();

                PlaySpeedButtonColor = (SolidColorBrush)FindResource( "Application_SekundaerDunkel" );

                ChartPreviewCtrl.CurrentDataLineColor = ( (SolidColorBrush)FindResource( "ChartPreviewCtrl.CurrentDataLineColor" ) ).Color;
                ChartPreviewCtrl.BackgroundColor = ( (SolidColorBrush)FindResource( "ChartPreviewCtrl.BackgroundColor" ) ).Color;
                ChartPreviewCtrl.DragPossibleColor = ( (SolidColorBrush)FindResource( "ChartPreviewCtrl.DragPossibleColor" ) ).Color;
                ChartPreviewCtrl.DraggingColor = ( (SolidColorBrush)FindResource( "ChartPreviewCtrl.DraggingColor" ) ).Color;
                ChartPreviewCtrl.DragNotPossibleColor = ( (SolidColorBrush)FindResource( "ChartPreviewCtrl.DragNotPossibleColor" ) ).Color;

                GaitProfileChartCtrl.Margin = 0f;
                GaitProfileChartCtrl.BackgroundColor = ( (SolidColorBrush)FindResource( "GaitProfileChart.BackgroundColor" ) ).Color;
                GaitProfileChartCtrl.DragPossibleColor = ( (SolidColorBrush)FindResource( "GaitProfileChart.DragPossibleColor" ) ).Color;
                GaitProfileChartCtrl.DraggingColor = ( (SolidColorBrush)FindResource( "GaitProfileChart.DraggingColor" ) ).Color;
                GaitProfileChartCtrl.DragNotPossibleColor = ( (SolidColorBrush)FindResource( "GaitProfileChart.DragNotPossibleColor" ) ).Color;

                FramePositionLine.Stroke = (SolidColorBrush)FindResource( "GaitProfileChart.CurrentDataLineColor" );
                return true;
            }
            catch( Exception ex )
            {
                Logger.LogException( "Error: InitializeGaitProfileChart(...) failed!", ex );
                return false;
            }
        }

        /// <summary>
        /// Gets a copy of the cached Gait Profile data (tared or raw, depending on <see cref="ShowTara"/>) for the given range.
        /// </summary>
        /// <param name="streamIdx">Index of the data stream.</param>
        /// <param name="streamVisIdx">Index of the visualization within the stream.</param>
        /// <param name="idxStart">First data index to copy.</param>
        /// <param name="idxEnd">Data index to copy up to.</param>
        /// <returns>Copied data values; an empty array if no data is available; null on error.</returns>
        private float[] GetGaitProfileData( int streamIdx, int streamVisIdx, int idxStart, int idxEnd )
        {
            float[] data = new float[0];
            // ShowTara selects the tared or the raw cache. Both are indexed
            // [stream][visualisation][frame].
            float[][][] values = ShowTara ? m_arrClientFrameGaitProfileTaredValuesLine : m_arrClientFrameGaitProfileRawValuesLine;

            if( values == null || streamIdx < 0 || streamIdx >= values.Length || values[streamIdx] == null
                || streamVisIdx < 0 || streamVisIdx >= values[streamIdx].Length )
            {
                return data;
            }

            try
            {
                float[] line = values[streamIdx][streamVisIdx];
                // Clamps the end to the last valid index, so the final sample is never copied.
                if( idxEnd >= line.Length )
                {
                    idxEnd = line.Length - 1;
                }

                // The end index is exclusive. Abs keeps the count non-negative, but a start beyond
                // the line still makes BlockCopy throw, which returns null.
                int count = Math.Abs( idxEnd - idxStart );
                data = new float[count];
                // BlockCopy works in bytes, so the indices are scaled by sizeof(float).
                Buffer.BlockCopy( line, idxStart * sizeof( float ), data, 0, count * sizeof( float ) );
            }
            catch( Exception e )
            {
                Logger.LogException( "Error: GetGaitProfileData(...) failed!", e );
                return null;
            }

            return data;
        }

        /// <summary>
        /// Evaluates the x-position of framePosMarker object.
        /// </summary>
        /// <param name="val">Index of the frame.</param>
        /// <returns></returns>
        private Point ValueToFramePos( int val )
        {
            int chartPage = CalcChartPageAndIndexByFrameIndex( val );
            int maxFramesCount = GetMaxChartFrameIndex();
            double xChartAreaWidth = GaitProfileChartCtrl.RenderAreaWidth;
            // Scales the frame's item index within its page to the render width. Example: item
            // 250, max index 499, width 1000 gives x ≈ 501.
            double x = Convert.ToDouble( (chartPage * xChartAreaWidth) / (maxFramesCount) );

            double y = 0.0;
            // Only x is used by the marker, so y stays zero.
            return new Point( x, y );
        }

        /// <summary>
        /// Invokes updating of Gait Profile and draws current frame of all streaming.
        /// </summary>
        /// <param name="newFrameIndex">Index of frame to draw.</param>
        /// <returns>Task handling asynchronous context of the method.</returns>
        private async Task MoveFramePositionSlider( int newFrameIndex )
        {
            if( CurrentDataRecord == null )
            {
                return;
            }

            GetMaxChartFrameIndex();

            Point newPos = ValueToFramePos( newFrameIndex );
            // Positions outside the render area are dropped, so the marker never leaves the chart.
            if( newPos.X >= 0 && newPos.X <= GaitProfileChartCtrl.RenderAreaWidth )
            {
                // Runs on the dispatcher because the slider value is bound to the UI. Render
                // priority places the marker before the next frame is drawn.
                await CurrentAppDispatcher.InvokeAsync( new Action( () =>
                {
                    FramePositionSliderXValue = newPos.X;
                    m_NewCurrentFrame = newFrameIndex;
                }
                ), System.Windows.Threading.DispatcherPriority.Render );
            }
        }

        #region TimeKeyLabel setting

        /// <summary>
        /// Use relative time key instead of UTC/local time.
        /// </summary>
        public bool ShowRelativeTimeKey
        {
            get
            {
                return GeneralSettings.IsShowRelativeTimeKeySelected;
            }

            set
            {
                GeneralSettings.IsShowRelativeTimeKeySelected = value;
                NotifyPropertyChanged( nameof( ShowRelativeTimeKey ) );
                // The label text and margin depend on this flag, so bindings to them must refresh
                // too.
                NotifyPropertyChanged( nameof( TimeKeyLabelText ) ); // Implicit notification
                NotifyPropertyChanged( nameof( TimeKeyLabelMargin ) ); // Implicit notification
            }
        }

        /// <summary>
        /// Gets the margin of the "TimeKey" box.
        /// </summary>
        public Thickness TimeKeyLabelMargin
        {
            get
            {
                if( ShowRelativeTimeKey )
                {
                    // The relative text is narrower, so the box is shifted right. The offsets are
                    // 12+19 = 31 here and 12-2 = 10 for local time.
                    return new Thickness(
                        Convert.ToDouble( 12 + 19 ),
                        Convert.ToDouble( 0 ),
                        Convert.ToDouble( 0 ),
                        Convert.ToDouble( 0 )
                    );
                }

                return new Thickness(
                    Convert.ToDouble( 12 - 2 ),
                    Convert.ToDouble( 0 ),
                    Convert.ToDouble( 0 ),
                    Convert.ToDouble( 0 )
                );
            }
        }

        /// <summary>
        /// Gets text in the "TimeKey" box.
        /// </summary>
        public string TimeKeyLabelText
        {
            get
            {
                if( CurrentDataRecord != null )
                {
                    if( ShowRelativeTimeKey )
                    {
                        return m_MainTimeKey.AsExactTimestampString();
                    }
                    // The absolute text is the record start plus the offset of the current frame,
                    // shown in local time.
                    return CurrentDataRecord.TimeStamp
                              .Add( m_MainTimeKey )
                              .AsLocalTime()
                              .AsExactTimestampString( false );
                }
                // With no record loaded the label is blank.
                return "";
            }
        }

        /// <summary>
        /// Set "TimeKey" box's foreground  when the mouse enters its visible limits.
        /// </summary>
        /// <param name="sender"><see cref="System.Windows.Controls.TextBlock"/> object.</param>
        /// <param name="e">Parameter not used.</param>
        private void TimeKeyLabel_MouseEnter( object sender, System.Windows.Input.MouseEventArgs e )
        {
            ( (System.Windows.Controls.TextBlock)sender ).Foreground = new System.Windows.Media.SolidColorBrush( System.Windows.Media.Colors.Silver );
        }

        /// <summary>
        /// Set "TimeKey" box's foreground  when the mouse leaves its visible limits.
        /// </summary>
        /// <param name="sender"><see cref="System.Windows.Controls.TextBlock"/> object.</param>
        /// <param name="e">Parameter not used.</param>
        private void TimeKeyLabel_MouseLeave( object sender, System.Windows.Input.MouseEventArgs e )
        {
            ( (System.Windows.Controls.TextBlock)sender ).Foreground = new System.Windows.Media.SolidColorBrush( System.Windows.Media.Colors.Black );
        }


        /// <summary>
        /// On left mouse button down toggles the time key view mode between UTC/local time and relative mode.
        /// </summary>
        /// <param name="sender"><see cref="System.Windows.Controls.TextBlock"/> object.</param>
        /// <param name="e">Parameter not used.</param>
        private void TimeKeyLabel_PreviewMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            if( ShowRelativeTimeKey )
            {
                ShowRelativeTimeKey = false;
            }
            else
            {
                ShowRelativeTimeKey = true;
            }
        }
        #endregion

        /// <summary>
        /// Gets the margin of the frame position marker, aligned to the render area of the chart.
        /// </summary>
        public Thickness FramePositionMargin
        {
            get
            {
                if( FramePositionMarker != null && GaitProfileChartCtrl != null && FramePositionMarker.ActualWidth > 0 )
                {
                    // Centres the marker on the data position by removing the chart's left inset
                    // (margin, y-legend and border) from half the marker width.
                    double l = FramePositionMarker.ActualWidth / 2
                                - ( GaitProfileChartCtrl.Margin + GaitProfileChartCtrl.YLegendWidth + GaitProfileChartCtrl.BorderWith );
                    double r = FramePositionMarker.ActualWidth / 2
                                - ( GaitProfileChartCtrl.Margin + GaitProfileChartCtrl.YLegendWidth + GaitProfileChartCtrl.BorderWith );

                    return new Thickness( -l, -25, -r, -40 );
                }

                // Default used before the marker has been measured.
                return new Thickness( -16, -25, 0, -40 );
            }
        }

        /// <summary>
        /// Gets / sets chart margins.
        /// </summary>
        public Thickness GaitProfileChartMargin
        {
            get
            {
                return m_GaitProfileChartMargin;
            }

            set
            {
                m_GaitProfileChartMargin = value;
                NotifyPropertyChanged( nameof( GaitProfileChartMargin ) );
                NotifyPropertyChanged( nameof( FramePositionMargin ) ); // Implicit notification.
                NotifyPropertyChanged( nameof( PreviewChartMargin ) ); // Implicit notification.
            }
        }

        /// <summary>
        /// Gets chart preview area margin.
        /// </summary>
        public Thickness PreviewChartMargin
        {
            get
            {
                double l = GaitProfileChartMargin.Left;
                double r = GaitProfileChartMargin.Right;
                if( FramePositionMarker != null && GaitProfileChartCtrl != null && FramePositionMarker.ActualWidth > 0 )
                {
                    // Lines the preview up with the main chart's plot area by removing the play
                    // button column and adding the main chart's left inset.
                    l = l-PlayButtonColumn.ActualWidth + (GaitProfileChartCtrl.Margin +
                                 GaitProfileChartCtrl.YLegendWidth +
                                 GaitProfileChartCtrl.BorderWith);
                    r = GaitProfileChartMargin.Right;
                }

                return new Thickness( l - 2 /* Workaround marker symbol is 4 points wide*/, 0, r, 0 );
            }
        }

        #region Chart content update management
        /// <summary>
        /// Property, that should be used to set <see cref="m_StartChartIndex"/>.
        /// This property will care about triggering update of chart content.
        /// </summary>
        protected int StartChartIndex
        {
            get
            {
                return m_StartChartIndex;
            }

            set
            {
                int oldVal = m_StartChartIndex;
                m_StartChartIndex = value;
                // Only a real change flags a redraw. Setting the same value leaves
                // m_bMustUpdateContent untouched.
                if( oldVal != m_StartChartIndex )
                {
                    m_bMustUpdateContent = true;
                }
            }
        }

        /// <summary>
        /// Property, that should be used to set <see cref="m_EndChartIndex"/>.
        /// This property will care about triggering update of chart content.
        /// </summary>
        protected int EndChartIndex
        {
            get
            {
                return m_EndChartIndex;
            }

            set
            {
                int oldVal = m_EndChartIndex;
                m_EndChartIndex = value;
                if( oldVal != m_EndChartIndex )
                {
                    m_bMustUpdateContent = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Evaluates DataChart item index optimal for current page's display.
        /// </summary>
        /// <param name="frameIndex">Index of a frame to be shown on the page.</param>
        /// <returns>DataChart item index optimal for current page's display.</returns>
        private int CalcChartPageAndIndexByFrameIndex(int frameIndex)
        {
            m_ChartPage = CalcChartPageByFrameIndex( frameIndex );
            // This is the offset of the frame inside its page. Example: frame 1250 with 500 items
            // per page gives item 250.
            m_ChartItemIndex = frameIndex - ( m_ChartPage
                                             *
                                             m_ChartItemsSize );

            return m_ChartItemIndex;
        }
        #region Gait Profile Methods
        /// <summary>
        /// Calculates range of discrete index in <see cref="CurrentDataRecord"/> to be displayed with view modes "scope" or "strip".
        /// </summary>
        /// <param name="frameIndex">Index of a record to be shown on the page.</param>
        /// <returns>Range of discrete index in <see cref="CurrentDataRecord"/> to be displayed with view modes "scope" or "strip"</returns>
        private int CalcStartEndAndCurrentChartIndexByFrameIndex(int frameIndex)
        {
            // Sets m_ChartPage as a side effect. The branches below rely on it.
            CalcChartPageByFrameIndex( frameIndex );
            int halfTimeAxisWindowRange = m_ChartItemsSize / 2;

            // Near the start the window is pinned to the first page, and the frame moves within
            // it.
            if( frameIndex < ( halfTimeAxisWindowRange ) )
            {
                StartChartIndex = 0;
                EndChartIndex = m_ChartItemsSize;
                m_ChartItemIndex = frameIndex - ( m_ChartPage
                                                 *
                                                 m_ChartItemsSize );
            }
            else if( frameIndex > ( CurrentDataRecord.FrameCount - 1 - ( m_ChartItemsSize / 2 ) ) )
            {
                m_ChartItemIndex = ( frameIndex - ( m_ChartPage
                                                   *
                                                   m_ChartItemsSize ) ) + m_LastPageItemOffset;

                StartChartIndex = CurrentDataRecord.FrameCount - m_ChartItemsSize;
                EndChartIndex = ( ( m_ChartPage
                                   + 1 )
                                  *
                                  m_ChartItemsSize );
            }
            else
            {
                // In the middle the window scrolls so the current frame stays centred. Example:
                // 500 items, frame 800 gives the window 550..801 with the item at 250.
                m_ChartItemIndex = halfTimeAxisWindowRange;
                StartChartIndex = frameIndex - halfTimeAxisWindowRange;
                EndChartIndex = frameIndex + ( halfTimeAxisWindowRange
                                               +
                                               1 );
            }

            return m_ChartItemIndex;
        }

        /// <summary>
        /// Updates the content of VisuPress.PlantaPress.Measurement page in the show mode SCOPE.
        /// Invokes redraw of Gait Profile for the given frame index.
        /// </summary>
        /// <param name="frameIndex">Index of frame, that should be drawn.</param>
        private async System.Threading.Tasks.Task<bool> UpdateChart_ScopeMode(int frameIndex)
        {
            try
            {
                //////////////////////////////////////////////////////////////////////////
                // Are we switching data chart pages -
                // then render border flank sections pages as well for smooth transition
                //////////////////////////////////////////////////////////////////////////
                bool bPageTrans = false;
                // Wrapping back to frame 0 from a later page also counts as a page transition.
                if( frameIndex == 0 && m_ChartPage > 0 )
                {
                    bPageTrans = true;
                }

                //////////////////////////////////////////////////////////////////////////
                // Calc chart page and chart item index for the frameIndex
                // to switch to the page and render its data for the requested frame.
                //////////////////////////////////////////////////////////////////////////

                GetMaxChartFrameIndex();
                CalcChartPageAndIndexByFrameIndex( frameIndex );
                // On the first item of a later page the data is loaded starting at the frame
                // itself. Otherwise the range of the current page is loaded.
                if( ( ( m_ChartItemIndex == 0 )
                      &&
                      ( m_ChartPage > 0 ) )
                    ||
                    bPageTrans )
                {
                    for( int nStreamIdx = 0; nStreamIdx < ConnectionManager.Connection.Clients.ConnectionCount; nStreamIdx++ )
                    {
                        int nStreamVisIdx = 0;

                        int chartItemIndex = (int)CurrentDeviceSetInfo.GetHorizontalPosition( nStreamIdx );

                        int beginIdx = frameIndex;
                        int endIdx = frameIndex + m_ChartItemsSize;

                        GaitProfileChartCtrl.SetChartDataValues( chartItemIndex,
                                                                 GetGaitProfileData( nStreamIdx, nStreamVisIdx, beginIdx, endIdx ), beginIdx, endIdx
                        );
                    }
                }
                else
                {
                    int beginIdx = m_ChartPage * m_ChartItemsSize;
                    int endIdx = beginIdx + m_ChartItemsSize;

                    for( int nStreamIdx = 0; nStreamIdx < ConnectionManager.Connection.Clients.ConnectionCount; nStreamIdx++ )
                    {
                        int nStreamVisIdx = 0;
                        int chartItemIndex = (int)CurrentDeviceSetInfo.GetHorizontalPosition( nStreamIdx );
                        GaitProfileChartCtrl.SetChartDataValues( chartItemIndex,
                                                                 GetGaitProfileData( nStreamIdx, nStreamVisIdx, beginIdx,
                                                                                     endIdx ), beginIdx, endIdx );
                    }
                }
                if( ChartPreviewCtrl != null )
                {
                    // The preview highlights the whole current page. The end is inclusive, unlike
                    // the data range.
                    int previewStartIndex   = ( m_ChartPage * m_ChartItemsSize);
                    int previewEndIndex     = ( m_ChartPage * m_ChartItemsSize) + m_ChartItemsSize-1;

                    ChartPreviewCtrl.SetCurrentDataIndex( frameIndex, previewStartIndex, previewEndIndex );
                }


                //////////////////////////////////////////////////////////////////////////
                // Update x-axis labels.
                //////////////////////////////////////////////////////////////////////////

                int leftoverHalfWindow = m_ChartItemsSize / 2;
                // Axis labels show absolute frame numbers of the current page: start, middle and
                // last.
                int currentChartBase = m_ChartItemsSize * m_ChartPage;

                string strAxisXLabel_Min = (currentChartBase).ToString();
                string strAxisXLabel_Mid = (currentChartBase + leftoverHalfWindow).ToString();
                string
                    strAxisXLabel_Max = (currentChartBase + m_ChartItemsSize-1).ToString();


                // Labels are set only once the legend has a size, because the control cannot place
                // them before layout.
                if( GaitProfileChartCtrl != null && GaitProfileChartCtrl.XLegendHeight > 0 && GaitProfileChartCtrl.XLegendWidth > 0 )
                {
                    await CurrentAppDispatcher.InvokeAsync( new Action( () =>
                    {
                        GaitProfileChartCtrl.SetXAxisLabels( strAxisXLabel_Min, strAxisXLabel_Mid, strAxisXLabel_Max );
                        NotifyPropertyChanged( nameof( FramePositionMargin ) ); // Implicit notification.
                        NotifyPropertyChanged( nameof( PreviewChartMargin ) ); // Implicit notification.
                    }
                    ),
                             System.Windows.Threading.DispatcherPriority.DataBind );
                }
            }
            catch( Exception e )
            {
                // Errors are only logged. The method still returns true.
                await Logger.LogExceptionAsync( @"UpdateChart_ScopeMode() failed unexpected!", e );
            }
            return  true;
        }

        /// <summary>
        /// Updates the content of VisuPress.PlantaPress.Measurement page in the show mode STRIP.
        /// Invokes redraw of Gait Profile for the given frame index.
        /// </summary>
        /// <param name="frameIndex">Index of frame, that should be drawn.</param>
        private async System.Threading.Tasks.Task<bool> UpdateChart_StripMode(int frameIndex)
        {
            GetMaxChartFrameIndex();

            CalcStartEndAndCurrentChartIndexByFrameIndex( frameIndex );

            {
                for( int nStreamIdx = 0; nStreamIdx < ConnectionManager.Connection.Clients.ConnectionCount; nStreamIdx++ )
                {
                    int nStreamVisIdx = 0;
                    int chartItemIndex = (int)CurrentDeviceSetInfo.GetHorizontalPosition( nStreamIdx );
                    GaitProfileChartCtrl.SetChartDataValues( chartItemIndex,
                                                             GetGaitProfileData( nStreamIdx, nStreamVisIdx, StartChartIndex,
                                                                                 EndChartIndex ), StartChartIndex, EndChartIndex );
                }

                if( ChartPreviewCtrl != null )
                {
                    ChartPreviewCtrl.SetCurrentDataIndex( frameIndex, StartChartIndex, EndChartIndex );
                }

            }

            //////////////////////////////////////////////////////////////////////////
            // Update x-axis labels.
            //////////////////////////////////////////////////////////////////////////

            if( GaitProfileChartCtrl != null && GaitProfileChartCtrl.XLegendHeight > 0 && GaitProfileChartCtrl.XLegendWidth > 0 )
            {
                int m_FrameTimeAxisHalfWindowRange = m_ChartItemsSize / 2;

                string strAxisXLabel_Min = StartChartIndex.ToString();
                string strAxisXLabel_Mid = ( StartChartIndex
                                             +
                                             m_FrameTimeAxisHalfWindowRange ).ToString();
                string strAxisXLabel_Max = EndChartIndex.ToString();

                await CurrentAppDispatcher.InvokeAsync( new Action( () =>
                {
                    GaitProfileChartCtrl.SetXAxisLabels( strAxisXLabel_Min, strAxisXLabel_Mid, strAxisXLabel_Max );
                    NotifyPropertyChanged( nameof( FramePositionMargin ) ); // Implicit notification.
                    NotifyPropertyChanged( nameof( PreviewChartMargin ) ); // Implicit notification.
                }
                ),
                                                          System.Windows.Threading.DispatcherPriority.DataBind );
            }
            return true;
        }

        /// <summary>
        /// Updates the content of VisuPress.PlantaPress.Measurement page in the show mode COMPLETE.
        /// Invokes redraw of Gait Profile for the given frame index.
        /// </summary>
        /// <param name="frameIndex">Index of frame, that should be rendered.</param>
        private async System.Threading.Tasks.Task<bool> UpdateChart_CompleteMode(int frameIndex)
        {
            // Complete mode is Scope mode with one page covering all frames.
            m_ChartItemsSize = CurrentDataRecord.FrameCount;
            return await UpdateChart_ScopeMode( frameIndex );
        }

        /// <summary>
        /// Checks, if content update of Gait Profile is required and forces update.
        /// </summary>
        protected void CheckUpdateContent()
        {
            if( m_bMustUpdateContent )
            {
                GaitProfileChartCtrl.UpdateContent();
            }

            // The flag is cleared in every case, so a change is rendered at most once.
            m_bMustUpdateContent = false;
        }

        /// <summary>
        /// Evaluates, sets and returns data array index of current frame or gait profile.
        /// </summary>
        /// <param name="frameIndex">Index of frame, which ar shall be drae currently.</param>
        /// <returns>Index of current frame in data array.</returns>
        private int CalcChartPageByFrameIndex(int frameIndex)
        {
            // Integer division gives the zero-based page. m_ChartItemsSize must be non-zero, which
            // fails for an empty record. Example: frame 1250 with 500 items per page is page 2.
            m_ChartPage = frameIndex / m_ChartItemsSize;
            return m_ChartPage;
        }

        /// <summary>
        /// Gets the data array index of the current last frame in the currently displayed / shown progress in Gait Profile,
        /// which is the data array index of the data value to be show currently in Gait Profile.
        /// In headings/framePosToValue:
        /// Gets the current frame in the display.
        /// </summary>
        /// <returns>Data array index of the current frame in display.</returns>
        private int GetMaxChartFrameIndex()
        {
            // Returns the smaller of the last frame index and the last item index on a page. It
            // assumes FrameCount > 0.
            int biggest = (CurrentDataRecord.FrameCount - 1 );
            int upperBoundMax = m_ChartItemsSize - 1;
            if( biggest <= upperBoundMax )
            {
                upperBoundMax = biggest;
            }

            return upperBoundMax;
        }

        /// <summary>
        /// Calculates the largest chart item size, that will be displayed simultaneously.
        /// </summary>
        /// <param name="nativeChartItemsSize"><see cref="CurrentDataRecord"/> data items to be displayed simultaneously with no adjustment.</param>
        /// <returns>Chart item size for chart view, that might be larger than viewable GaitProfile Canvas size.</returns>
        private int CalcIdealChartItemsSize(int nativeChartItemsSize)
        {
            switch( UpdateMode )
            {
                case ChartUpdateMode.Complete:
                    {
                        // In Complete mode one page holds the whole record, so page and item index
                        // match the frame index.
                        m_ChartItemsSize = CurrentDataRecord.FrameCount;
                        m_LastPageItemOffset = 0;
                    }
                    break;
                case ChartUpdateMode.Scope:
                case ChartUpdateMode.Strip:
                default:
                    {
                        m_ChartItemsSize = nativeChartItemsSize;
                        if( CurrentDataRecord.FrameCount < nativeChartItemsSize ) // Not enough data to fill up the x-axis timeline window.
                        {
                            m_ChartItemsSize = CurrentDataRecord.FrameCount;
                            m_LastPageItemOffset = 0;
                        }
                        else
                        {
                            // When FrameCount equals nativeChartItemsSize, neither branch runs.
                            // m_ChartItemsSize stays native and m_LastPageItemOffset keeps its
                            // previous value.
                            if( CurrentDataRecord.FrameCount > nativeChartItemsSize ) // At least enough data to fill up the x-axis timeline window.
                            {
                                // This is the ceiling of FrameCount / nativeChartItemsSize, so
                                // that no page holds more items than the canvas has pixels.
                                int minPages = CurrentDataRecord.FrameCount / nativeChartItemsSize;
                                if( ( CurrentDataRecord.FrameCount % nativeChartItemsSize ) > 0 )
                                {
                                    minPages++;
                                }

                                // Spread the frames evenly over the minimum number of pages,
                                // rounding up. Example: 1000 frames and 744 pixels give 2 pages of
                                // 500 items each.
                                m_ChartItemsSize = CurrentDataRecord.FrameCount / minPages;
                                if( ( CurrentDataRecord.FrameCount % minPages ) > 0 )
                                {
                                    m_ChartItemsSize++;
                                }

                                // This is the number of padding slots on the last page. Example:
                                // 1001 frames on 2 pages give 501 items per page, so the offset is
                                // 2*501-1001 = 1. In Strip mode it shifts the item index near the
                                // end of the record.
                                m_LastPageItemOffset = ( ( minPages
                                                          *
                                                          m_ChartItemsSize )
                                                        - CurrentDataRecord.FrameCount );
                            }
                        }
                    }
                    break;
            }
            // Resetting the window through the properties flags a content update when the bounds
            // changed.
            StartChartIndex = 0;
            EndChartIndex = m_ChartItemsSize;
            return m_ChartItemsSize;
        }
        #endregion

        #region Frame position methods
        /// <summary>
        /// Called by event raised when frame position marker (<see cref="FramePositionMarker"/>) was loaded.
        /// </summary>
        /// <param name="sender"><see cref="FramePositionMarker"/> object that raised the event.</param>
        /// <param name="e">Parameter not used.</param>
        private void FramePositionMarker_Loaded( object sender, RoutedEventArgs e )
        {
            // Syncs the pending frame with the current one before the first marker placement.
            m_NewCurrentFrame = m_CurrentFrame;
            NotifyPropertyChanged( nameof( FramePositionMargin ) ); // Implicit notification.
            NotifyPropertyChanged( nameof( PreviewChartMargin ) ); // Implicit notification.

            SetFramePositionMarker( m_NewCurrentFrame );
        }


        /// <summary>
        /// Called by event raised when frame position control was loaded.
        /// Hooks the mouse events of <see cref="MouseReceiverRectangle"/> to the Gait Profile handlers.
        /// </summary>
        /// <param name="sender">Object that raised the event.</param>
        /// <param name="e">Parameter not used.</param>
        private void FramePosition_Loaded( object sender, RoutedEventArgs e )
        {
            Rectangle rect = MouseReceiverRectangle;
            // Unsubscribing first stops duplicate handlers when Loaded fires again, such as after
            // the page is re-shown.
            rect.MouseEnter -= GaitProfile_MouseEntered;
            rect.MouseLeave -= GaitProfile_MouseLeave;
            rect.PreviewMouseLeftButtonDown -= GaitProfile_MouseLeftButtonDown;
            rect.PreviewMouseLeftButtonUp -= GaitProfile_MouseLeftButtonUp;
            rect.PreviewMouseMove -= GaitProfile_MouseMove;

            rect.MouseEnter += GaitProfile_MouseEntered;
            rect.MouseLeave += GaitProfile_MouseLeave;
            rect.PreviewMouseLeftButtonDown += GaitProfile_MouseLeftButtonDown;
            rect.PreviewMouseLeftButtonUp += GaitProfile_MouseLeftButtonUp;
            rect.PreviewMouseMove += GaitProfile_MouseMove;
        }

        /// <summary>
        /// Gets / sets the exact slider position in length unit.
        /// <see cref="m_FramePositionSliderXValue"/>.
        /// </summary>
        public double FramePositionSliderXValue
        {
            get
            {
                return m_FramePositionSliderXValue;
            }

            set
            {
                // The stored position is truncated to whole units. A sub-unit move does not raise
                // a change notification.
                if( m_FramePositionSliderXValue == ( int )value )
                {
                    return;
                }

                m_FramePositionSliderXValue = ( int )value;
                NotifyPropertyChanged( nameof( FramePositionSliderXValue ) );
            }
        }
        #endregion

        /// <summary>
        /// Called by event raised when Gait Profile (<see cref="GaitProfileCanvas"/>) was loaded.
        /// </summary>
        /// <param name="sender"><see cref="GaitProfileCanvas"/> object that raised the event.</param>
        /// <param name="e">Parameter not used.</param>
        private void GaitProfileCanvas_Loaded( object sender, RoutedEventArgs e )
        {
            if( GaitProfileCanvas != null )
            {
                GaitProfileChartCtrl.StartRender();
            }
        }

        /// <summary>
        /// Called by event raised when Gait Profile canvas (<see cref="GaitProfileCanvas"/>) size changed.
        /// Initializes the chart after its first rendering and updates dependent margins.
        /// </summary>
        /// <param name="sender"><see cref="GaitProfileCanvas"/> object that raised the event.</param>
        /// <param name="e">Provides  information about size changing event.</param>
        private async void GaitProfileCanvas_SizeChanged( object sender, SizeChangedEventArgs e )
        {
            FrameworkElement visual;
            // Initialisation runs only on the first transition from zero height to a real height,
            // which is when ActualWidth becomes usable.
            if( e.PreviousSize.Height == 0 ) // Initialize Chart at beginning...
            {
                if( e.NewSize.Height > 0 ) // Initialize Chart for the Gait Profile after its first rendering!
                {
                    visual = ( FrameworkElement )sender;
                    if( visual.Equals( GaitProfileCanvas ) )
                    {

                        if( CurrentDataRecord != null )
                        {
                            InitializeGaitProfileChart( 0, CurrentDataRecord.FrameCount);
                        }


                        // Awaited after the chart is set up, so the reset draws into a chart of
                        // the right size.
                        await ResetPlayerToStart( true );

                        if( GaitProfileChartCtrl.IsRendering == false )
                        {
                            GaitProfileChartCtrl.StartRender();
                        }
                    }

                    SetFramePositionMarker( m_CurrentFrame );
                }
            }

            // Margins depend on the measured sizes, so they are refreshed on every resize.
            NotifyPropertyChanged( nameof( FramePositionMargin ) ); // Implicit notification.
            NotifyPropertyChanged( nameof( PreviewChartMargin ) ); // Implicit notification.
        }
        #region GaitProfile Events
        /// <summary>
        /// Called by event raised when Gait Profile (<see cref="GaitProfileCanvas"/>) was entered by the mouse pointer.
        /// </summary>
        /// <param name="sender"><see cref="GaitProfileCanvas"/> object that raised the event.</param>
        /// <param name="e">Provides data for the event.</param>
        private void GaitProfile_MouseEntered( object sender, MouseEventArgs e )
        {
            // A disabled canvas ignores all pointer input. The same guard is used in every handler
            // below.
            if( GaitProfileCanvas.IsEnabled == false )
            {
                return;
            }

            GaitProfileChartCtrl.OnPointerEntered( sender, e );
        }

        /// <summary>
        /// Called by event raised when Gait Profile (<see cref="GaitProfileCanvas"/>) was left by the mouse pointer.
        /// </summary>
        /// <param name="sender"><see cref="GaitProfileCanvas"/> object that raised the event.</param>
        /// <param name="e">Provides data for the event.</param>
        private void GaitProfile_MouseLeave( object sender, MouseEventArgs e )
        {
            if( GaitProfileCanvas.IsEnabled == false )
            {
                return;
            }

            GaitProfileChartCtrl.OnPointerExited( sender, e );
        }

        /// <summary>
        /// Called by event raised when Gait Profile (<see cref="GaitProfileCanvas"/>) mouse button was pressed when pointer was over Gait Profile.
        /// </summary>
        /// <param name="sender"><see cref="GaitProfileCanvas"/> object that raised the event.</param>
        /// <param name="e">Provides data for the event.</param>
        private async void GaitProfile_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            if( GaitProfileCanvas.IsEnabled == false )
            {
                return;
            }

            GaitProfileChartCtrl.OnPointerPressed( sender, e );
            ChartPreviewCtrl.OnPointerPressed( sender, e );

            // Clicking while playback runs pauses it first, so the chosen frame is not overwritten
            // by the player.
            if( ShallPlayingData == true )
            {
                Pause_PlayView();
            }
            Point mousePointer = e.GetPosition( GaitProfileCanvas );
            // The clicked pixel is turned into a frame index, and the chart jumps to it.
            await SetCurrentFrameAsync( FramePosToValue( mousePointer, false ), false );
        }

        /// <summary>
        /// Called by event raised when Gait Profile (<see cref="GaitProfileCanvas"/>) mouse button was released while pointer was over Gait Profile.
        /// </summary>
        /// <param name="sender"><see cref="GaitProfileCanvas"/> object that raised the event.</param>
        /// <param name="e">Provides data for the event.</param>
        private void GaitProfile_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
            if( GaitProfileCanvas.IsEnabled == false )
            {
                return;
            }

            GaitProfileChartCtrl.OnPointerReleased( sender, e );
        }

        /// <summary>
        /// Called by event raised when Gait Profile (<see cref="GaitProfileCanvas"/>) was moved while mouse button was pressed while pointer was over Gait Profile.
        /// </summary>
        /// <param name="sender"><see cref="GaitProfileCanvas"/> object that raised the event.</param>
        /// <param name="e">Provides data for the event.</param>
        private async void GaitProfile_MouseMove( object sender, MouseEventArgs e )
        {
            if( GaitProfileCanvas.IsEnabled == false )
            {
                return;
            }
            GaitProfileChartCtrl.OnPointerMove( sender, e );

            // The frame follows the pointer only while the chart reports a drag.
            if( GaitProfileChartCtrl.IsDragging == true )
            {
                Point mousePoint = e.GetPosition( GaitProfileCanvas );
                await SetCurrentFrameAsync( FramePosToValue( mousePoint, false ), false );
            }
            else
            {
                // Without a drag, a synthetic left-button release is sent so the chart leaves any
                // pressed state, for example when the button was released outside the rectangle.
                MouseButtonEventArgs released = new MouseButtonEventArgs( e.MouseDevice, e.Timestamp, MouseButton.Left );
                GaitProfileChartCtrl.OnPointerReleased( sender, released );
            }
        }
        #endregion
    }
    #endregion
}
