/*
 * Drives the gait-profile chart, its preview strip and the frame position marker of the seat mat
 * measurement page. Mouse input on the chart or the preview becomes a frame index through
 * FramePosToValue and is passed to SetCurrentFrameAsync. SetFramePositionMarker picks complete,
 * scope (paged) or strip (sliding window) mode, loads the matching slice of tared or raw
 * per-stream values through GetGaitProfileData, and then moves the marker. The paging methods
 * share m_ChartItemsSize, m_ChartPage, m_ChartItemIndex and m_LastPageItemOffset, and
 * m_ChartItemsSize must be set (for example by CalcIdealChartItemsSize) before any page
 * calculation, because each one divides by it. The margin properties keep the marker and the
 * preview aligned with the chart's plot area.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using VisuPress.Logging;

using Helpers;
using MasterDataComponents;
using VisuPressPlugins;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppPage;
using Helpers.Extensions;	// AsExactTimestampString
using Direct2D;
using Direct2D.Controls.Charts;


namespace VisuPress.SeatMat
{
	#region Measurement

	/// <summary>
	/// Interaction logic for Measurement.xaml
	/// </summary>
	public partial class Measurement : SeatMatPageBase, ISupportDataVisualizationPlugin, ISupportDataVisualization2Plugin, ISupportGeneralStatisticDataPlugin, ISupportGeneralStatisticData2Plugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
	{
		/// <summary>
		/// Copies part of one stream's value line, either tared or raw depending on ShowTara. The
		/// result is an empty array when a stream or visualization index is out of range or its
		/// array is missing, and null when the copy throws.
		/// </summary>
		private float[] GetGaitProfileData(int streamIdx, int streamVisIdx, int idxStart, int idxEnd)
		{
			float[] arrData = new float[0];

			if (ShowTara == true)
			{
				if ((m_arrClientFrameGaitProfileTaredValuesLine == null) ||
				(streamIdx < 0) || (streamIdx >= m_arrClientFrameGaitProfileTaredValuesLine.Length) ||
				(m_arrClientFrameGaitProfileTaredValuesLine[streamIdx] == null) ||
				(streamVisIdx < 0) || (streamVisIdx >= m_arrClientFrameGaitProfileTaredValuesLine[streamIdx].Length))
				{
					return arrData;
				}
				try
				{
					// Only the end index is clamped. For example, with a line of length 100,
					// idxStart 90 and idxEnd 120, idxEnd becomes 99, the count is 9, and elements
					// 90 to 98 are copied.
					if (idxEnd >= m_arrClientFrameGaitProfileTaredValuesLine[streamIdx][streamVisIdx].Length)
					{
						idxEnd = m_arrClientFrameGaitProfileTaredValuesLine[streamIdx][streamVisIdx].Length - 1;
					}
					// Math.Abs keeps the count positive when the indices are reversed. The copy
					// still starts at idxStart, so a start beyond the line makes BlockCopy throw,
					// and the catch returns null.
					int iCount = Math.Abs(idxEnd - idxStart);
					arrData = new float[iCount];
					Buffer.BlockCopy(m_arrClientFrameGaitProfileTaredValuesLine[streamIdx][streamVisIdx], idxStart * sizeof(float), arrData, 0, iCount * sizeof(float));
				}
				catch (Exception ex)
				{
					Logger.LogException("Error: GetGaitProfileData(...) failed!", ex);
					return null;
				}
			}
			else
			{
				if ((m_arrClientFrameGaitProfileRawValuesLine == null) ||
				(streamIdx < 0) || (streamIdx >= m_arrClientFrameGaitProfileRawValuesLine.Length) ||
				(m_arrClientFrameGaitProfileRawValuesLine[streamIdx] == null) ||
				(streamVisIdx < 0) || (streamVisIdx >= m_arrClientFrameGaitProfileRawValuesLine[streamIdx].Length))
				{
					return arrData;
				}
				try
				{
					// Same clamping and copy as the tared branch, applied to the raw line.
					if (idxEnd >= m_arrClientFrameGaitProfileRawValuesLine[streamIdx][streamVisIdx].Length)
					{
						idxEnd = m_arrClientFrameGaitProfileRawValuesLine[streamIdx][streamVisIdx].Length - 1;
					}
					int iCount = Math.Abs(idxEnd - idxStart);
					arrData = new float[iCount];
					Buffer.BlockCopy(m_arrClientFrameGaitProfileRawValuesLine[streamIdx][streamVisIdx], idxStart * sizeof(float), arrData, 0, iCount * sizeof(float));
				}
				catch (Exception ex)
				{
					Logger.LogException("Error: GetGaitProfileData(...) failed!", ex);
					return null;
				}
			}
			return arrData;
		}

		/// <summary>
		/// Starts rendering the chart control once the canvas exists in the loaded visual tree.
		/// </summary>
		private void GaitProfileCanvas_Loaded(object sender, RoutedEventArgs e)
		{
			if (GaitProfileCanvas != null)
			{
				GaitProfileChartCtrl.StartRender();
			}
		}

		/// <summary>
		/// Syncs the pending frame with the current one, and re-evaluates both margins now that the
		/// marker has a width. It then redraws the marker without awaiting the result.
		/// </summary>
		private void FramePositionMarker_Loaded(object sender, RoutedEventArgs e)
		{
			m_NewCurrentFrame = m_CurrentFrame;
			NotifyPropertyChanged(nameof(FramePositionMargin));
			NotifyPropertyChanged(nameof(PreviewChartMargin));
			SetFramePositionMarker(m_NewCurrentFrame);
		}

		/// <summary>
		/// Removing each handler before adding it keeps a single subscription even if Loaded fires
		/// more than once. Delegate equality matches the same target and method, so the removal
		/// works on freshly created delegates.
		/// </summary>
		private void FramePosition_Loaded(object sender, RoutedEventArgs e)
		{
			MouseReceiverRectangle.MouseEnter -= new MouseEventHandler(GaitProfile_MouseEntered);
			MouseReceiverRectangle.MouseLeave -= new MouseEventHandler(GaitProfile_MouseLeave);
			MouseReceiverRectangle.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(GaitProfile_MouseLeftButtonDown);
			MouseReceiverRectangle.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(GaitProfile_MouseLeftButtonUp);
			MouseReceiverRectangle.PreviewMouseMove -= new MouseEventHandler(GaitProfile_MouseMove);
			MouseReceiverRectangle.MouseEnter += new MouseEventHandler(GaitProfile_MouseEntered);
			MouseReceiverRectangle.MouseLeave += new MouseEventHandler(GaitProfile_MouseLeave);
			MouseReceiverRectangle.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(GaitProfile_MouseLeftButtonDown);
			MouseReceiverRectangle.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(GaitProfile_MouseLeftButtonUp);
			MouseReceiverRectangle.PreviewMouseMove += new MouseEventHandler(GaitProfile_MouseMove);
		}

		/// <summary>
		/// Only a change from zero height to a positive height counts as a (re)load. This happens
		/// on first layout or after the chart was collapsed. In that case the chart is rebuilt over
		/// all frames, the player is reset and rendering is restarted. The margins are re-notified
		/// on every size change.
		/// </summary>
		private async void GaitProfileCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (e.PreviousSize.Height == 0)
			{
				if (e.NewSize.Height > 0)
				{
					if (sender.Equals(GaitProfileCanvas))
					{
						// Da wurde das Plot Control neu geladen.
						if (CurrentDataRecord != null)
						{
							InitializeGaitProfileChart(0, CurrentDataRecord.FrameCount);
						}
						await ResetPlayerToStart(true);

						if (GaitProfileChartCtrl.IsRendering == false)
						{
							GaitProfileChartCtrl.StartRender();
						}
					}
					// Das PlayButton Control wird hier nicht verändert.
					SetFramePositionMarker(m_CurrentFrame);
				}
			}
			NotifyPropertyChanged(nameof(FramePositionMargin));
			NotifyPropertyChanged(nameof(PreviewChartMargin));
		}

		private void GaitProfile_MouseEntered(object sender, MouseEventArgs e)
		{
			if (GaitProfileCanvas.IsEnabled == false) { return; }
			GaitProfileChartCtrl.OnPointerEntered(sender, e);
		}

		private void GaitProfile_MouseLeave(object sender, MouseEventArgs e)
		{
			if (GaitProfileCanvas.IsEnabled == false) { return; }
			GaitProfileChartCtrl.OnPointerExited(sender, e);
		}
		/// <summary>
		/// Forwards the press to both chart controls. It pauses playback, then jumps to the frame
		/// under the pointer.
		/// </summary>
		private async void GaitProfile_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (GaitProfileCanvas.IsEnabled == false) { return; }

			GaitProfileChartCtrl.OnPointerPressed(sender, e);
			ChartPreviewCtrl.OnPointerPressed(sender, e);

			if (ShallPlayingData == true)
			{
				Pause_PlayView();
			}
			Point pos = e.GetPosition(GaitProfileCanvas);
			await SetCurrentFrameAsync(FramePosToValue(pos));
		}
		private void GaitProfile_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (GaitProfileCanvas.IsEnabled == false) { return; }
			GaitProfileChartCtrl.OnPointerReleased(sender, e);
			Point pos = e.GetPosition(GaitProfileCanvas);

		}
		/// <summary>
		/// While the chart control reports a drag, each move scrubs to the frame under the pointer.
		/// </summary>
		private async void GaitProfile_MouseMove(object sender, MouseEventArgs e)
		{
			if (GaitProfileCanvas.IsEnabled == false) { return; }
			GaitProfileChartCtrl.OnPointerMove(sender, e);

			if (GaitProfileChartCtrl.IsDragging == true)
			{
				System.Windows.Point pos = e.GetPosition(GaitProfileCanvas);
				await SetCurrentFrameAsync(FramePosToValue(pos));
			}
			else
			{
				// When no drag is active, every move forwards a left-button release built from
				// this move's device and timestamp. This way the chart control gets a release
				// whenever it reports no drag.
				GaitProfileChartCtrl.OnPointerReleased(sender, new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left));
				Point pos = e.GetPosition(GaitProfileCanvas);
			}
		}

		/// <summary>
		/// Sets the number of x-items that one chart page holds and the padding of the last page.
		/// It also resets the visible range to the first page, and these setters flag a content
		/// update if the range changed.
		/// </summary>
		private int CalcIdealChartItemsSize(int nativeChartItemsSize)
		{
			m_ChartItemsSize = nativeChartItemsSize;
			switch (UpdateMode)
			{
				case ChartUpdateMode.CompleteMode:
					{
						m_ChartItemsSize = CurrentDataRecord.FrameCount;
						m_LastPageItemOffset = 0;
					}
					break;

				case ChartUpdateMode.StripMode:
				case ChartUpdateMode.ScopeMode:
				// Strip, scope and unknown modes share this sizing. When FrameCount equals
				// nativeChartItemsSize, neither inner branch runs, so the size stays native and
				// m_LastPageItemOffset keeps its previous value.
				default:
					{
						// Determining the ideal size of all chart collections.
						// The WPF chartcontrols can handle max. 2000 x-items for the chart collections.
						// etc. Collection1, Collection2 ... Collection6, ... Collection ... , 
						// Each x-items array have to got the same size.
						// So the ItemSize, calculatet for all, have to be the ideal ItemsSize.
						if (CurrentDataRecord.FrameCount < nativeChartItemsSize)
						{
							m_ChartItemsSize = CurrentDataRecord.FrameCount;
							m_LastPageItemOffset = 0;
						}
						else
						{
							if (CurrentDataRecord.FrameCount > nativeChartItemsSize)
							{
								// Den Faktor der auf die Gesamtmenge zu multiplizieren ist, damit nicht mehr als
								// NativeItemCount - Elemente erzeugt werden müssen.
								int lDivider = CurrentDataRecord.FrameCount / nativeChartItemsSize;
								if ((CurrentDataRecord.FrameCount % nativeChartItemsSize) > 0)
								{
									lDivider++;
								}
								m_ChartItemsSize = CurrentDataRecord.FrameCount / lDivider;
								if ((CurrentDataRecord.FrameCount % lDivider) > 0)
								{
									m_ChartItemsSize++;
								}
								m_LastPageItemOffset = (lDivider * m_ChartItemsSize) - CurrentDataRecord.FrameCount;
							}
						}
					}
					break;
			}
			StartChartIndex = 0;
			EndChartIndex = m_ChartItemsSize;
			return m_ChartItemsSize;
		}

		/// <summary>
		/// Integer division. With 1501 items per page, frame 3100 is on page 2. A zero
		/// m_ChartItemsSize would throw DivideByZeroException.
		/// </summary>
		private int CalcChartPageByFrameIndex(int frameIndex)
		{
			m_ChartPage = frameIndex / m_ChartItemsSize;
			return m_ChartPage;
		}

		/// <summary>
		/// Also updates m_ChartPage as a side effect. For frame 3100 and page size 1501, the index
		/// within the page is 3100 - 2 * 1501 = 98.
		/// </summary>
		private int CalcChartPageAndIndexByFrameIndex(int frameIndex)
		{
			CalcChartPageByFrameIndex(frameIndex);
			m_ChartItemIndex = frameIndex - m_ChartPage * m_ChartItemsSize;
			return m_ChartItemIndex;
		}

		/// <summary>
		/// Returns the last usable x-index of one page, which is the smaller of the last frame
		/// index and the page size minus one.
		/// </summary>
		private int GetMaxChartFrameIndex()
		{
			int DataSetMaxIndex = CurrentDataRecord.FrameCount - 1;
			int ChartItemMaxIndex = m_ChartItemsSize - 1;

			if (DataSetMaxIndex <= ChartItemMaxIndex)
			{
				ChartItemMaxIndex = DataSetMaxIndex;
			}
			return ChartItemMaxIndex;
		}

		/// <summary>
		/// Aktualisiert den Chart in der neuen Version jetzt immer komplett...
		/// </summary>
		/// <param name="frameIndex"></param>
		/// <returns></returns>
		private async Task<bool> UpdateChart_CompleteMode(int frameIndex)
		{
			m_ChartItemsSize = CurrentDataRecord.FrameCount;
			await UpdateChart_ScopeMode(frameIndex);
			return true;
		}
		/// <summary>
		/// Loads the page that contains frameIndex for every connected stream, updates the preview
		/// window, and then sets the x-axis labels. Errors are logged and the method still returns
		/// true.
		/// </summary>
		private async Task<bool> UpdateChart_ScopeMode(int frameIndex)
		{
			try
			{
				bool reCalc = false;
				// m_ChartPage still holds the previous page at this point. So a jump back to frame
				// 0 from a later page is detected before it is recalculated.
				if ((frameIndex == 0) && (m_ChartPage > 0))
				{
					reCalc = true;
				}
				int iFrameCount = CurrentDataRecord.FrameCount;
				int iFrameIndex = GetMaxChartFrameIndex();
				int iPageLimit = m_ChartPage;
				int iIndex = CalcChartPageAndIndexByFrameIndex(frameIndex);
				iPageLimit = m_ChartPage;
				// Chart data is reloaded from frameIndex only when the frame starts a later page,
				// or when the player jumps back to frame 0 from a later page. Otherwise the page
				// holding the frame is loaded.
				if (((m_ChartItemIndex == 0) && (m_ChartPage > 0)) || (reCalc == true))
				{
					for (int idxStream = 0; idxStream < ConnectionManager.Connection.Clients.ConnectionCount; idxStream++)
					{
						// Only visualization index 0 of each stream is drawn.
						int iStreamVisIdx = 0;
						GaitProfileChartCtrl.SetChartDataValues(idxStream, GetGaitProfileData(idxStream, iStreamVisIdx, frameIndex, frameIndex + m_ChartItemsSize), frameIndex, frameIndex + m_ChartItemsSize);
					}
				}
				else
				{
					int idxStart = m_ChartPage * m_ChartItemsSize;
					int idxEnd = idxStart + m_ChartItemsSize;
					for (int idxStream = 0; idxStream < ConnectionManager.Connection.Clients.ConnectionCount; idxStream++)
					{
						int iStreamVisIdx = 0;
						GaitProfileChartCtrl.SetChartDataValues(idxStream, GetGaitProfileData(idxStream, iStreamVisIdx, idxStart, idxEnd), idxStart, idxEnd);
					}
				}
				if (ChartPreviewCtrl != null)
				{
					// DataEnd is inclusive, which is why one is subtracted from the page end.
					int DataStart = (m_ChartPage * m_ChartItemsSize);
					int DataEnd = (m_ChartPage * m_ChartItemsSize) + m_ChartItemsSize - 1;
					ChartPreviewCtrl.SetCurrentDataIndex(frameIndex, DataStart, DataEnd);
				}

				// Example: page 2 with 1501 items per page gives the labels 3002, 3752 and 4502.
				int Middle = m_ChartItemsSize / 2;
				int InitialOffset = m_ChartItemsSize * m_ChartPage;
				string strAxisXLabel_Min = (InitialOffset).ToString();
				string strAxisXLabel_Mid = (InitialOffset + Middle).ToString();
				string strAxisXLabel_Max = (InitialOffset + m_ChartItemsSize - 1).ToString();
				// Labels are only set once the x legend has a size. They are applied on the UI
				// dispatcher at DataBind priority, together with the margin refresh.
				if (GaitProfileChartCtrl != null && GaitProfileChartCtrl.XLegendHeight > 0d && GaitProfileChartCtrl.XLegendWidth > 0d)
				{
					await Helpers.CurrentAppDispatcher.InvokeAsync(() =>
					{
						GaitProfileChartCtrl.SetXAxisLabels(strAxisXLabel_Min, strAxisXLabel_Mid, strAxisXLabel_Max);
						NotifyPropertyChanged(nameof(FramePositionMargin));
						NotifyPropertyChanged(nameof(PreviewChartMargin));
					}, System.Windows.Threading.DispatcherPriority.DataBind);
				}
			}
			catch (Exception ex)
			{
				await Logger.LogExceptionAsync("UpdateChart_ScopeMode() failed unexpected!", ex);
			}
			return true;
		}

		/// <summary>
		/// Pushes a pending range change to the chart control at most once. The flag is cleared
		/// even when no update was due.
		/// </summary>
		protected void CheckUpdateContent()
		{
			if (m_bMustUpdateContent == true)
			{
				GaitProfileChartCtrl.UpdateContent();
			}
			m_bMustUpdateContent = false;
		}
		/// <summary>
		/// First chart index of the visible range. Any change marks the content for
		/// CheckUpdateContent.
		/// </summary>
		protected int StartChartIndex
		{
			get
			{
				return m_StartChartIndex;
			}
			set
			{
				int LastValue = m_StartChartIndex;
				m_StartChartIndex = value;
				if (LastValue != m_StartChartIndex)
				{
					m_bMustUpdateContent = true;
				}
			}
		}
		/// <summary>
		/// End of the visible range. Any change marks the content for CheckUpdateContent, the same
		/// way StartChartIndex does.
		/// </summary>
		protected int EndChartIndex
		{
			get
			{
				return m_EndChartIndex;
			}
			set
			{
				int LastValue = m_EndChartIndex;
				m_EndChartIndex = value;
				if (LastValue != m_EndChartIndex)
				{
					m_bMustUpdateContent = true;
				}
			}
		}
		/// <summary>
		/// Computes the strip-mode window around frameIndex and the marker index inside it. Example
		/// with 4500 frames and 1500 items: frame 400 gives window 0 to 1500 and index 400. Frame
		/// 2000 gives start 1250, end 2751 and index 750. Frame 4000 is past 3749, so it gives page
		/// 2, start 3000, end 4500 and index 1000.
		/// </summary>
		private int CalcStartEndAndCurrentChartIndexByFrameIndex(int frameIndex)
		{
			CalcChartPageByFrameIndex(frameIndex);
			int Middle = m_ChartItemsSize / 2;
			// Below the half page, m_ChartPage is 0, so the index equals the frame.
			if (frameIndex < Middle)
			{
				StartChartIndex = 0;
				EndChartIndex = m_ChartItemsSize;
				m_ChartItemIndex = frameIndex - (m_ChartPage * m_ChartItemsSize);
			}
			else
			{
				if (frameIndex > (CurrentDataRecord.FrameCount - 1 - (m_ChartItemsSize / 2)))
				{
					// Near the end, the window is pinned to the last page-size frames.
					// m_LastPageItemOffset shifts the index by the padding that the last page
					// carries.
					m_ChartItemIndex = frameIndex - (m_ChartPage * m_ChartItemsSize) + m_LastPageItemOffset;

					StartChartIndex = CurrentDataRecord.FrameCount - m_ChartItemsSize;
					EndChartIndex = (m_ChartPage + 1) * m_ChartItemsSize;
				}
				else
				{
					m_ChartItemIndex = Middle;
					StartChartIndex = frameIndex - Middle;
					EndChartIndex = frameIndex + Middle + 1;
				}
			}
			return m_ChartItemIndex;
		}

		/// <summary>
		/// Loads the sliding window for every stream, updates the preview with the same range, and
		/// labels the axis from the window bounds.
		/// </summary>
		private async Task<bool> UpdateChart_StripMode(int frameIndex)
		{
			int iFrameCount = CurrentDataRecord.FrameCount;
			int iFrameIndex = GetMaxChartFrameIndex();

			int iIndex = CalcStartEndAndCurrentChartIndexByFrameIndex(frameIndex);

			for (int idxStream = 0; idxStream < ConnectionManager.Connection.Clients.ConnectionCount; idxStream++)
			{
				int iStreamVisIdx = 0;
				GaitProfileChartCtrl.SetChartDataValues(idxStream, GetGaitProfileData(idxStream, iStreamVisIdx, StartChartIndex, EndChartIndex), StartChartIndex, EndChartIndex);
			}

			if (ChartPreviewCtrl != null)
			{
				ChartPreviewCtrl.SetCurrentDataIndex(frameIndex, StartChartIndex, EndChartIndex);
			}

			if (GaitProfileChartCtrl != null && GaitProfileChartCtrl.XLegendHeight > 0d && GaitProfileChartCtrl.XLegendWidth > 0d)
			{
				int Middle = m_ChartItemsSize / 2;
				string strAxisXLabel_Min = (StartChartIndex).ToString();
				string strAxisXLabel_Mid = (StartChartIndex + Middle).ToString();
				string strAxisXLabel_Max = (EndChartIndex).ToString();
				await Helpers.CurrentAppDispatcher.InvokeAsync(() =>
				{
					GaitProfileChartCtrl.SetXAxisLabels(strAxisXLabel_Min, strAxisXLabel_Mid, strAxisXLabel_Max);
					NotifyPropertyChanged(nameof(FramePositionMargin));
					NotifyPropertyChanged(nameof(PreviewChartMargin));
				}, System.Windows.Threading.DispatcherPriority.DataBind);
			}
			return true;
		}

		/// <summary>
		/// The setting is stored in GeneralSettings. Changing it also refreshes the label text and
		/// its margin, which depend on it.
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
				NotifyPropertyChanged(nameof(ShowRelativeTimeKey));
				NotifyPropertyChanged(nameof(TimeKeyLabelText));
				NotifyPropertyChanged(nameof(TimeKeyLabelMargin));
			}
		}
		public Thickness TimeKeyLabelMargin
		{
			get
			{
				if (ShowRelativeTimeKey)
				{
					return new Thickness(31d, 0d, 0d, 0d);
				}
				else
				{
					return new Thickness(10d, 0d, 0d, 0d);
				}
			}
		}

		/// <summary>
		/// Relative mode shows the time key alone. Absolute mode adds the key to the record's
		/// timestamp and shows the result as local time. Without a record the text is empty.
		/// </summary>
		public string TimeKeyLabelText
		{
			get
			{
				if (CurrentDataRecord != null)
				{
					if (ShowRelativeTimeKey)
					{
						return m_MainTimeKey.AsExactTimestampString();
					}
					else
					{
						return (CurrentDataRecord.TimeStamp + m_MainTimeKey).AsLocalTime().AsExactTimestampString(false);
					}
				}
				else
				{
					return "";
				}
			}
		}
		/// <summary>
		/// Hover feedback for the clickable time label, which turns silver under the pointer and
		/// black again on leave.
		/// </summary>
		private void TimeKeyLabel_MouseEnter(object sender, MouseEventArgs e)
		{
			(sender as TextBlock).Foreground = new SolidColorBrush(Colors.Silver);
		}

		private void TimeKeyLabel_MouseLeave(object sender, MouseEventArgs e)
		{
			(sender as TextBlock).Foreground = new SolidColorBrush(Colors.Black);
		}

		/// <summary>
		/// A click toggles between relative and absolute time display.
		/// </summary>
		private void TimeKeyLabel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (ShowRelativeTimeKey)
			{
				ShowRelativeTimeKey = false;
			}
			else
			{
				ShowRelativeTimeKey = true;
			}
		}

		/// <summary>
		/// The left and right values are the same negative margin. They pull the marker out by half
		/// its width minus the chart's offset to the plot area, which is its margin, y-legend width
		/// and border. Before layout gives the marker a width, fixed fallback values are used.
		/// </summary>
		public Thickness FramePositionMargin
		{
			get
			{
				if ((FramePositionMarker != null) && (GaitProfileChartCtrl != null) && (FramePositionMarker.ActualWidth > 0))
				{
					double dbMarginLeft = (FramePositionMarker.ActualWidth / 2) - (GaitProfileChartCtrl.Margin + GaitProfileChartCtrl.YLegendWidth + GaitProfileChartCtrl.BorderWith);
					double dbMarginRight = (FramePositionMarker.ActualWidth / 2) - (GaitProfileChartCtrl.Margin + GaitProfileChartCtrl.YLegendWidth + GaitProfileChartCtrl.BorderWith);
					return new Thickness(-dbMarginLeft, -25d, -dbMarginRight, -40d);
				}
				else
				{
					return new Thickness(-16d, -25d, 0d, -40d);
				}
			}
		}

		public Thickness GaitProfileChartMargin
		{
			get
			{
				return m_GaitProfileChartMargin;
			}
			set
			{
				m_GaitProfileChartMargin = value;
				NotifyPropertyChanged(nameof(GaitProfileChartMargin));
				NotifyPropertyChanged(nameof(FramePositionMargin));
				NotifyPropertyChanged(nameof(PreviewChartMargin));
			}
		}

		/// <summary>
		/// Starts from the chart margin. After layout it moves the left edge by the chart's
		/// plot-area offset minus the play button column width, then subtracts 2 more units.
		/// </summary>
		public Thickness PreviewChartMargin
		{
			get
			{
				double dbMarginLeft = GaitProfileChartMargin.Left;
				double dbMarginRight = GaitProfileChartMargin.Right;
				if ((FramePositionMarker != null) && (GaitProfileChartCtrl != null) && (FramePositionMarker.ActualWidth > 0))
				{
					dbMarginLeft -= PlayButtonColumn.ActualWidth;
					dbMarginLeft += (GaitProfileChartCtrl.Margin + GaitProfileChartCtrl.YLegendWidth + GaitProfileChartCtrl.BorderWith);
					dbMarginRight = GaitProfileChartMargin.Right;
				}
				Thickness margin = new Thickness(dbMarginLeft - 2d, 0d, dbMarginRight, 0d);
				return margin;
			}
		}

		/// <summary>
		/// The value is truncated to whole pixels. A new value that truncates to the stored one
		/// raises no change notification.
		/// </summary>
		public double FramePositionSliderXValue
		{
			get
			{
				return m_FramePositionSliderXValue;
			}
			set
			{
				if (m_FramePositionSliderXValue == (int)value)
				{
					return;
				}
				m_FramePositionSliderXValue = (int)value;
				NotifyPropertyChanged(nameof(FramePositionSliderXValue));
			}
		}

		/// <summary>
		/// The caller passes the marker index within the chart range, not the absolute frame. The
		/// position is only applied when it lies inside the render area, on the dispatcher at
		/// Render priority, and it also records the pending frame.
		/// </summary>
		private async Task MoveFramePositionSlider(int newFrameIndex)
		{
			if (CurrentDataRecord == null)
			{
				return;
			}
			int MaxFrameIndex = GetMaxChartFrameIndex();
			var paddingGaitProfile = FramePositionMarker.Padding;
			Point newPos = ValueToFramePos(newFrameIndex);

			if (newPos.X >= 0 && newPos.X <= GaitProfileChartCtrl.RenderAreaWidth)
			{
				await Helpers.CurrentAppDispatcher.InvokeAsync(() => { FramePositionSliderXValue = newPos.X; m_NewCurrentFrame = newFrameIndex; }, System.Windows.Threading.DispatcherPriority.Render);
			}
		}

		/// <summary>
		/// Recomputes m_ChartPage and m_ChartItemIndex from val as a side effect. Example: render
		/// width 1000, last index 1499 and index 750 give x of about 500.3. With a single frame the
		/// divisor is 0, so x is NaN and the caller skips the move.
		/// </summary>
		private Point ValueToFramePos(int val)
		{
			int Index = CalcChartPageAndIndexByFrameIndex(val);
			int DataSetMaxIndex = GetMaxChartFrameIndex();

			double pixelwidthGaitProfile = GaitProfileChartCtrl.RenderAreaWidth;
			double x = Convert.ToDouble((Index * pixelwidthGaitProfile) / DataSetMaxIndex);
			double y = 0;
			return new Point(x, y);
		}
		/// <summary>
		/// Converts a pointer x into a frame index, clamped to the range from 0 to FrameCount - 1.
		/// It returns -1 when the chart is disabled. The render area must be at least one pixel
		/// wide, because the integer division would otherwise throw.
		/// </summary>
		private int FramePosToValue(Point pos, bool posAtPreviewCtrl = false)
		{
			if (GaitProfileCanvas.IsEnabled == false) { return -1; }
			int x = Convert.ToInt32(pos.X);
			int y = Convert.ToInt32(pos.Y);
			double margin = 0;
			double pixelwidth = 0;
			int DataSetMaxIndex = CurrentDataRecord.FrameCount - 1;
			int ChartItemMaxIndex = DataSetMaxIndex;
			int iRet = CurrentFrame;
			if (posAtPreviewCtrl)
			{
				// Position on the preview maps across the whole record rather than one page.
				margin = ChartPreviewCtrl.Margin + ChartPreviewCtrl.YLegendWidth + ChartPreviewCtrl.BorderWith;
				pixelwidth = ChartPreviewCtrl.RenderAreaWidth;
				iRet = (DataSetMaxIndex * (x - (int)margin)) / (int)pixelwidth;
			}
			else
			{
				margin = GaitProfileChartCtrl.Margin + GaitProfileChartCtrl.YLegendWidth + GaitProfileChartCtrl.BorderWith;
				pixelwidth = GaitProfileChartCtrl.RenderAreaWidth;
				var ChartPixelHeight = GaitProfileChartCtrl.RenderAreaHeight;

				ChartItemMaxIndex = GetMaxChartFrameIndex();
				switch (UpdateMode)
				{
					case ChartUpdateMode.CompleteMode:
					case ChartUpdateMode.ScopeMode:
					default:
						// Example: margin 50, width 1000, last index 1499, page 2 of 1500 items, x
						// 550. This gives 3000 + 1499 * 500 / 1000 = 3749.
						iRet = (m_ChartItemsSize * m_ChartPage) + ((ChartItemMaxIndex * (x - (int)margin)) / (int)pixelwidth);
						break;

					case ChartUpdateMode.StripMode:
						// In strip mode the offset is the first visible chart index
						// instead of a page start.
						iRet = StartChartIndex + ((ChartItemMaxIndex * (x - (int)margin)) / (int)pixelwidth);
						break;
				}
			}
			if (iRet < 0)
			{
				iRet = 0;
			}
			if (iRet > DataSetMaxIndex)
			{
				iRet = DataSetMaxIndex;
			}
			return iRet;
		}

		/// <summary>
		/// Returns false without redrawing when the canvas, the chart or the record is missing, the
		/// canvas has no height, or the frame is past the end. Exceptions from the update are
		/// swallowed, and the method still returns true.
		/// </summary>
		private async Task<bool> SetFramePositionMarker(int frameIndex)
		{
			if (GaitProfileCanvas == null)
			{
				return false;
			}

			if (GaitProfileCanvas.ActualHeight == 0)
			{
				return false;
			}

			if (GaitProfileChartCtrl == null)
			{
				return false;
			}

			if (CurrentDataRecord == null)
			{
				return false;
			}

			if (frameIndex > (CurrentDataRecord.FrameCount - 1))
			{
				return false;
			}
			try
			{
				var uM = UpdateMode;
				// A chart that already holds every frame is treated as complete mode, whatever
				// UpdateMode says.
				if (m_ChartItemsSize == CurrentDataRecord.FrameCount)
				{
					uM = ChartUpdateMode.CompleteMode;
				}
				switch (uM)
				{
					case Direct2D.Controls.Charts.ChartUpdateMode.CompleteMode:
						await UpdateChart_CompleteMode(frameIndex);
						break;

					case Direct2D.Controls.Charts.ChartUpdateMode.StripMode:
						await UpdateChart_StripMode(frameIndex);
						break;

					case Direct2D.Controls.Charts.ChartUpdateMode.ScopeMode:
					default:
						await UpdateChart_ScopeMode(frameIndex);
						break;
				}

				// The marker is moved only after the chart update has set m_ChartItemIndex for
				// this frame.
				await Helpers.CurrentAppDispatcher.InvokeAsync(async () =>
				{
					if (CurrentDataRecord != null)
					{
						FramePositionValues.Visibility = Visibility.Visible;
						await MoveFramePositionSlider(m_ChartItemIndex);
						NotifyPropertyChanged(nameof(TimeKeyLabelText));
					}
				}, System.Windows.Threading.DispatcherPriority.Render);
			}
			catch (Exception)
			{
				// Suspend...
			}
			return true;
		}

		/// <summary>
		/// The wiring is the same remove-then-add pattern as on the chart. This keeps one
		/// subscription per handler across repeated Loaded events.
		/// </summary>
		private void ChartPreview_Loaded(object sender, RoutedEventArgs e)
		{
			if (ChartPreviewCanvas != null)
			{
				ChartPreviewCanvas.MouseEnter -= new MouseEventHandler(ChartPreview_MouseEntered);
				ChartPreviewCanvas.MouseLeave -= new MouseEventHandler(ChartPreview_MouseLeave);
				ChartPreviewCanvas.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(ChartPreview_MouseLeftButtonDown);
				ChartPreviewCanvas.PreviewMouseLeftButtonUp -= new MouseButtonEventHandler(ChartPreview_MouseLeftButtonUp);
				ChartPreviewCanvas.MouseMove -= new MouseEventHandler(ChartPreview_MouseMove);
				ChartPreviewCanvas.MouseEnter += new MouseEventHandler(ChartPreview_MouseEntered);
				ChartPreviewCanvas.MouseLeave += new MouseEventHandler(ChartPreview_MouseLeave);
				ChartPreviewCanvas.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(ChartPreview_MouseLeftButtonDown);
				ChartPreviewCanvas.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(ChartPreview_MouseLeftButtonUp);
				ChartPreviewCanvas.MouseMove += new MouseEventHandler(ChartPreview_MouseMove);
			}
		}
		/// <summary>
		/// Forwards the button release to the preview control unless the preview canvas is
		/// disabled.
		/// </summary>
		private void ChartPreview_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (ChartPreviewCanvas.IsEnabled == false) { return; }
			ChartPreviewCtrl.OnPointerReleased(sender, e);
		}
	}

	#endregion Measurement
}
