/*
 * Handles reference ("flag") markers on the measurement page. In set-flag mode a left click on the
 * left or right visualization pins a FlagMarker on that side's canvas. The marker also becomes a
 * ReferenceMarkerItem in the current record and is filed under its frame in m_dictFlagMarker,
 * which drives per-frame visibility during playback. The compare list's combo boxes and items jump
 * to a marker's frame, or, when this instance is the current-recording side of a comparison, send
 * markers to the proxy instead. Shared state ties the parts together: IsSetFlagMode, the one-shot
 * m_bCompareRM_UserChange flag and the frame dictionary.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using MasterDataComponents;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.CoreTypes;
using VisuPress.Logging;
using VisuPressPlugins;
using VisuPress.Properties;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Interaction logic for Measurement.xaml
    /// </summary>
    public partial class Measurement : PlantaPressPageBase
    {
        /// <summary>
        /// Runs only while m_bCompareRM_UserChange is set, so selection changes made without that
        /// flag are ignored. It saves the pair first, then branches. On the current-recording side
        /// of a running or starting comparison it sends marker A to the proxy and never jumps
        /// locally. Otherwise it jumps to A's frame unless the analysis frame is shown.
        /// </summary>
        private async void CompareRM_SelectionAChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            // Once inside the try, the finally clears the flag on every path, including early
            // returns and exceptions, so each armed change is handled at most once.
            if (m_bCompareRM_UserChange)
            {
                try
                {
                    ComboBox cbo = sender as ComboBox;
                    if (cbo == null)
                    {
                        return;
                    }
                    if (cbo.DataContext == null)
                    {
                        return;
                    }
                    object dataContext = cbo?.DataContext;
                    CompareModel comparePair = dataContext as CompareModel;
                    if (comparePair != null)
                    {
                        // Saving comes before any branch, so the pair is stored even when no
                        // notification or frame jump follows.
                        await this.SaveCompareMarkerPair(comparePair);

                        // Every sub-branch of the current-recording case returns, so the local
                        // frame jump further down is reached only outside that case.
                        if (this.VisuPressApp.IsComparisionModeRunning || this.VisuPressApp.IsComparisionModeStarting == true)
                        {
                            if (this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording)
                            {
                                if (comparePair.SelectedA == null)
                                {
                                    return;
                                }
                                if (this.IsAnalyseComputedFrameShown == false)
                                {
                                    ReferenceMarkerItem refMarker_A = new ReferenceMarkerItem(comparePair.SelectedA);

                                    // The first argument is passed as null and only the A marker
                                    // is sent; B is not part of this notification.
                                    await this.VisuPressApp.ProxySend_NotifyReferenceMarkerItems(null, refMarker_A);
                                    return;
                                }
                                else
                                {
                                    // nothing to send while the analysis frame is shown
                                    return;
                                }
                            }
                        }

                        // Player A marker clicked
                        if (comparePair.SelectedA != null)
                        {
                            if (this.IsAnalyseComputedFrameShown == false)
                            {
                                // A frame jump is skipped while the computed analysis frame is
                                // shown, since that view has no current recording frame to move.
                                await SetCurrentFrameAsync(comparePair.SelectedA.FrameIndex);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync("CompareRM_SelectionAChanged(...) failed unexpected!", ex);
                }
                finally
                {
                    m_bCompareRM_UserChange = false;
                }
            }
        }

        /// <summary>
        /// Same gating and flag reset as the A handler, but with no comparison branch: a B
        /// selection always saves the pair and then jumps locally to B's frame, unless the analysis
        /// frame is shown.
        /// </summary>
        private async void CompareRM_SelectionBChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            if (m_bCompareRM_UserChange)
            {
                try
                {
                    ComboBox cbo = sender as ComboBox;
                    if (cbo == null)
                    {
                        return;
                    }
                    if (cbo.DataContext == null)
                    {
                        return;
                    }
                    object dataContext = cbo?.DataContext;
                    CompareModel comparePair = dataContext as CompareModel;
                    if (comparePair != null)
                    {
                        await this.SaveCompareMarkerPair(comparePair);

                        // Player B marker clicked
                        if (comparePair.SelectedB != null)
                        {
                            if (this.IsAnalyseComputedFrameShown == false)
                            {
                                await SetCurrentFrameAsync(comparePair.SelectedB.FrameIndex);
                            }
                        }
                    }
                    return;
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync("CompareRM_SelectionBChanged(...) failed unexpected!", ex);
                }
                finally
                {
                    m_bCompareRM_UserChange = false;
                }
            }
        }

        /// <summary>
        /// Linear scan of CompareListB for the marker closest to refMarker by Euclidean distance of
        /// Location. Returns null if refMarker is unset (empty Id or label "-") or if no candidate
        /// remains. Example: ref at (10,10) with candidates at (13,14) and (10,20), distances 5 and
        /// 10, returns the first candidate.
        /// </summary>
        private ReferenceMarkerItem FindNearestReferenceMarker(ReferenceMarkerItem refMarker)
        {
            if (refMarker.Id.Equals(Guid.Empty))
            {
                return null; // not set
            }
            if (refMarker.Label == "-")
            {
                return null; // not set
            }

            ReferenceMarkerItem nearestMarker = null;
            // Starting at MaxValue means the first valid candidate always becomes the current
            // nearest.
            double minDistance = double.MaxValue;

            // Aktueller Flag als Point
            Point refPoint = new Point(refMarker.Location.X, refMarker.Location.Y);

            // Candidates are skipped with the same "not set" tests as refMarker and also when they
            // share its Id, so a marker can never be its own nearest.
            foreach (ReferenceMarkerItem other in this.CompareListB)
            {
                if (other.Id.Equals(Guid.Empty))
                {
                    continue; // not set
                }
                if (other.Label == "-")
                {
                    continue; // not set
                }

                // don't compare to itself
                if (other.Id.Equals(refMarker.Id))
                {
                    continue;
                }

                Point otherPoint = new Point(other.Location.X, other.Location.Y);

                // Euklidische Distanz berechnen
                double distance = (refPoint - otherPoint).Length;

                // Strict less-than keeps the earlier candidate on equal distances, so ties go to
                // list order.
                if (distance < minDistance)
                {
                    minDistance = distance;
                    nearestMarker = other;
                }
            }

            return nearestMarker;
        }

        /// <summary>
        /// Serves two callers. A non-null sender is the toolbar button: it toggles the mode and
        /// forwards the button name and state to the comparison partner. A null sender with
        /// non-null args is a proxy notification, where e.Handled carries the requested state
        /// inverted.
        /// </summary>
        private async void SetMarkerMode_Click(object sender, RoutedEventArgs e)
        {
            if (sender != null) // from button
            {
                if (IsSetFlagMode == false)
                {
                    ActivateSetFlagMode(true);
                }
                else
                {
                    DeactivateSetFlagMode(true);
                }

                // The cast requires the sender to be a Button; any other sender type throws here
                // after the mode switch has been queued.
                await this.VisuPressApp.ProxySend_NotifyPressVisCmdMenuButtonForComparision(((Button)sender).Name, IsSetFlagMode);
            }
            else if (sender == null && e != null) // from proxy notification
            {
                // Handled false means activate and true means deactivate; the notification path
                // never forwards again, which avoids a ping-pong between instances.
                if (e.Handled == false)
                {
                    ActivateSetFlagMode(true);
                }
                else
                {
                    DeactivateSetFlagMode(true);
                }
            }
        }

        /// <summary>
        /// Work is queued on the Dispatcher at DataBind priority and not awaited, so IsSetFlagMode,
        /// cursors and button brushes change after the caller continues. The setting is written
        /// only when doSaveState is true.
        /// </summary>
        private void ActivateSetFlagMode(bool doSaveState = false)
        {
            Dispatcher.InvokeAsync(() =>
            {
                IsSetFlagMode = true;
                SubGridLeftDevice.Cursor = AddFlagMarkerCursor;
                SubGridRightDevice.Cursor = AddFlagMarkerCursor;
                // FindResource throws if the brush key is missing from the resource lookup chain.
                SetReferenceMarkerModeButton.Foreground = (SolidColorBrush)this.FindResource("CmdBarBtnDownForeground");
                SetReferenceMarkerModeButton.Background = (SolidColorBrush)this.FindResource("CmdBarBtnDownBackground");
                // Every flag already on either canvas is switched to the new mode so clicks on
                // them behave consistently.
                UpdateSetFlagModeOnFagMarkers();
                // persist general settings
                if (doSaveState)
                {
                    GeneralSettings.IsReferenceMarkerEditSelected = IsSetFlagMode;
                }
            }, DispatcherPriority.DataBind);
        }
        /// <summary>
        /// Mirror of ActivateSetFlagMode. It restores the cross cursor and the released button
        /// look, using a transparent background instead of a resource brush.
        /// </summary>
        private void DeactivateSetFlagMode(bool doSaveState = false)
        {
            Dispatcher.InvokeAsync(() =>
            {
                IsSetFlagMode = false;
                SubGridLeftDevice.Cursor = Cursors.Cross;
                SubGridRightDevice.Cursor = Cursors.Cross;
                SetReferenceMarkerModeButton.Foreground = (SolidColorBrush)this.FindResource("CmdBarBtnUpForeground");
                SetReferenceMarkerModeButton.Background = new SolidColorBrush(Colors.Transparent);
                UpdateSetFlagModeOnFagMarkers();
                // persist general settings
                if (doSaveState)
                {
                    GeneralSettings.IsReferenceMarkerEditSelected = IsSetFlagMode;
                }
            }, DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Called without doSaveState, so restoring from GeneralSettings does not write the same
        /// value back.
        /// </summary>
        private void RestoreSetFlagMode()
        {
            // restore last state on startup of the page
            if (this.GeneralSettings.IsReferenceMarkerEditSelected)
            {
                ActivateSetFlagMode();
            }
            else
            {
                DeactivateSetFlagMode();
            }
        }

        /// <summary>
        /// The exact type comparison means only instances whose runtime type is FlagMarker are
        /// updated; derived types and other children are skipped.
        /// </summary>
        private void UpdateSetFlagModeOnFagMarkers()
        {
            if (FlagMarkerCanvasLeft != null)
            {
                foreach (var item in FlagMarkerCanvasLeft.Children)
                {
                    if (item.GetType() == typeof(FlagMarker))
                    {
                        ((FlagMarker)item).SetMode(IsSetFlagMode);
                    }
                }
            }

            if (FlagMarkerCanvasRight != null)
            {
                foreach (var item in FlagMarkerCanvasRight.Children)
                {
                    if (item.GetType() == typeof(FlagMarker))
                    {
                        ((FlagMarker)item).SetMode(IsSetFlagMode);
                    }
                }
            }
        }

        /// <summary>
        /// Each canvas is snapshotted with ToList before removal so Children is not modified while
        /// being enumerated. Only FlagMarker children go, and m_dictFlagMarker is left as it is.
        /// </summary>
        private void ClearFlagMarkerOnCanvas()
        {
            if (FlagMarkerCanvasLeft != null)
            {
                FlagMarkerCanvasLeft.Children.OfType<FlagMarker>().ToList().ForEach(fm => FlagMarkerCanvasLeft.Children.Remove(fm));
            }
            if (FlagMarkerCanvasRight != null)
            {
                FlagMarkerCanvasRight.Children.OfType<FlagMarker>().ToList().ForEach(fm => FlagMarkerCanvasRight.Children.Remove(fm));
            }
        }

        /// <summary>
        /// Pins a marker only in set-flag mode. The canvas and side follow MouseOnDisplayElement;
        /// over neither side, the left canvas is used with the side value cast from -1.
        /// </summary>
        private void FlagMarker_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (IsSetFlagMode == false)
            {
                return;
            }
            Canvas flagCanvas = this.FlagMarkerCanvasLeft;
            HorizontalPosition sensorPosition = (HorizontalPosition)(-1);
            if (MouseOnDisplayElement == MouseOverDisplayElement.LeftVisualization)
            {
                flagCanvas = this.FlagMarkerCanvasLeft;
                sensorPosition = HorizontalPosition.Left;
            }
            else if (MouseOnDisplayElement == MouseOverDisplayElement.RightVisualization)
            {
                flagCanvas = this.FlagMarkerCanvasRight;
                sensorPosition = HorizontalPosition.Right;
            }
            // The click is measured relative to the chosen canvas, which PinFlagMarkerOnCanvas
            // later turns into fractions of that canvas.
            Point canvasRelClickPos = e.GetPosition(flagCanvas);
            double sensorValue = this.SensorValueOnMousePoint(0, sensorPosition);
            // Negative sensor readings are clamped to 0 before being stored and shown in the note
            // text.
            if (sensorValue < 0)
            {
                sensorValue = 0.0;
            }
            PinFlagMarkerOnCanvas(flagCanvas, canvasRelClickPos, sensorPosition, MousePos, sensorValue);
        }

        /// <summary>
        /// Appends the flag to its frame's list, creating the list when the key is missing or maps
        /// to null. Duplicates are not checked, so inserting the same flag twice lists it twice.
        /// </summary>
        private void AddFlagMarkerToFrame(ref FlagMarker flagMarker, int frameIndex)
        {
            if (m_dictFlagMarker.ContainsKey(frameIndex))
            {
                if (m_dictFlagMarker[frameIndex] != null)
                {
                    m_dictFlagMarker[frameIndex].Add(flagMarker);
                }
                else
                {
                    m_dictFlagMarker[frameIndex] = new List<FlagMarker>()
                    {
                        flagMarker,
                    };
                }
            }
            else
            {
                m_dictFlagMarker.Add(frameIndex, new List<FlagMarker>()
                {
                    flagMarker,
                });
            }
        }

        /// <summary>
        /// Playback visibility switch. With CurrentPlayMode at its default value, both canvases are
        /// hidden and the method returns. Otherwise both are shown and each listed flag is made
        /// visible only if its frame key equals m_CurrentFrame. Example: flags in frames 3 and 7
        /// with current frame 7 leave frame 3's flags collapsed and frame 7's visible.
        /// </summary>
        private async Task SwitchFlagMarkerVisibility()
        {
            if (m_dictFlagMarker == null)
            {
                return;
            }

            if (this.CurrentPlayMode != default(PlayMode))
            {
                if (FlagMarkerCanvasLeft.Visibility != Visibility.Visible)
                {
                    FlagMarkerCanvasLeft.Visibility = Visibility.Visible;
                }
                if (FlagMarkerCanvasRight.Visibility != Visibility.Visible)
                {
                    FlagMarkerCanvasRight.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // Hidden rather than Collapsed keeps the canvases' layout space, so relative flag
                // positions stay valid when they reappear.
                if (FlagMarkerCanvasLeft.Visibility != Visibility.Hidden)
                {
                    FlagMarkerCanvasLeft.Visibility = Visibility.Hidden;
                }
                if (FlagMarkerCanvasRight.Visibility != Visibility.Hidden)
                {
                    FlagMarkerCanvasRight.Visibility = Visibility.Hidden;
                }
                return;
            }

            // The per-flag loop runs through the Dispatcher so Visibility is set on the UI thread;
            // failures are logged rather than thrown.
            await this.Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    foreach (KeyValuePair<int, List<FlagMarker>> pairFlagMarker in m_dictFlagMarker)
                    {
                        Visibility visState = Visibility.Collapsed;

                        if (pairFlagMarker.Key == this.m_CurrentFrame)
                        {
                            visState = Visibility.Visible;
                        }

                        foreach (FlagMarker flagMarker in pairFlagMarker.Value)
                        {
                            flagMarker.Visibility = visState;
                        }
                    }
                }
                catch (Exception ex)
                {
                    await Logger.LogExceptionAsync("SwitchFlagMarkerVisibility(...) failed unexpected!", ex);
                }
            }, DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Creates a reference marker at the clicked point. It checks the limit, picks the first
        /// free "RM" label and builds the item with value, unit and current frame. Then it places
        /// the flag at a canvas-relative position and adds the item to the record.
        /// </summary>
        private async void PinFlagMarkerOnCanvas(Canvas canvas, Point flagPosOnCanvas, HorizontalPosition sensorPosition, Point2U sensorLocation, double sensorValue)
        {
            // When the record already holds the configured maximum of reference markers, a dialog
            // is shown and nothing is pinned.
            if (this.CurrentDataRecord.RemarkList.FindAll(it => it.IsMarker && it.MarkerType == MarkerType.ReferenceMarker).Count >= Settings.Default.MaxReferenceMarkerCount)
            {
                _ = await new MessageDialog(
                    this.GetPageStringResource("MaxRefMarkerCountReachedDialogText"),
                    this.GetPageStringResource("MaxRefMarkerCountReachedDialogTitle"),
                    MessageBoxButton.OK,
                    MessageBoxImage.None,
                    MessageBoxResult.None
                    ).ShowAsync();
                return;
            }

            // search for next available number in label
            int num = 0;
            // Tries RM1, RM2, ... until no existing reference marker uses the label. UniqueLabel
            // is compared when the Tag is ReferenceMarkerData, and Label otherwise. Example:
            // existing RM1 and RM3 give num 2. Each reference marker's Tag must be non-null, since
            // GetType is called on it.
            bool done = false;
            List<RemarkItem> flagMarkerList = this.CurrentDataRecord.RemarkList.FindAll(it => it.IsMarker && it.MarkerType == MarkerType.ReferenceMarker);
            while (done == false)
            {
                num++;
                done = true;
                string newLabel = string.Format("RM{0}", num);
                foreach (RemarkItem item in flagMarkerList)
                {
                    string LabelCompare = item.Label;
                    if (item.Tag.GetType() == typeof(ReferenceMarkerData))
                    {
                        LabelCompare = ((ReferenceMarkerData)item.Tag).UniqueLabel;
                    }
                    if (LabelCompare == newLabel)
                    {
                        done = false;
                        break;
                    }
                }

                // The search also ends once num reaches the configured maximum, whether or not
                // that label is free.
                if (num >= Settings.Default.MaxReferenceMarkerCount)
                {
                    done = true;
                }
            }
            // append point
            ReferenceMarkerType refMarkerType = (ReferenceMarkerType)(-1);
            // The stored location is the sensor coordinate passed in, not the canvas click point.
            ReferencePoint referenceLocation = new ReferencePoint(sensorLocation.X, sensorLocation.Y);
            // get measured sensor value
            string unitOfValue = "";
            // Type and unit follow the side. If the side is neither Left nor Right, the type stays
            // the -1 cast and the unit stays empty.
            if (sensorPosition == HorizontalPosition.Left)
            {
                refMarkerType = ReferenceMarkerType.PressureLeft;
                unitOfValue = this.PressureUnitTextLeft;
            }
            else if (sensorPosition == HorizontalPosition.Right)
            {
                refMarkerType = ReferenceMarkerType.PressureRight;
                unitOfValue = this.PressureUnitTextRight;
            }
            // The note shows the value with one decimal, for example 12.345 becomes "12.3".
            string noteText = string.Format(this.GetPageStringResource("ReferenceMarkerDefaultTextFormat"), sensorValue.ToString("F1"), PressureUnitText);
            // FrameIndex ties the marker to the frame shown at click time;
            // SwitchFlagMarkerVisibility later uses it.
            ReferenceMarkerItem refMarker = new ReferenceMarkerItem(
                string.Format("RM{0}", num),
                noteText,
                refMarkerType,
                referenceLocation,
                (float)sensorValue,
                unitOfValue)
            {
                FrameIndex = this.CurrentFrame
            };
            // compute relative position on canvas (0-1) because canvas not have size measured after init
            var x = (float)(flagPosOnCanvas.X / canvas.ActualWidth);
            // Example: a click at (150,75) on a 300 by 300 canvas gives (0.5,0.25), which still
            // maps correctly after the canvas is resized.
            var y = (float)(flagPosOnCanvas.Y / canvas.ActualHeight);
            // put flag on canvas and add tag as content to flag
            Point relativeLocationOnCanvas = new Point(x, y);
            // The flag goes on the canvas before the record is updated, so it appears even while
            // AddReferenceMarker is still awaited.
            InsertFlagMarker(canvas, relativeLocationOnCanvas, ref refMarker);
            // add to remarks list

            await AddReferenceMarker(refMarker);
        }

        /// <summary>
        /// Builds the visual flag for refMarker, adds it to the canvas and registers it under
        /// refMarker.FrameIndex. Any exception is logged and swallowed. A failure after
        /// Children.Add leaves the flag on the canvas but possibly absent from the frame
        /// dictionary.
        /// </summary>
        private void InsertFlagMarker(Canvas canvas, Point relPos, ref ReferenceMarkerItem refMarker)
        {
            try
            {
                FlagMarker flag = new FlagMarker(canvas, refMarker)
                {
                    Location = new Point(relPos.X, relPos.Y)
                };

                flag.SetMode(IsSetFlagMode);
                // Detaching before attaching ensures the click handler is subscribed exactly once
                // even if this flag instance was wired before.
                flag.OnClickFlagmarker -= NewFlag_OnClickFlagmarker;
                flag.OnClickFlagmarker += NewFlag_OnClickFlagmarker;
                canvas.Children.Add(flag);
                // flag is in canvas now, update its position
                flag.UpdateCanvasPosition();

                AddFlagMarkerToFrame(ref flag, refMarker.FrameIndex);
            }
            catch (Exception ex)
            {
                Logger.LogException("InsertFlagMarker(...) failed!", ex);
            }
        }

        /// <summary>
        /// Preview handler, so it sees clicks before the item's children do. Clicks that land
        /// inside a ComboBox of the item are left to the combo box and trigger no jump.
        /// </summary>
        private async void CompareRMListViewItem_PreviewMouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            try
            {
                // prevent if click in combo box
                DependencyObject dep = e.OriginalSource as DependencyObject;

                if (dep != null && FindParent<ComboBox>(dep) != null)
                {
                    return;
                }
                await HandleCompareRMListViewItemSelected(sender as ListViewItem, e);
            }
            catch (Exception ex)
            {
                Logger.LogException("CompareRMListViewItem_PreviewMouseLeftButtonDown(...) failed!", ex);
            }
        }

        private async void CompareRMListViewItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }


        /// <summary>
        /// Ignores clicks while the analysis frame is shown. On the current-recording side of a
        /// comparison it sends A to the proxy and jumps locally to B's frame. Otherwise the click
        /// position picks the side: the left 31% of the item width selects A and the rest selects
        /// B.
        /// </summary>
        private async Task HandleCompareRMListViewItemSelected(ListViewItem item, MouseEventArgs e)
        {
            if (this.IsAnalyseComputedFrameShown)
            {
                return;
            }
            try
            {
                object dataContext = item?.DataContext;
                CompareModel compPair = dataContext as CompareModel;

                if (compPair != null)
                {
                    if (this.VisuPressApp.IsComparisionModeRunning || this.VisuPressApp.IsComparisionModeStarting == true)
                    {
                        if (this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording)
                        {
                            // recorder jump to frame and send it
                            if (compPair.SelectedA != null)
                            {
                                ReferenceMarkerItem refMarker = new ReferenceMarkerItem(compPair.SelectedA);
                                await this.VisuPressApp.ProxySend_NotifyReferenceMarkerItems(null, refMarker);
                            }
                            if (compPair.SelectedB != null)
                            {
                                await SetCurrentFrameAsync(compPair.SelectedB.FrameIndex);
                            }
                            return;
                        }
                    }

                    // ist Mauspositionen innerhalb des Item
                    Point mousePos = e.GetPosition(item);
                    // Example: an item 200 wide gives a threshold of 62, so a click at x=50 jumps
                    // to A's frame and one at x=100 jumps to B's.
                    if (mousePos.X <= (item.ActualWidth / 100.0) * 31)
                    {
                        if (compPair.SelectedA != null)
                        {
                            System.Console.WriteLine($"Mausposition (relativ zum Item): X={mousePos.X}, Y={mousePos.Y} -> jump to A");
                            await SetCurrentFrameAsync(compPair.SelectedA.FrameIndex);
                        }
                    }
                    else
                    {
                        if (compPair.SelectedB != null)
                        {
                            System.Console.WriteLine($"Mausposition (relativ zum Item): X={mousePos.X}, Y={mousePos.Y} -> jump to B");
                            await SetCurrentFrameAsync(compPair.SelectedB.FrameIndex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("HandleCompareRMListViewItemSelected(...) failed!", ex);
            }
        }

        /// <summary>
        /// Walks up the visual tree starting at the child's parent, so the child itself is never
        /// returned. Returns null when no ancestor is of type T.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            return parent as T;
        }

        /// <summary>
        /// Hovering an item sends marker A with the extra true argument when this instance is the
        /// current-recording side of a comparison. In every case where the item carries a
        /// CompareModel, the pair's flags are then winked.
        /// </summary>
        private async void CompareRMListViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            object dataContext = (sender as ListViewItem)?.DataContext;

            if (dataContext is CompareModel compPair)
            {
                if (this.VisuPressApp.IsComparisionModeRunning || this.VisuPressApp.IsComparisionModeStarting == true)
                {
                    if (this.VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording)
                    {
                        if (compPair.SelectedA == null)
                        {
                            return;
                        }
                        // every selection of compare marker will be send with Notification
                        ReferenceMarkerItem refMarker_A = new ReferenceMarkerItem(compPair.SelectedA);

                        await this.VisuPressApp.ProxySend_NotifyReferenceMarkerItems(null, refMarker_A, true);
                    }
                }
                WinkFlagMarker(compPair);
            }
        }

        /// <summary>
        /// Finds a flag by the element Name derived from the Guid, searching the left canvas first
        /// and then the right. Returns the first match, or null for Guid.Empty or when no flag
        /// matches.
        /// </summary>
        private FlagMarker GetFlagMarkerById(Guid markerId)
        {
            if (markerId.Equals(Guid.Empty))
            {
                return null;
            }
            FlagMarker flagMarkerFound = null;
            foreach (var item in this.FlagMarkerCanvasLeft.Children)
            {
                if (item.GetType() == typeof(FlagMarker))
                {
                    if (((FlagMarker)item).Name == FlagMarker.GetFlagMarkerNameFromGuid(markerId))
                    {
                        flagMarkerFound = (FlagMarker)item;
                        break;
                    }
                }
            }
            if (flagMarkerFound == null)
            {
                foreach (var item in this.FlagMarkerCanvasRight.Children)
                {
                    if (item.GetType() == typeof(FlagMarker))
                    {
                        if (((FlagMarker)item).Name == FlagMarker.GetFlagMarkerNameFromGuid(markerId))
                        {
                            flagMarkerFound = (FlagMarker)item;
                            break;
                        }
                    }
                }
            }
            return flagMarkerFound;
        }

        /// <summary>
        /// Lässt zwei zu vergleichende FlagMarker simultan hin und her wedeln
        /// </summary>
        /// <param name="compPair"></param>
        private void WinkFlagMarker(CompareModel compPair)
        {
            // Both A and B must be selected; with either missing, neither flag is animated.
            if (compPair == null)
            {
                return;
            }

            if (compPair.SelectedA == null)
            {
                return;
            }

            if (compPair.SelectedB == null)
            {
                return;
            }

            // A marker that has no flag on either canvas yields null, which the single-flag
            // overload ignores.
            FlagMarker flagMarkerA = GetFlagMarkerById(compPair.SelectedA.Id);

            FlagMarker flagMarkerB = GetFlagMarkerById(compPair.SelectedB.Id);

            WinkFlagMarker(flagMarkerA);
            WinkFlagMarker(flagMarkerB);
        }

        /// <summary>
        /// Swings one flag around a pivot 15% from its left and 80% from its top. Three
        /// back-and-forth swings between -20 and +20 degrees take 150 ms each way, 900 ms in total,
        /// and a second storyboard then returns the angle to 0 in 150 ms.
        /// </summary>
        private void WinkFlagMarker(FlagMarker flagMarker)
        {
            if (flagMarker == null) return;

            // 1. Setze RenderTransformOrigin auf die Richtung deiner Linie (0 = links, 1 = rechts)
            double originX = 0.15; // 15% von links
            double originY = 0.8; // 80% von oben

            flagMarker.RenderTransformOrigin = new Point(originX, originY);

            // 2. Stelle sicher, dass ein RotateTransform vorhanden ist
            if (!(flagMarker.RenderTransform is RotateTransform))
            {
                // Any RenderTransform other than a RotateTransform is replaced, because the
                // storyboards target RenderTransform.Angle.
                flagMarker.RenderTransform = new RotateTransform(0);
            }

            // 3. Animation vorwärts (z.B. von -20° bis +20°, 3x hin und her)
            var animForward = new DoubleAnimation
            {
                From = -20,
                To = 20,
                Duration = TimeSpan.FromMilliseconds(150),
                AutoReverse = true,
                RepeatBehavior = new RepeatBehavior(3)
            };

            // 4. Animation zurück (von 20° auf 0°)
            var animBackward = new DoubleAnimation
            {
                To = 0,
                Duration = TimeSpan.FromMilliseconds(150)
            };

            // 5. Animation starten
            var sb = new Storyboard();
            Storyboard.SetTarget(animForward, flagMarker);
            Storyboard.SetTargetProperty(animForward, new PropertyPath("RenderTransform.Angle"));

            sb.Children.Add(animForward);
            // With AutoReverse the forward animation ends and holds at -20 degrees. The backward
            // animation has no From, so it starts from that held value and eases to 0.
            sb.Completed += (s, e) =>
            {
                // 6. Nach den Vorwärts- und Rückwärtsbewegungen: zurück auf 0°
                var sbBack = new Storyboard();
                Storyboard.SetTarget(animBackward, flagMarker);
                Storyboard.SetTargetProperty(animBackward, new PropertyPath("RenderTransform.Angle"));
                sbBack.Children.Add(animBackward);
                sbBack.Begin();
            };
            sb.Begin();
        }

        /// <summary>
        /// A click that reaches this handler removes the flag from its canvas and then removes the
        /// matching reference marker from the record by Id. Senders whose exact type is not
        /// FlagMarker are ignored.
        /// </summary>
        private async void NewFlag_OnClickFlagmarker(object sender, MouseButtonEventArgs e)
        {
            if (typeof(FlagMarker) != sender.GetType())
            {
                return;
            }
            FlagMarker marker = (FlagMarker)sender;
            if (marker != null)
            {
                marker.RemoveFromCanvas();
            }

            await this.RemoveReferenceMarker(marker.Id);
        }

        /// <summary>
        /// Builds a ReferenceMarkerItem for each reference marker remark in the current record,
        /// with the frame index from GetFrameIndexFromMarker. If an exception occurs, it is logged
        /// and the items collected up to that point are returned.
        /// </summary>
        private List<ReferenceMarkerItem> GetAllReferencMarkerItems()
        {
            List<ReferenceMarkerItem> lstRefMarker = new List<ReferenceMarkerItem>();
            try
            {
                foreach (RemarkItem item in this.CurrentDataRecord.RemarkList.FindAll(it => it.IsMarker && it.MarkerType == MarkerType.ReferenceMarker))
                {
                    int frameIndex = GetFrameIndexFromMarker(item);
                    ReferenceMarkerItem refMarkerItem = new ReferenceMarkerItem(item)
                    {
                        FrameIndex = frameIndex
                    };
                    lstRefMarker.Add(refMarkerItem);
                }

            }
            catch (Exception ex)
            {
                Logger.LogException("GetAllReferencMarkerItems(...) failed!", ex);
            }
            return lstRefMarker;
        }
    }
}
