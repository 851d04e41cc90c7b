/*
 * Manages the reference markers of a seat-mat measurement. Flag markers are pinned on a canvas
 * over the sensor view while set-flag mode is on, stored per frame, and shown only for the current
 * frame when playback is not running. The same markers fill two compare lists, A and B, and the
 * pairs of linked markers built from them. Selection handlers save a pair and jump to a frame only
 * after a preview mouse or key event has set m_bCompareRM_UserChange, and they always clear it
 * afterwards, so selection changes made by code are ignored. When this instance is the current
 * recording in a comparison, list A comes from the reference record and selections of A are sent
 * to the peer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Helpers;
using VisuPressPlugins;
using VisuPress.CoreTypes;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;
using MeasuringComponents.Pressure.MatrixSensor;
using Point = System.Windows.Point;
using Point2U = Microsoft.WindowsAPICodePack.DirectX.Direct2D1.Point2U;

namespace VisuPress.SeatMat
{
    /// <summary>
    /// Interaktionslogik für Measurement.xaml
    /// </summary>
    public partial class Measurement : SeatMatPageBase, ISupportDataVisualization2Plugin, ISupportGeneralStatisticData2Plugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        /// <summary>
        /// Returns a placeholder entry followed by one item per reference-marker remark, each with
        /// its resolved frame index. The placeholder (label "-", empty Id, value 0) gives the combo
        /// boxes a "no marker" choice, and AssignCompareMarkerPair relies on it being at index 0 of
        /// CompareListB. If an exception occurs, it is logged and the items collected so far are
        /// returned, so callers never receive null.
        /// </summary>
        private List<ReferenceMarkerItem> GetCurrentRecordReferenceMarkerItems()
        {
            var refMarkers = new List<ReferenceMarkerItem>();

            try
            {
                // Other code treats an empty Id or the label "-" as this placeholder and skips it
                // when pairing or searching for the nearest marker.
                refMarkers.Add(new ReferenceMarkerItem(label: "-", text: "", refMarkerType: ReferenceMarkerType.Undefined) { Id = Guid.Empty, SensorValue = 0.0f });

                foreach (var remark in RemarkList.FindAll(it => it.IsMarker && it.MarkerType == MarkerType.ReferenceMarker))
                {
                    int frameIndex = GetFrameIndexFromMarker(remark);
                    var refMarker = new ReferenceMarkerItem(remark) { FrameIndex = frameIndex };
                    refMarkers.Add(refMarker);
                }
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException(string.Format("GetCurrentRecordReferenceMarkerItems(...) failed!"), ex);
            }

            return refMarkers;
        }

        #region Sub Methods: Update Compare Pairs

        /// <summary>
        /// The lists must be replaced before the pairs are rebuilt, because pairs hold references
        /// to the items of the new lists and find partners by Id in CompareListB.
        /// </summary>
        private async Task UpdateCompareMarkerPairs()
        {
            await RefreshCompareMarkerLists();

            ReloadCompareMarkerPairs();
        }
        private async Task RefreshCompareMarkerLists()
        {
            // In a running or starting comparison where this instance is the current recording, A
            // holds the reference record's markers and B holds this record's markers.
            if (VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording
                && (VisuPressApp.IsComparisionModeStarting || VisuPressApp.IsComparisionModeRunning))
            {
                List<ReferenceMarkerItem> referenceItems = await GetReferenceRecordReferenceMarkerItems();
                CompareListA = new ObservableCollection<ReferenceMarkerItem>(referenceItems);
                CompareListB = new ObservableCollection<ReferenceMarkerItem>(GetCurrentRecordReferenceMarkerItems());
            }
            else
            {
                // Outside that comparison case, both lists show this record's markers. Each call
                // creates new item objects, so A and B do not share instances.
                CompareListA = new ObservableCollection<ReferenceMarkerItem>(GetCurrentRecordReferenceMarkerItems());
                CompareListB = new ObservableCollection<ReferenceMarkerItem>(GetCurrentRecordReferenceMarkerItems());
            }

            // The collection properties are replaced rather than changed, so bindings must be told
            // to pick up the new objects.
            NotifyPropertyChanged("CompareListA");
            NotifyPropertyChanged("CompareListB");
        }
        private void ReloadCompareMarkerPairs()
        {
            // Pairs are rebuilt from scratch on every reload, so pairs added by hand and never
            // linked do not survive a reload.
            CompareMarkerPairs.Clear();

            for (int i = 0; i < CompareListA.Count; i++)
            {
                var selectedA = CompareListA[i];

                // The links are copied with ToList, so the loop iterates over a fixed snapshot of
                // CoMarkerIds.
                foreach (Guid coMarkerId in selectedA.CoMarkerIds.ToList())
                {
                    // Empty link Ids (the placeholder) are skipped, and so are Ids with no match
                    // in list B.
                    if (coMarkerId.Equals(Guid.Empty)) continue;

                    var selectedB = CompareListB.FirstOrDefault(it => it.Id == coMarkerId);
                    if (selectedB == null) continue;

                    var comparePair = new CompareModel() { SelectedA = selectedA, SelectedB = selectedB };

                    // Each (A Id, B Id) combination is added once. For example, if A1 lists B2
                    // twice, only one A1–B2 pair is created.
                    if (CompareMarkerPairs.FirstOrDefault(item => item.SelectedA.Id.Equals(selectedA.Id) && item.SelectedB.Id.Equals(selectedB.Id)) == null)
                    {
                        CompareMarkerPairs.Add(comparePair);
                    }
                }
            }
        }



        /// <summary>
        /// Adds an empty pair row. The user fills in A and B through the combo boxes, and that
        /// triggers the save.
        /// </summary>
        private void AddNewComparePair()
        {
            CompareMarkerPairs.Add(new CompareModel());
        }

        /// <summary>
        /// The links are cleared and persisted before the pair leaves the list, so the removal is
        /// stored in the record and not only in the view.
        /// </summary>
        private async void RemoveComparePair(CompareModel comparePair)
        {
            if (comparePair == null) return;

            comparePair.ClearCompareLinks();

            await SaveCompareMarkerPair(comparePair);

            CompareMarkerPairs.Remove(comparePair);
        }


        #endregion

        #region Sub Methods: Save CompareMarkerPair
        /// <summary>
        /// Persists one pair. In the comparison case, A is first sent to the peer. The Tag of each
        /// selected item is then copied onto the remark in the current record with the same Id, and
        /// the whole record is saved. Returns the result of that save. If A and B have the same Id,
        /// B's Tag is written last and wins.
        /// </summary>
        private async Task<bool> SaveCompareMarkerPair(CompareModel comparePair)
        {
            if ((VisuPressApp.IsComparisionModeRunning || VisuPressApp.IsComparisionModeStarting)
                && VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording
                && comparePair.SelectedA != null)
            {
                var refMarker = new ReferenceMarkerItem(comparePair.SelectedA);
                await VisuPressApp.ProxySend_NotifyReferenceMarkerItems(null, refMarker, false);
            }

            foreach (var remark in CurrentDataRecord.RemarkList)
            {
                if (remark.MarkerType == MarkerType.ReferenceMarker)
                {
                    if (comparePair.SelectedA != null && remark.Id.Equals(comparePair.SelectedA.Id))
                    {
                        remark.Tag = comparePair.SelectedA.Tag;
                    }

                    if (comparePair.SelectedB != null && remark.Id.Equals(comparePair.SelectedB.Id))
                    {
                        remark.Tag = comparePair.SelectedB.Tag;
                    }
                }
            }

            return await SaveCurrentRecordDataAsync(null, true);
        }

        /// <summary>
        /// Sets B to the marker in CompareListB closest to A. If FindNearestReferenceMarker finds
        /// nothing (A is the placeholder, or there is no other real candidate), B falls back to the
        /// placeholder at index 0.
        /// </summary>
        private void AssignCompareMarkerPair(CompareModel compPair)
        {
            if (compPair == null) return;
            if (compPair.SelectedA == null) return;

            var nearest = FindNearestReferenceMarker(compPair.SelectedA);

            if (nearest == null)
            {
                compPair.SelectedB = CompareListB[0];
                return;
            }

            compPair.SelectedB = nearest;
        }

        #endregion

        #region Event Methods
        /// <summary>
        /// Marks the next selection change as made by the user. The SelectionChanged handlers act
        /// only while this flag is set.
        /// </summary>
        private void CompareRM_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            m_bCompareRM_UserChange = true;
        }
        private void CompareRM_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            m_bCompareRM_UserChange = true;
        }
        /// <summary>
        /// Looks up the template part named "Popup" and widens the dropdown to 280
        /// device-independent units. If the template has no such part, nothing changes.
        /// </summary>
        private void CompareRM_DropDownOpened(object sender, EventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            var popup = cb.Template.FindName("Popup", cb) as Popup;

            if (popup != null)
            {
                popup.Width = 280;
            }
        }


        /// <summary>
        /// After a user change of A, the pair is saved first. In the comparison case, A is sent to
        /// the peer instead of moving this view. Otherwise this view jumps to A's frame. Neither
        /// action happens while a computed analysis frame is shown.
        /// </summary>
        private async void CompareRM_SelectionAChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }

            if (m_bCompareRM_UserChange)
            {

                try
                {
                    if (!(sender is ComboBox comboBox)) return;
                    if (comboBox.DataContext == null) return;

                    if (comboBox.DataContext is CompareModel comparePair)
                    {
                        await SaveCompareMarkerPair(comparePair);

                        if ((VisuPressApp.IsComparisionModeRunning || VisuPressApp.IsComparisionModeStarting)
                            && VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording)
                        {
                            if (comparePair.SelectedA == null) return;

                            if (!IsAnalyseComputedFrameShown)
                            {
                                var refMarker = new ReferenceMarkerItem(comparePair.SelectedA);
                                await VisuPressApp.ProxySend_NotifyReferenceMarkerItems(null, refMarker, false);
                            }

                            return;
                        }

                        if (comparePair.SelectedA == null) return;

                        if (!IsAnalyseComputedFrameShown)
                        {
                            await SetCurrentFrameAsync(comparePair.SelectedA.FrameIndex, false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    await VisuPress.Logging.Logger.LogExceptionAsync(string.Format("CompareRM_SelectionAChanged(...) failed unexpected!"), ex);
                }
                finally
                {
                    // The flag is reset on every path, including early returns and exceptions, so
                    // the next change made by code is not taken as a user change.
                    m_bCompareRM_UserChange = false;
                }
            }
        }

        /// <summary>
        /// Works like the A handler, but B always belongs to this record, so it jumps locally to
        /// B's frame with no peer notification.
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
                    if (!(sender is ComboBox comboBox)) return;
                    if (comboBox.DataContext == null) return;

                    if (comboBox.DataContext is CompareModel comparePair)
                    {
                        await SaveCompareMarkerPair(comparePair);

                        if (comparePair.SelectedB == null) return;

                        if (!IsAnalyseComputedFrameShown)
                        {
                            await SetCurrentFrameAsync(comparePair.SelectedB.FrameIndex, false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    await VisuPress.Logging.Logger.LogExceptionAsync(string.Format("CompareRM_SelectionBChanged(...) failed unexpected!"), ex);
                }
                finally
                {
                    m_bCompareRM_UserChange = false;
                }
            }
        }
        #endregion

        #region Sub Methods
        /// <summary>
        /// Returns the real marker in CompareListB whose Location is closest to the given marker by
        /// straight-line distance. The placeholder and the marker itself are skipped. Returns null
        /// for a placeholder input or when there are no candidates. For example, with A at (10,10)
        /// and candidates at (13,14), distance 5, and (10,20), distance 10, the first is chosen. On
        /// a tie, the strict comparison keeps the earlier candidate.
        /// </summary>
        private ReferenceMarkerItem FindNearestReferenceMarker(ReferenceMarkerItem refMarker)
        {
            if (refMarker.Id.Equals(Guid.Empty)) return null;
            if (refMarker.Label == "-") return null;

            ReferenceMarkerItem result = null;
            double minDistance = double.MaxValue;

            Point refPoint = new Point(refMarker.Location.X, refMarker.Location.Y);

            foreach (var candidate in CompareListB)
            {
                if (candidate.Id.Equals(Guid.Empty) || candidate.Label == "-") continue;
                if (candidate.Id.Equals(refMarker.Id)) continue;

                Point candidatePoint = new Point(candidate.Location.X, candidate.Location.Y);
                double distance = (refPoint - candidatePoint).Length;

                if (distance < minDistance)
                {
                    minDistance = distance;
                    result = candidate;
                }
            }

            return result;
        }
        #endregion

        #region Event Methods
        /// <summary>
        /// A click from a button toggles the mode locally, then forwards the button name and
        /// IsSetFlagMode to the comparison peer. A call with a null sender comes from the proxy.
        /// There, e.Handled chooses the state: false activates, true deactivates. The proxy path
        /// does not forward again.
        /// </summary>
        private async void SetMarkerMode_Click(object sender, RoutedEventArgs e)
        {
            if (sender != null)
            {
                if (!IsSetFlagMode)
                {
                    ActivateSetFlagMode(true);
                }
                else
                {
                    DeactivateSetFlagMode(true);
                }

                await VisuPressApp.ProxySend_NotifyPressVisCmdMenuButtonForComparision((sender as Button).Name, IsSetFlagMode);
            }
            else if (sender == null && e != null) // Set from proxy
            {
                if (!e.Handled)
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
        /// The change is queued on the dispatcher at DataBind priority, so IsSetFlagMode and the
        /// cursor change after this method returns. The mode is stored in GeneralSettings only when
        /// doSaveState is true.
        /// </summary>
        private void ActivateSetFlagMode(bool doSaveState = false)
        {
            Dispatcher.InvokeAsync(() =>
            {

                IsSetFlagMode = true;

                SubGridDevice0.Cursor = AddFlagMarkerCursor;
                SetReferenceMarkerModeButton.Foreground = (SolidColorBrush)FindResource("CmdBarBtnDownForeground");
                SetReferenceMarkerModeButton.Background = (SolidColorBrush)FindResource("CmdBarBtnDownBackground");

                UpdateSetFlagModeOnFagMarkers();

                if (doSaveState)
                {
                    GeneralSettings.IsReferenceMarkerEditSelected = IsSetFlagMode;
                }

            }, DispatcherPriority.DataBind);
        }

        /// <summary>
        /// Mirrors ActivateSetFlagMode. It restores the cross cursor and the button's up colours
        /// with a transparent background.
        /// </summary>
        private void DeactivateSetFlagMode(bool doSaveState = false)
        {
            Dispatcher.InvokeAsync(() =>
            {

                IsSetFlagMode = false;

                SubGridDevice0.Cursor = System.Windows.Input.Cursors.Cross;
                SetReferenceMarkerModeButton.Foreground = (SolidColorBrush)FindResource("CmdBarBtnUpForeground");
                SetReferenceMarkerModeButton.Background = new SolidColorBrush(Colors.Transparent);

                UpdateSetFlagModeOnFagMarkers();

                if (doSaveState)
                {
                    GeneralSettings.IsReferenceMarkerEditSelected = IsSetFlagMode;
                }

            }, DispatcherPriority.DataBind);
        }
        #endregion

        #region Sub Methods: Noraml Activate/Calling
        /// <summary>
        /// Applies the stored setting without writing it back, because the value was just read from
        /// GeneralSettings.
        /// </summary>
        private void RestoreSetFlagMode()
        {
            if (GeneralSettings.IsReferenceMarkerEditSelected)
            {
                ActivateSetFlagMode();
            }
            else
            {
                DeactivateSetFlagMode();
            }
        }

        /// <summary>
        /// Passes the current mode to every flag on the canvas. The exact type check means
        /// subclasses of FlagMarker are not updated.
        /// </summary>
        private void UpdateSetFlagModeOnFagMarkers()
        {
            if (FlagMarkerCanvas != null)
            {
                foreach (var child in FlagMarkerCanvas.Children)
                {
                    if (child.GetType() == typeof(FlagMarker))
                    {
                        ((FlagMarker)child).SetMode(IsSetFlagMode);
                    }
                }
            }
        }
        #endregion



#region Flag Marker
        /// <summary>
        /// The flags are copied to a list first, because removing from Children while enumerating
        /// it would throw.
        /// </summary>
        private void ClearFlagMarkerOnCanvas()
        {
            if (FlagMarkerCanvas != null)
            {
                List<FlagMarker> flagmarkerOnCanvas = FlagMarkerCanvas.Children.OfType<FlagMarker>().ToList();
                flagmarkerOnCanvas.ForEach(fm => FlagMarkerCanvas.Children.Remove(fm));
            }
        }

        /// <summary>
        /// m_dictFlagMarker maps a frame index to the flags pinned on that frame. A missing key or
        /// a null list is replaced by a new one-element list, and otherwise the flag is appended.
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
                    m_dictFlagMarker[frameIndex] = new List<FlagMarker>() { flagMarker };
                }
            }
            else
            {
                m_dictFlagMarker.Add(frameIndex, new List<FlagMarker>() { flagMarker });
            }
        }

        /// <summary>
        /// During playback, the whole canvas is hidden and individual flags are left untouched.
        /// Otherwise the canvas is shown, and each flag is set to Visible if its frame equals
        /// m_CurrentFrame and Collapsed if not. For example, flags on frames 3 and 7 with the
        /// current frame 7 leave only the frame-7 flags visible.
        /// </summary>
        private async Task SwitchFlagMarkerVisibility()
        {
            if (m_dictFlagMarker == null) return;

            if (CurrentPlayMode != PlayMode.Play)
            {
                if (FlagMarkerCanvas.Visibility != System.Windows.Visibility.Visible)
                {
                    FlagMarkerCanvas.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                if (FlagMarkerCanvas.Visibility != System.Windows.Visibility.Hidden)
                {
                    FlagMarkerCanvas.Visibility = System.Windows.Visibility.Hidden;
                }
                return;
            }

            await Dispatcher.InvokeAsync(async () =>
            {
                try
                {
                    foreach (var item in m_dictFlagMarker)
                    {
                        Visibility vis = System.Windows.Visibility.Collapsed;

                        if (item.Key == m_CurrentFrame)
                        {
                            vis = System.Windows.Visibility.Visible;
                        }

                        foreach (var fm in item.Value)
                        {
                            fm.Visibility = vis;
                        }
                    }
                }
                catch (Exception ex)
                {
                    await VisuPress.Logging.Logger.LogExceptionAsync(string.Format("SwitchFlagMarkerVisibility(...) failed unexpected!"), ex);
                }
            }, DispatcherPriority.DataBind);
        }


        #region UI_Events

        /// <summary>
        /// Pins a flag only in set-flag mode. The sensor value under the mouse is clamped to zero
        /// or more, and MousePos is used as the sensor cell of the new marker.
        /// </summary>
        private void FlagMarker_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            if (IsSetFlagMode == false) return;

            HorizontalPosition outputHorizontalPosition = HorizontalPosition.Undefined;
            Point posOnCanvas = e.GetPosition(FlagMarkerCanvas);

            double sensorValue = SensorValueOnMousePoint(0, outputHorizontalPosition);

            if (sensorValue < 0) sensorValue = 0;

            PinFlagMarkerOnCanvas(FlagMarkerCanvas, posOnCanvas, outputHorizontalPosition, MousePos, sensorValue);
        }

        /// <summary>
        /// Refuses to pin once the record holds MaxReferenceMarkerCount reference markers and shows
        /// a dialog instead. Otherwise it picks a free label, builds the marker item for the
        /// current frame, places the flag at a position relative to the canvas, and stores it
        /// through AddReferenceMarker.
        /// </summary>
        private async void PinFlagMarkerOnCanvas(Canvas canvas, Point flagPosOnCanvas, HorizontalPosition sensorPosition, Point2U sensorLocation, double sensorValue)
        {

            if (CurrentDataRecord.RemarkList.FindAll(it => it.IsMarker == true && it.MarkerType == MarkerType.ReferenceMarker).Count >= global::VisuPress.Properties.Settings.Default.MaxReferenceMarkerCount)
            {
                await new MessageDialog(GetPageStringResource("MaxRefMarkerCountReachedDialogText"), GetPageStringResource("MaxRefMarkerCountReachedDialogTitle"), MessageBoxButton.OK, MessageBoxImage.None, System.Windows.MessageBoxResult.None).ShowAsync(false);
                return;
            }

            // Determin next free index for reference marker label
            int nextFreeIndex = 0;
            bool indexFound = false;

            var references = CurrentDataRecord.RemarkList.FindAll(it => it.IsMarker == true && it.MarkerType == MarkerType.ReferenceMarker);

            // Looks for the smallest free "RMn" label, starting at 1. A remark's UniqueLabel is
            // used when its Tag is ReferenceMarkerData. For example, with RM1 and RM3 taken, index
            // 1 collides and index 2 is chosen. The search stops at MaxReferenceMarkerCount even
            // if that label is already taken.
            while (!indexFound)
            {
                nextFreeIndex++;

                indexFound = true;

                string rmLabel = string.Format("RM{0}", nextFreeIndex);

                foreach (var rm in references)
                {
                    var norefLabel = rm.Label;

                    if (rm.Tag.GetType() == typeof(ReferenceMarkerData))
                    {
                        norefLabel = ((ReferenceMarkerData)rm.Tag).UniqueLabel;
                    }

                    if (norefLabel == rmLabel)
                    {
                        indexFound = false;
                        break;
                    }
                }

                if (nextFreeIndex >= global::VisuPress.Properties.Settings.Default.MaxReferenceMarkerCount)
                {
                    indexFound = true;
                }
            }

            ReferenceMarkerType myRefType = ReferenceMarkerType.Undefined;

            ReferencePoint sensorLocationRef = new ReferencePoint(sensorLocation.X, sensorLocation.Y);

            string sensorPositionStr = "";

            myRefType = ReferenceMarkerType.Generic;

            sensorPositionStr = PressureUnitTextDevice0;


            // The default text shows the sensor value with one decimal, followed by the pressure
            // unit.
            string labelMarkerString = string.Format(GetPageStringResource("ReferenceMarkerDefaultTextFormat"), sensorValue.ToString("F1"), PressureUnitText);
            ReferenceMarkerItem myFlagValues = new ReferenceMarkerItem(label: string.Format("RM{0}", nextFreeIndex), text: labelMarkerString, refMarkerType: myRefType, sensorLocation: sensorLocationRef, sensorValue: (float)sensorValue, bodyLocation: sensorPositionStr);
            myFlagValues.FrameIndex = CurrentFrame;


            // The position is stored as a fraction of the canvas size, so the flag keeps its place
            // when the canvas is resized. For example, a click at X=150 on a 300-wide canvas gives
            // relX 0.5.
            float relX = (float)(flagPosOnCanvas.X / canvas.ActualWidth);
            float relY = (float)(flagPosOnCanvas.Y / canvas.ActualHeight);

            InsertFlagMarker(canvas, new Point(relX, relY), ref myFlagValues);

            await AddReferenceMarker(myFlagValues);

        }

        /// <summary>
        /// Creates the flag control for a marker, adds it to the canvas, aligns it with the
        /// visualizer's rotation plus 90 degrees, and registers it under the marker's frame. Any
        /// failure is logged and the flag is not registered.
        /// </summary>
        private void InsertFlagMarker(Canvas canvas, Point relPos, ref ReferenceMarkerItem refMarker)
        {
            try
            {
                FlagMarker newFlag = new FlagMarker(canvas, refMarker);
                newFlag.Location = new Point(relPos.X, relPos.Y);

                newFlag.SetMode(IsSetFlagMode);

                // Unsubscribing before subscribing guarantees a single click handler per flag.
                newFlag.OnClickFlagmarker -= NewFlag_OnClickFlagmarker;
                newFlag.OnClickFlagmarker += NewFlag_OnClickFlagmarker;

                canvas.Children.Add(newFlag);

                newFlag.UpdateRotatedCanvasPosition(rotationAngle: VizViewSingleton.GetVisualizer(0).RotationAngle + 90);

                AddFlagMarkerToFrame(ref newFlag, refMarker.FrameIndex);
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException(string.Format("InsertFlagMarker(...) failed!"), ex);
            }
        }
#endregion
#endregion


        #region Compare Reference Marker Extensions

        /// <summary>
        /// Clicks that start inside a ComboBox of the row are ignored, so opening or choosing from
        /// a dropdown does not also trigger a frame jump.
        /// </summary>
        private async void CompareRMListViewItem_PreviewMouseLeftButtonDown(object sender, MouseEventArgs e)
        {

            try
            {
                if (e.OriginalSource is DependencyObject source && FindParent<ComboBox>(source) != null)
                {
                    return;
                }

                await HandleCompareRMListViewItemSelected(sender as ListViewItem, e);
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException(string.Format("CompareRMListViewItem_PreviewMouseLeftButtonDown(...) failed!"), ex);
            }
        }

        private async void CompareRMListViewItem_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// Nothing happens while a computed analysis frame is shown. In the comparison case, A is
        /// sent to the peer and this view jumps to B. Otherwise the click position decides the
        /// jump: the left 31% of the row goes to A and the rest to B. For example, on a 400-wide
        /// row a click at X ≤ 124 jumps to A.
        /// </summary>
        private async Task HandleCompareRMListViewItemSelected(ListViewItem item, MouseEventArgs e)
        {

            if (IsAnalyseComputedFrameShown == true) return;

            try
            {
                if (!(item?.DataContext is CompareModel compPair))
                {
                    return;
                }

                if ((VisuPressApp.IsComparisionModeRunning || VisuPressApp.IsComparisionModeStarting)
                    && VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording)
                {
                    if (compPair.SelectedA != null)
                    {
                        var refMarker = new ReferenceMarkerItem(compPair.SelectedA);
                        await VisuPressApp.ProxySend_NotifyReferenceMarkerItems(null, refMarker, false);
                    }

                    if (compPair.SelectedB != null)
                    {
                        await SetCurrentFrameAsync(compPair.SelectedB.FrameIndex, false);
                    }

                    return;
                }

                Point position = e.GetPosition(item);

                if (position.X <= item.ActualWidth / 100 * 31)
                {
                    if (compPair.SelectedA != null)
                    {
                        Console.WriteLine(string.Format("Mausposition (relativ zum Item): X={0}, Y={1} -> jump to A", position.X, position.Y));
                        await SetCurrentFrameAsync(compPair.SelectedA.FrameIndex, false);
                    }
                }
                else if (compPair.SelectedB != null)
                {
                    Console.WriteLine(string.Format("Mausposition (relativ zum Item): X={0}, Y={1} -> jump to B", position.X, position.Y));
                    await SetCurrentFrameAsync(compPair.SelectedB.FrameIndex, false);
                }
            }
            catch (Exception ex)
            {
                VisuPress.Logging.Logger.LogException(string.Format("HandleCompareRMListViewItemSelected(...) failed!"), ex);
            }
        }

        #endregion


        /// <summary>
        /// Walks up the visual tree, starting at the child's parent, and returns the first ancestor
        /// of type T, or null if there is none. The child itself is never returned.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            while (parentObject != null && !(parentObject is T))
            {
                parentObject = VisualTreeHelper.GetParent(parentObject);
            }

            return parentObject as T;
        }
    }
}
