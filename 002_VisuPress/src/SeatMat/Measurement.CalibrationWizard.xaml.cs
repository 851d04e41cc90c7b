/*
 * Drives the pressure-calibration wizard for the seat-mat measurement page, along with editing of
 * the record description, scale-edit backups and play-view frame positioning. NextStep moves the
 * wizard between steps and sets m_eCalibrationState. SetupCalibration merges incoming sensor
 * frames into m_arrCurrentCalibratedThresholds according to the calibration state passed to it.
 * When the last step is reached, SetNewCalibration copies those working thresholds into
 * CurrentDeviceSetInfo and ResetScaleLimits derives the displayed min/max scale. Tara values and
 * calibration-age/lifetime checks go through ConnectionManager.Measure and the sensor property
 * bytes, and any failure is logged and reported as false rather than thrown.
 */
using FtdiCommunication.MatrixSensor.Pressure;
using Helpers;
using Helpers.Extensions;
using MasterDataComponents;
using Microsoft.Win32;
using System.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using Talmevio.AppConstructionKit;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress.SeatMat
{
#region PageDescription

    /// <summary>
    /// View (ctrl.) of SeatMat (WPF) plugin.
    /// </summary>
    /// <seealso cref="VisuPress.SeatMat.SeatMatPageBase" />
    public partial class Measurement
    {
        /// <summary>
        /// Cancelling only stops the calibration; unlike reaching the last step in NextStep, it
        /// does not call SetNewCalibration, so the working thresholds are not pushed into
        /// CurrentDeviceSetInfo here.
        /// </summary>
        private void CalibrationWizardCancelButton_Clicked(object sender, RoutedEventArgs e)
        {
            // Cancel calibration
            StopDevicePairCalibration();
        }

        /// <summary>
        /// Advances exactly one step from m_CurrentCalibrationStep; once that reaches
        /// m_LastCalibrationStep, NextStep commits the calibration instead of showing another page.
        /// </summary>
        private async void CalibrationWizardNextButton_Clicked(object sender, MouseEventArgs e)
        {
            // Go to next calibration step                       
            await NextStep(m_CurrentCalibrationStep + 1);
        }

        /// <summary>
        /// Gets the current calibrated thresholds from sensor.
        /// </summary>
        public SensorThresholdParameters[] CurrentCalibratedThresholds
        {
            // Returns the working array itself rather than a copy, so callers such as LoadTara
            // write straight into the thresholds the wizard is accumulating.
            get { return m_arrCurrentCalibratedThresholds; }
        }

        /// <summary>
        /// Called with one sensor frame at a time. The frame is dropped unless device info exists,
        /// a sensor is defined at the index, and that index is the one selected by
        /// TaraPressureForSensor. The matching state then decides how the frame is merged: tara
        /// keeps a per-cell maximum, neutral replaces the values, and maximum keeps one scalar
        /// maximum. Any other state leaves the thresholds unchanged.
        /// </summary>
        private void SetupCalibration(PressureCalibrationState calibState, float[] sensorValues, int nSensorConnectionIndex)
        {
            // Setup calibration
            if (CurrentDeviceSetInfo == null)
            {
                return;
            }

            if (CurrentDeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex) == null)
            {
                return;
            }

            // Only the connection chosen by TaraPressureForSensor is calibrated; frames from every
            // other connection are ignored.
            if (TaraPressureForSensor != nSensorConnectionIndex)
            {
                return;
            }

            if (calibState == PressureCalibrationState.TaraPressure)
            {
                float[] arrTaraThresholds = m_arrCurrentCalibratedThresholds[nSensorConnectionIndex].TaraThresholds;
                // Merges the frame cell by cell as a running maximum, so the tara holds the
                // highest reading seen while unloaded; for example, tara {2, 5} with frame {3, 4}
                // becomes {3, 5}. The loop is bounded by the frame length, so the frame must not
                // be longer than the tara array.
                for (int i = 0; i < sensorValues.Length; i++)
                {
                    arrTaraThresholds[i] = Math.Max(arrTaraThresholds[i], sensorValues[i]);
                }

                m_arrCurrentCalibratedThresholds[nSensorConnectionIndex].SetTaraThresholds(arrTaraThresholds);
            }

            if (calibState == PressureCalibrationState.NeutralPressureLeft)
            {
                // Overwrites the neutral thresholds with the whole frame, so the last frame
                // received in this state is the one kept.
                m_arrCurrentCalibratedThresholds[nSensorConnectionIndex].SetNeutralThresholds(sensorValues);
            }

            if (calibState == PressureCalibrationState.MaximumPressure)
            {
                // Starts from the stored maximum, which NextStep zeroes on entering step 2, so the
                // result is the peak over every frame since then; for example, stored 0 and frames
                // peaking at 812.4 give 812.4.
                float tmpMaximum = m_arrCurrentCalibratedThresholds[nSensorConnectionIndex].MaxSensorValue;
                for (int i = 0; i < sensorValues.Length; i++)
                {
                    tmpMaximum = Math.Max(tmpMaximum, sensorValues[i]);
                }

                // NOTE: Prevent problems because of zero as maximum!
                if ((int)tmpMaximum == 0)
                {
                    tmpMaximum = 1;
                }

                m_arrCurrentCalibratedThresholds[nSensorConnectionIndex].MaxSensorValue = tmpMaximum;
            }
        }

        /// <summary>
        /// Any exception from the client call is logged and turned into false, so callers only ever
        /// see a boolean.
        /// </summary>
        public async Task<bool> SaveTara(int sensorConnectionIndex, float[] newTaraValues)
        {
            // Save tara info
            try
            {
                return await ConnectionManager.Measure.SaveTaraToClient(sensorConnectionIndex, newTaraValues);
            }
            catch (Exception ex)
            {
                Logger.LogException("SetTaraInfo(...) failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// Returns true without loading when no sensor is defined at the index, since there is
        /// nothing to match. Otherwise it returns true only when a tara was applied, and false when
        /// no tara exists, the serial number differs, the values are all zero, or an exception
        /// occurs.
        /// </summary>
        public async Task<bool> LoadTara(int sensorConnectionIndex)
        {
            // Load tara info
            try
            {
                if (!CurrentDeviceSetInfo.IsSensorDataDefined(sensorConnectionIndex))
                {
                    return true;
                }

                KeyValuePair<string, float[]>? taraInfo = await ConnectionManager.Measure.GetTaraInfoFromClient(sensorConnectionIndex);
                if (taraInfo != null)
                {
                    // The pair's key is compared with the sensor's serial number, so a stored tara
                    // is only accepted for the same sensor it was saved for.
                    if (taraInfo.Value.Key == CurrentDeviceSetInfo.GetSensorDataByIndex(sensorConnectionIndex).SensorSerialNumber)
                    {
                        // An all-zero tara is treated as if none were stored and leads to the
                        // false result below.
                        if (!ArrayHelper.IfAll(taraInfo.Value.Value, 0))
                        {
                            // Show info message
                            if (!Properties.Settings.Default.DontShowAgain_LoadedTaraQuestion)
                            {
                                MessageDialogEx LoadedTaraQuestion = new MessageDialogEx(GetPageStringResource("LoadedTaraQuestionText"),
                                    GetPageStringResource("LoadedTaraQuestionTitle"),
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk,
                                    MessageBoxResult.OK,
                                    GetPageStringResource("DontShowAgainInformationText"),
                                    false);

                                await LoadedTaraQuestion.ShowAsync();
                                Properties.Settings.Default.DontShowAgain_LoadedTaraQuestion = LoadedTaraQuestion.CheckboxChecked;
                            }

                            // Reserve the match of tara
                            CurrentDeviceSetInfo.GetSensorDataByIndex(sensorConnectionIndex).SensorThresholdParameters.SetTaraThresholds(taraInfo.Value.Value);
                            // The tara is written into both the device's sensor data and the
                            // working calibration array so the two stay consistent.
                            CurrentCalibratedThresholds[sensorConnectionIndex].SetTaraThresholds(taraInfo.Value.Value);

                            return true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("LoadTara(...) failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// Returns true when there is nothing to warn about or no sensor at the index. It returns
        /// false when the hint dialog was shown or an exception occurred. The calibration-date
        /// check and the lifetime check run independently, and their texts are merged into one
        /// dialog.
        /// </summary>
        public async Task<bool> CheckLastCalibrationDateAndLifeTimeInfo(int sensorConnectionIndex)
        {
            // Check dates and information about sensor.
            try
            {
                if (!CurrentDeviceSetInfo.IsSensorDataDefined(sensorConnectionIndex))
                {
                    return true;
                }

                // The empty initial arrays are replaced by the TryGetValue out values; only the
                // found flags decide whether the bytes are used.
                byte[] arrSensorLastCalibration = new byte[0];
                bool bLastCalibratedFound = CurrentDeviceSetInfo.GetSensorDataByIndex(sensorConnectionIndex).SensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_LASTCALIBRATED, out arrSensorLastCalibration);

                byte[] arrSensorLifeTimeInfo = new byte[0];
                bool bLifeTimeInfoFound = CurrentDeviceSetInfo.GetSensorDataByIndex(sensorConnectionIndex).SensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_LIFETIMEINFO, out arrSensorLifeTimeInfo);

                byte[] arrSensorLifeTimeInfoLimit = new byte[0];
                bool bLifeTimeInfoLimitFound = CurrentDeviceSetInfo.GetSensorDataByIndex(sensorConnectionIndex).SensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_LIFETIMEINFOLIMIT, out arrSensorLifeTimeInfoLimit);

                bool bShowLastCalibrationDateWarning = false;
                string msgTextCalibrationDate = "";
                bool bShowLifeTimeInfoWarning = false;
                string msgTextLifeTimeInfo = "";

                string sensorSerialNumber = CurrentDeviceSetInfo.GetSensorDataByIndex(sensorConnectionIndex).SensorSerialNumber;

                if (bLastCalibratedFound)
                {
                    // The timestamp is decoded with the device setup's endianness, while the
                    // lifetime values below use BaseConstants.CommunicationIsBigEndian; an
                    // undecodable timestamp (null) just skips the date check.
                    DateTime? tmpLastCalibrationDate = TransferData.GetTimestampFromBytes(arrSensorLastCalibration, ConnectionManager.DeviceSetup.CommunicationEndianess);
                    if (tmpLastCalibrationDate != null)
                    {
                        DateTime theLastCalibrationDate = tmpLastCalibrationDate.Value.AsUniversalTime();
                        TimeSpan durationSinceLastCalibration = DateTime.UtcNow - theLastCalibrationDate;
                        // Example: with the setting at 365 days and the last calibration 400.6
                        // days ago, the warning fires and the "F0" text reads "401".
                        TimeSpan configuredDate = TimeSpan.FromDays(Properties.Settings.Default.LastCalibratedThresholdInDays);

                        if (durationSinceLastCalibration > configuredDate)
                        {
                            bShowLastCalibrationDateWarning = true;
                            string lastDuration = durationSinceLastCalibration.TotalDays.ToString("F0");
                            msgTextCalibrationDate = string.Format(GetPageStringResource("CalibrationDateText"), sensorSerialNumber, lastDuration);
                            await Logger.LogWarnAsync($"CheckLastCalibrationDateAndLifeTimeInfo(...): " + msgTextCalibrationDate);
                        }
                    }
                }

                if (bLifeTimeInfoFound && bLifeTimeInfoLimitFound)
                {
                    // Both values are read as unsigned 32-bit integers from offset 0; reaching the
                    // limit already warns, for example 5000 used against a limit of 5000.
                    uint actualValue = TransferData.ConvertBytesTo<uint>(arrSensorLifeTimeInfo, 0, BaseConstants.CommunicationIsBigEndian);
                    uint maxValue = TransferData.ConvertBytesTo<uint>(arrSensorLifeTimeInfoLimit, 0, BaseConstants.CommunicationIsBigEndian);

                    if (actualValue >= maxValue)
                    {
                        bShowLifeTimeInfoWarning = true;
                        msgTextLifeTimeInfo = string.Format(GetPageStringResource("LifeTimeInfoText"), sensorSerialNumber);
                        await Logger.LogWarnAsync($"CheckLastCalibrationDateAndLifeTimeInfo(...): " + msgTextLifeTimeInfo);
                        if (bShowLastCalibrationDateWarning)
                        {
                            // The line break is added only when both warnings fire, separating the
                            // date text from the lifetime text in the combined message.
                            msgTextCalibrationDate += Environment.NewLine;
                        }
                    }
                }

                if (bShowLastCalibrationDateWarning || bShowLifeTimeInfoWarning)
                {
                    // One dialog carries both texts as format arguments; whichever warning did not
                    // fire contributes an empty string.
                    MessageDialog LastCalibrationHint = new MessageDialog(string.Format(GetPageStringResource("CalibrationHintDialogText"), msgTextCalibrationDate, msgTextLifeTimeInfo), GetPageStringResource("CalibrationHintDialogTitle"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Asterisk,
                        MessageBoxResult.OK);

                    await LastCalibrationHint.ShowAsync();
                    return false;
                }

                return true;

            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync("CheckLastCalibrationDateAndLifeTimeInfo(...) failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// Sets the new calibration.
        /// </summary>
        /// <param name="newSensorThresholdParameters">The new sensor threshold parameters.</param>
        /// <returns></returns>
        public bool SetNewCalibration(SensorThresholdParameters[] newSensorThresholdParameters)
        {
            // Confirm calibration   
            try
            {
                // A null array is rejected before anything is changed.
                if (newSensorThresholdParameters == null)
                {
                    return false;
                }

                // Walks every connection of the device set; a connection is updated only when both
                // a sensor and a new entry exist for it. The device data and the working array
                // each receive their own newly constructed instance built from the entry, so
                // neither holds the caller's object.
                for (int i = 0; i < CurrentDeviceSetInfo.SensorConnectionCount; i++)
                {
                    if (CurrentDeviceSetInfo.GetSensorDataByIndex(i) != null && newSensorThresholdParameters[i] != null)
                    {
                        if (i < newSensorThresholdParameters.Length)
                        {
                            CurrentDeviceSetInfo.GetSensorDataByIndex(i).SensorThresholdParameters = new SensorThresholdParameters(newSensorThresholdParameters[i]);
                            m_arrCurrentCalibratedThresholds[i] = new SensorThresholdParameters(newSensorThresholdParameters[i]);
                        }
                        else
                        {
                            m_arrCurrentCalibratedThresholds[i] = new SensorThresholdParameters(CurrentDeviceSetInfo.GetSensorDataByIndex(i).MatrixSize);
                        }
                    }
                }

                // The scale limits are recomputed from the full argument, including entries whose
                // connection had no sensor.
                ResetScaleLimits(newSensorThresholdParameters);

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogException("SetNewCalibration(...) failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// Sets the displayed maximum to the largest MaxSensorValue over all non-null entries,
        /// floored at 0. The minimum starts at that maximum and is lowered by any smaller neutral
        /// threshold. Example: maxima 812.4 and 640 with a smallest neutral value of 3.2 give
        /// "812.4" and "3.2"; if every entry is null, both show "0.0".
        /// </summary>
        private void ResetScaleLimits(SensorThresholdParameters[] newSensorThresholdParameters)
        {
            // Reset the limits of scale.
            if (newSensorThresholdParameters == null)
            {
                return;
            }

            m_MaxNmScale = 0;
            for (int i = 0; i < newSensorThresholdParameters.Length; i++)
            {
                if (newSensorThresholdParameters[i] != null)
                {
                    m_MaxNmScale = Math.Max(m_MaxNmScale, newSensorThresholdParameters[i].MaxSensorValue);
                }
            }

            m_MinNmScale = m_MaxNmScale;
            for (int i = 0; i < newSensorThresholdParameters.Length; i++)
            {
                if (newSensorThresholdParameters[i] != null)
                {
                    foreach (float nmTuple in newSensorThresholdParameters[i].NeutralThresholds)
                    {
                        if (nmTuple < m_MinNmScale)
                        {
                            m_MinNmScale = nmTuple;
                        }
                    }
                }
            }

            MaxNmScale = m_MaxNmScale.ToString("F1");
            MinNmScale = m_MinNmScale.ToString("F1");
        }

        /// <summary>
        /// Negative steps are ignored and returned unchanged without touching
        /// m_CurrentCalibrationStep. Any other value becomes the current step. A step at or past
        /// m_LastCalibrationStep commits and ends the calibration. Smaller steps update the
        /// picture, text, statistic highlighting and navigation colours, and the method returns the
        /// step it ended on.
        /// </summary>
        private async Task<int> NextStep(int currentStep)
        {
            if (currentStep < 0)
            {
                return currentStep;
            }

            m_CurrentCalibrationStep = currentStep;

            #region Reset Calibration values and end calibration
            // Reset Calibration values and end calibration
            if (m_CurrentCalibrationStep >= m_LastCalibrationStep)
            {
                // Confirm
                SetNewCalibration(m_arrCurrentCalibratedThresholds);

                StopDevicePairCalibration();

                // Check and synchronize, if program has found differences between view and program values
                await RefreshIsDevicePairCalibrated();

                return m_CurrentCalibrationStep;

            }
            #endregion

            CalibrationWizardHeadline.Text = GetPageStringResource("CalibrationWizardHeadline");

            // Each step owns two navigation TextBlocks, so step 2 maps to indexes 4 and 5 and the
            // next pair to 6 and 7. The next-step text comes from the first block of the next
            // pair; when no next pair exists (for example step 3 with eight blocks), the current
            // block's text is used.
            int elemIndex = m_CurrentCalibrationStep * 2;
            int elemIndex2 = elemIndex + 1;
            int elemNextIndex = elemIndex2 + 1;
            int elemNextIndex2 = elemNextIndex + 1;
            string strNextStep = "";
            if (elemNextIndex < m_NavStepButtons.Count)
            {
                strNextStep = m_NavStepButtons[elemNextIndex].Text;
            }
            else
            {
                strNextStep = m_NavStepButtons[elemIndex].Text;
            }

            switch (m_CurrentCalibrationStep)
            {
                case 0:
                // The default label shares the preparation page, so any step number without its
                // own case shows step 0's content.
                default:
                    m_eCalibrationState = PressureCalibrationState.Beginning;
                    CalibrationWizardStepPicture.Source = ImageUtil.GetImageSourceFromResource("calib_step_0.png");
                    CalibrationWizardStepDescription.Text = string.Format(GetPageStringResource("CalibrationWizardPreparationText"), strNextStep);

                    ResetStatisticViewRowHighlighting(StatisticViewRow.All, 0);
                    ResetStatisticViewRowHighlighting(StatisticViewRow.All, 1);

                    // Reset complete statistic now
                    ResetCompleteStatisticNow();                    
                    break;

                case 1:
                    // The working calibration is reset and awaited before the state switches to
                    // TaraPressure.
                    await ResetCalibration();
                    m_eCalibrationState = PressureCalibrationState.TaraPressure;
                    CalibrationWizardStepPicture.Source = ImageUtil.GetImageSourceFromResource("calib_step_1.png");
                    CalibrationWizardStepDescription.Text = string.Format(GetPageStringResource("CalibrationWizardNeutralPressureText"), strNextStep);

                    // Highlight minimum(s) within the neutral space
                    ResetStatisticViewRowHighlighting(StatisticViewRow.All, 0);  // Reset all
                    ResetStatisticViewRowHighlighting(StatisticViewRow.All, 1);  // Reset all
                    SetStatisticViewRowHighlighting(StatisticViewRow.Minimum, 0, new SolidColorBrush(Colors.DarkCyan));	// Special highlight: Tara (minimum pressure calibration)
                    SetStatisticViewRowHighlighting(StatisticViewRow.Minimum, 1, new SolidColorBrush(Colors.DarkCyan));	// Special highlight: Tara (minimum pressure calibration)

                    // Reset complete statistic now
                    ResetCompleteStatisticNow();
                    break;

                case 2:
                    // Only zero the max values because min viewed value should only increase in case of later enter case 1
                    for (int i = 0; i < m_arrCurrentCalibratedThresholds.Length; i++)
                    {
                        // Each array entry is dereferenced here, so every slot must be non-null at
                        // this point; tara and neutral values are left as they are.
                        m_arrCurrentCalibratedThresholds[i].MaxSensorValue = 0;
                    }

                    m_eCalibrationState = PressureCalibrationState.MaximumPressure;
                    CalibrationWizardStepDescription.Text = string.Format(GetPageStringResource("CalibrationWizardMaxPressureText"), strNextStep);
                    CalibrationWizardStepPicture.Source = ImageUtil.GetImageSourceFromResource("calib_step_2.png");

                    // Highlight maximum
                    ResetStatisticViewRowHighlighting(StatisticViewRow.All, 0);  // Reset all
                    ResetStatisticViewRowHighlighting(StatisticViewRow.All, 1);  // Reset all
                    SetStatisticViewRowHighlighting(StatisticViewRow.Maximum, 0, new SolidColorBrush(Colors.Red));
                    SetStatisticViewRowHighlighting(StatisticViewRow.Maximum, 1, new SolidColorBrush(Colors.Red));

                    // Reset complete statistic now
                    ResetCompleteStatisticNow();
                    break;

                case 3:
                    // Unlike the earlier steps, this one does not reset the statistic, so the
                    // values gathered in step 2 stay visible.
                    m_eCalibrationState = PressureCalibrationState.Finishing;
                    CalibrationWizardStepDescription.Text = GetPageStringResource("CalibrationWizardPreparationFinishText");
                    CalibrationWizardStepPicture.Source = ImageUtil.GetImageSourceFromResource("calib_step_3.png");

                    // Reset highlight
                    ResetStatisticViewRowHighlighting(StatisticViewRow.All, 0);  // Reset all
                    ResetStatisticViewRowHighlighting(StatisticViewRow.All, 1);  // Reset all
                    break;
            }


            // Marks the current pair enabled and finished and enables the next pair. The flags are
            // never cleared here, so earlier steps stay finished; the next pair is assumed to be
            // complete whenever its first index exists.
            m_StepEnabled[elemIndex] = true;
            m_StepEnabled[elemIndex2] = true;
            m_StepFinished[elemIndex] = true;
            m_StepFinished[elemIndex2] = true;
            if (elemNextIndex < m_StepEnabled.Count)
            {
                m_StepEnabled[elemNextIndex] = true;
                m_StepEnabled[elemNextIndex2] = true;
            }

            // Restyles every block: only the first block of the current pair is underlined. The
            // colour is chosen in this order: finished, then enabled, then disabled.
            for (int i = 0; i < m_NavStepButtons.Count; i++)
            {
                TextBlock navButton = m_NavStepButtons[i];
                if (elemIndex == i)
                {
                    navButton.TextDecorations = TextDecorations.Underline;
                }
                else
                {
                    navButton.TextDecorations = null;
                }

                if (m_StepEnabled[i])
                {
                    if (m_StepFinished[i])
                    {
                        navButton.Foreground = (SolidColorBrush)FindResource("CalibrationNavigation.FinishedStepColor");
                    }
                    else
                    {
                        navButton.Foreground = (SolidColorBrush)FindResource("CalibrationNavigation.EnabledStepColor");
                    }
                }
                else
                {
                    navButton.Foreground = (SolidColorBrush)FindResource("CalibrationNavigation.DisabledStepColor");
                }
            }

            return m_CurrentCalibrationStep;
        }

        /// <summary>
        /// The step number is parsed from the block's name starting at the fifth character, so a
        /// five-character name ending in "2" yields step 2. Only steps 0–3 are accepted, and the
        /// click is ignored unless the clicked block is enabled.
        /// </summary>
        private async void CalibNav_Tapped(object sender, MouseButtonEventArgs e)
        {

         
            if (sender.GetType().Equals(typeof(TextBlock)))
            {
                TextBlock textBlock = (TextBlock)sender;
                if (textBlock.Name == null)
                {
                    return;
                }

                if (textBlock.Name.Length <= 4)
                {
                    return;
                }

                int clickedStep = Convert.ToInt32((((TextBlock)sender).Name).Substring(4));
                if (clickedStep < 0 || clickedStep > 3)
                {
                    return;
                }

                int nStepIndex = m_NavStepButtons.IndexOf(textBlock);

                if (m_StepEnabled[nStepIndex])
                {
                    int newCurrentStep = await NextStep(clickedStep);

                    // When the chosen step is the last real one, all navigation flags are cleared
                    // so hovering and further taps are ignored. After a one-second pause the
                    // method moves one step further, which makes NextStep commit the calibration.
                    if ((newCurrentStep + 1) >= m_LastCalibrationStep) 
                    {
                        // Disable all navigation for a short time
                        for (int i = 0; i < m_NavStepButtons.Count; i++)
                        {
                            m_StepEnabled[i] = false;
                        }

                        // After a short delay enter last page
                        await Task.Delay(1000);
                        await NextStep(newCurrentStep + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Hover colouring covers both blocks of a step's pair: an even index pairs with the next
        /// one and an odd index with the previous one (4 and 5, for example). Only the upper bound
        /// needs checking because an odd index minus one is never negative.
        /// </summary>
        private void CalibNav_PointerEntered(object sender, MouseEventArgs e)
        {
            // Update text of link
            if (!sender.GetType().Equals(typeof(TextBlock)))
            {
                return;
            }

            TextBlock textBlock = (TextBlock)sender;

            int nStepIndex = m_NavStepButtons.IndexOf(textBlock);
            if (nStepIndex == -1)
            {
                return;
            }

            int nStepIndex2 = nStepIndex + 1;
            if (nStepIndex % 2 != 0)
            {
                nStepIndex2 = nStepIndex - 1;
            }

            if (m_StepEnabled[nStepIndex])
            {
                m_NavStepButtons[nStepIndex].Foreground = (SolidColorBrush)FindResource("CalibrationNavigation.HoveredStepColor");
                if (nStepIndex2 < m_NavStepButtons.Count)
                {
                    m_NavStepButtons[nStepIndex2].Foreground = (SolidColorBrush)FindResource("CalibrationNavigation.HoveredStepColor");
                }
            }
        }

        /// <summary>
        /// Restores the partner pair to its finished or enabled colour based on the hovered block's
        /// flags; disabled blocks are skipped, just as they were on enter.
        /// </summary>
        private void CalibNav_PointerExited(object sender, MouseEventArgs e)
        {
            // Update text of link
            if (!sender.GetType().Equals(typeof(TextBlock)))
            {
                return;
            }

            TextBlock textBlock = (TextBlock)sender;

            int nStepIndex = m_NavStepButtons.IndexOf(textBlock);
            if (nStepIndex == -1)
            {
                return;
            }

            int nStepIndex2 = nStepIndex + 1;
            if (nStepIndex % 2 != 0)
            {
                nStepIndex2 = nStepIndex - 1;
            }

            if (m_StepEnabled[nStepIndex])
            {
                if (m_StepFinished[nStepIndex])
                {
                    m_NavStepButtons[nStepIndex].Foreground = (SolidColorBrush)FindResource("CalibrationNavigation.FinishedStepColor");
                    if (nStepIndex2 < m_NavStepButtons.Count)
                    {
                        m_NavStepButtons[nStepIndex2].Foreground = (SolidColorBrush)FindResource("CalibrationNavigation.FinishedStepColor");
                    }
                }
                else
                {
                    m_NavStepButtons[nStepIndex].Foreground = (SolidColorBrush)FindResource("CalibrationNavigation.EnabledStepColor");
                    if (nStepIndex2 < m_NavStepButtons.Count)
                    {
                        m_NavStepButtons[nStepIndex2].Foreground = (SolidColorBrush)FindResource("CalibrationNavigation.EnabledStepColor");
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the current loaded filename.
        /// </summary>
        public string CurrentLoadedFilename
        {
            // The setter raises change notification even when the value is unchanged.
            get { return m_CurrentLoadedFilename; }
            set
            {
                m_CurrentLoadedFilename = value;
                NotifyPropertyChanged("CurrentLoadedFilename");
            }
        }

        /// <summary>
        /// Determines how the text box changed operation is performed.
        /// </summary>
        private void FileDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Live validation happens only in live mode. The text turns red when it matches either
            // RegexUtil filter; otherwise it is black while keyboard-focused and dark green when
            // not.
            if (!this.IsLiveModeRunning)
            {
                return;
            }

            var senderControl = (TextBox)sender;

            //The text is rather generic, so it may apply to several controls, not just those described in the method header.
            if (RegexUtil.RgxFilterNonASCII.IsMatch(senderControl.Text) || RegexUtil.RgxFilterInvalidFileName.IsMatch(senderControl.Text))
            {
                senderControl.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                if (senderControl.IsKeyboardFocused)
                {
                    senderControl.Foreground = new SolidColorBrush(Colors.Black);
                }
                else
                {
                    senderControl.Foreground = new SolidColorBrush(Colors.DarkGreen);
                }
            }
        }

        /// <summary>
        /// Determines the process when the mouse cursor is clicked to make the text changeable.
        /// </summary>
        private void FileDescription_ChangeStarted(object sender, RoutedEventArgs e)
        {
            // Switches to the editing look. For the description box it also records the backup
            // that Escape restores and that the description setter compares against.
            var senderControl = (TextBox)sender;
            senderControl.Background = new SolidColorBrush(Colors.White);
            senderControl.Foreground = new SolidColorBrush(Colors.Black);

            if (sender == this.FileDescription)
            {
                CurrentLoadedRecordDescription_BACKUP = CurrentLoadedRecordDescription;
            }
        }

        /// <summary>
        /// Determines the process when the mouse cursor is released to confirm and save the entered data.
        /// </summary>
        private async void FileDescription_ChangeFinished(object sender, RoutedEventArgs e)
        {
            // In live mode every match of the two filters is replaced by a space; other modes keep
            // the text as typed. Play mode then saves the record. The Return key also calls this
            // directly, and that call is not awaited.
            var senderControl = (TextBox)sender;

            //Exception: No character filtering takes place in PlayMode (username)
            if (IsLiveModeRunning)
            {
                if (RegexUtil.RgxFilterNonASCII.IsMatch(senderControl.Text) || RegexUtil.RgxFilterInvalidFileName.IsMatch(senderControl.Text))
                {
                    senderControl.Text = RegexUtil.RgxFilterNonASCII.Replace(senderControl.Text, " ");

                    senderControl.Text = RegexUtil.RgxFilterInvalidFileName.Replace(senderControl.Text, " ");
                }
            }

            senderControl.Background = new SolidColorBrush(Colors.WhiteSmoke);
            senderControl.Foreground = new SolidColorBrush(Colors.DarkGreen);

            // save new comment during player mode
            if (IsPlayModeRunning)
            {
                await this.SaveCurrentRecordDataAsync(null, true);
            }
        }

        /// <summary>
        /// Gets a value indicating whether is file description enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is file description enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsFileDescriptionEnabled
        {
            get
            {
                // The description is disabled in none and record modes and enabled in every other
                // mode; FileDescriptionVisibility's setter raises this property's change
                // notification.
                if (IsNoneModeRunning || IsRecordModeRunning)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets or sets the file description visibility.
        /// </summary>
        public Visibility FileDescriptionVisibility
        {
            get
            {
                return m_FileDescriptionVisibility;
            }
            set
            {
                m_FileDescriptionVisibility = value;
                NotifyPropertyChanged("FileDescriptionVisibility");
                NotifyPropertyChanged("IsFileDescriptionEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the current loaded record comment.
        /// </summary>
        public string CurrentLoadedRecordDescription
        {
            get
            {
                // During play mode or while play mode is starting, the loaded record's description
                // takes precedence over the backing field when a record exists.
                string remark = m_CurrentLoadedRecordDescription;

                if (this.IsPlayModeRunning || StartingPlayMode)
                {
                    if (CurrentDataRecord != null)
                    {
                        remark = CurrentDataRecord.RecordDescription;
                    }
                }
                return remark;
            }
            set
            {
                // The backing field is always updated, and the record is also updated in play mode
                // so both stay in step. The box shows the editing look while the value differs
                // from the backup and returns to the idle WhiteSmoke/DarkGreen look once it
                // matches again.
                m_CurrentLoadedRecordDescription = value;

                if (this.IsPlayModeRunning || StartingPlayMode)
                {
                    if (CurrentDataRecord != null)
                    {
                        CurrentDataRecord.RecordDescription = value;
                    }
                }

                NotifyPropertyChanged("CurrentLoadedRecordDescription");
                //Change Tooltip Text dependent on Textboxcontent
                NotifyPropertyChanged("CurrentLoadedRecordDescriptionTooltipText");
                NotifyPropertyChanged("RemarkLabelText");
                if (CurrentLoadedRecordDescription_BACKUP != value)
                {
                    FileDescription.Background = new SolidColorBrush(Colors.White);
                    FileDescription.Foreground = new SolidColorBrush(Colors.Black);
                }
                else
                {
                    FileDescription.Background = new SolidColorBrush(Colors.WhiteSmoke);
                    FileDescription.Foreground = new SolidColorBrush(Colors.DarkGreen);
                }
            }
        }

        /// <summary>
        /// Get Text of a tooltip of the description textbox control. Includes usage information in respect of the current ConnectionMode
        /// </summary>
        /// <value>
        /// The text of the current loaded record comment tooltip.
        /// </value>
        public string CurrentLoadedRecordDescriptionTooltipText
        {
            get
            {
                // Combines the current description with a fixed resource text on the next line, so
                // the tooltip changes whenever the description notifies.
                return CurrentLoadedRecordDescription + Environment.NewLine + Properties.SeatMatMeasurementPage.CurrentLoadedRecordDescriptionTooltip_Text;
            }
        }

        /// <summary>
        /// Return commits the description (for that box only) and drops focus from any sender.
        /// Escape restores the matching backup and then drops focus; a scale value is restored only
        /// while its automatic scaling is off.
        /// </summary>
        private void TextBox_PressKey(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (sender == FileDescription)
                {
                    FileDescription_ChangeFinished(FileDescription, new RoutedEventArgs());
                }

                Keyboard.ClearFocus();
            }
            else if (e.Key == Key.Escape)
            {
                if (sender == MaxScaleValueEdit && !this.AutoMaxScale)
                {
                    MAXSCALE = MAXSCALE_BACKUP;
                }
                else if (sender == MinScaleValueEdit && !this.AutoMinScale)
                {
                    MINSCALE = MINSCALE_BACKUP;
                }
                else if (sender == FileDescription)
                {
                    CurrentLoadedRecordDescription = CurrentLoadedRecordDescription_BACKUP;
                }
                Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// Runs on keyboard focus and saves the scale backups that Escape restores, using the same
        /// automatic-scale conditions so backup and restore always pair up.
        /// </summary>
        private void ScaleValueEdit_ManipulationStarted(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (sender == MaxScaleValueEdit && !this.AutoMaxScale)
            {
                MAXSCALE_BACKUP = MAXSCALE;
            }
            else if (sender == MinScaleValueEdit && !this.AutoMinScale)
            {
                MINSCALE_BACKUP = MINSCALE;
            }
        }

        public double MultiplicatorPlayMode { get; set; }
        public int UpdateRatePlayModeInMs { get; set; }

        /// <summary>
        /// The toolbar is initialised first, then playback defaults to a multiplier of 1 and a 1 ms
        /// update rate, and the result tells whether any records exist.
        /// </summary>
        public async Task<bool> InitializePlayView()
        {
            await InitializeAnalyseToolbarBarButtons();

            MultiplicatorPlayMode = 1;
            UpdateRatePlayModeInMs = 1;
            bool boFoundRecords = await HasRecords();
            return boFoundRecords;
        }

        /// <summary>
        /// Gets or sets the current frame.
        /// </summary>
        /// <value>
        /// The current frame.
        /// </value>
        public int CurrentFrame
        {
            get { return this.m_CurrentFrame; }
            set
            {
                // An unchanged value is ignored unless the field holds -1, and -1 is stored as 0;
                // for example, setting -1 while the field is 5 leaves it at 0. Both the time-key
                // label and the frame raise change notification.
                if (((m_CurrentFrame != value) || m_CurrentFrame == -1))
                {
                    if (value == -1)
                    {
                        m_CurrentFrame = 0;
                    }
                    else
                    {
                        m_CurrentFrame = value;
                    }

                    NotifyPropertyChanged("TimeKeyLabelText");
                    NotifyPropertyChanged("CurrentFrame");
                }
            }
        }

        public async Task SetCurrentFrameAsync(int frameIdx, bool forceChange = false)
        {
            // forceChange bypasses the equality check. The player is moved using the property
            // after assignment, so a request for -1 positions it at frame 0. The time key is
            // looked up only when the frame lies within the time-key array, and playback then ends
            // paused with the mass points cleared.
            if (((m_CurrentFrame != frameIdx) || m_CurrentFrame == -1) || forceChange)
            {
                this.CurrentFrame = frameIdx;

                await this.SetPlayerToFrame(this.CurrentFrame);

                if (m_arrFramesTimeKeyLine != null)
                {
                    if (m_CurrentFrame < m_arrFramesTimeKeyLine.Length)
                    {
                        m_MainTimeKey = m_arrFramesTimeKeyLine[m_CurrentFrame];
                        this.ChooseNextTimeKey(m_MainTimeKey);
                    }
                }
                this.CurrentPlayMode= PlayMode.Pause;
                this.ClearVisCtrlsMassPoints();
                if (ShowLiveCop)
                {
                    ClearCopCtrlsMassPoints();
                }
            }
        }

        private async Task ResetPlayerToStart(bool paused = true)
        {
            // Every visualization is reset to 0 first. Passing -1 always gets past the frame
            // guard, because the stored frame is never -1 after the setter's mapping, so the
            // player lands on frame 0 before the scale is refreshed.
            for (int i = 0; i < VizViewSingleton.VisualizationCount; i++)
            {
                this.ResetVisualization(i, 0);
            }

            await this.SetCurrentFrameAsync(-1);
            await this.ScaleChanged(false);
        }
        #endregion
    }
}
