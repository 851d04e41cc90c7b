/*
 * Runs the measurement page's pressure calibration wizard and the editing of the loaded record's
 * description. NextStep is the single place that moves between steps: the Previous and Next
 * buttons and the step labels all call it, and it sets m_CurrentCalibrationStep, the calibration
 * state, the hint picture and text, and the enabled and finished flags of the step labels.
 * SetupCalibration merges one sensor frame into m_arrCurrentCalibratedThresholds according to a
 * calibration state. When the last step is reached, SetNewCalibration copies those working
 * thresholds onto the device set's sensor data and recomputes the scale limits. Tara loading and
 * saving goes through ConnectionManager.Measure, a warning dialog covers calibration age and
 * sensor lifetime, and the description box keeps a backup so Escape can restore it.
 */
using FtdiCommunication.MatrixSensor;
using FtdiCommunication.MatrixSensor.Pressure;
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Helpers.Extensions;
using VisuPress;
using VisuPress.CoreTypes;
using VisuPress.DataTransfer;
using VisuPress.Logging;
using Helpers;
using FtdiCommunication;
using VisuPressPlugins;
using Talmevio.AppConstructionKit.AppControls;
using Talmevio.AppConstructionKit.AppPage;
using Microsoft.Web.WebView2.Wpf;

namespace VisuPress.PlantaPress
{
    /// <summary>
    /// Interaktionslogik für Measurement.xaml
    /// </summary>
    public partial class Measurement : PlantaPressPageBase, VisuPressPlugins.ISupportDataVisualization2Plugin, VisuPressPlugins.ISupportGeneralStatisticData2Plugin
    {
        /// <summary>
        /// Ends the wizard, whether it was cancelled or completed. The statistic labels get their
        /// initial brush back and both the tools and the wizard are hidden. This method never calls
        /// SetNewCalibration, so a cancel leaves the collected values in
        /// m_arrCurrentCalibratedThresholds without applying them.
        /// </summary>
        private void StopDevicePairCalibration()
        {
            this.MaxPressureLabel.Foreground = m_InitialStatisticBrush;
            this.MinPressureLabel.Foreground = m_InitialStatisticBrush;
            this.LeftCurrentMaxPressureText.Foreground = m_InitialStatisticBrush;
            this.LeftCurrentMinPressureText.Foreground = m_InitialStatisticBrush;
            this.RightCurrentMaxPressureText.Foreground = m_InitialStatisticBrush;
            this.RightCurrentMinPressureText.Foreground = m_InitialStatisticBrush;

            // A value of -1 means no step is active. A later Next click then calls NextStep(0) and
            // restarts at the preparation step, and a Previous click passes -2, which NextStep
            // ignores.
            m_CurrentCalibrationStep = -1;
            this.IsVisualizationToolsVisible = false;
            this.IsCalibrationWizardVisible = false;
        }

        /// <summary>
        /// On step 0 this passes -1, which NextStep ignores. Going back from step 2 to step 1 runs
        /// step 1 again, including its awaited ResetCalibration.
        /// </summary>
        private async void CalibrationWizardPreviousButton_Clicked(object sender, System.Windows.Input.MouseEventArgs e)
        {
            await NextStep(m_CurrentCalibrationStep - 1);
        }

        private void CalibrationWizardCancelButton_Clicked(object sender, RoutedEventArgs e)
        {
            this.StopDevicePairCalibration();
        }

        /// <summary>
        /// When the new step reaches m_LastCalibrationStep, NextStep applies the calibration and
        /// closes the wizard instead of showing another step.
        /// </summary>
        private async void CalibrationWizardNextButton_Clicked(object sender, System.Windows.Input.MouseEventArgs e)
        {
            await NextStep(m_CurrentCalibrationStep + 1);
        }

        /// <summary>
        /// Returns the working array itself, not a copy of it. Writes through this property, such
        /// as the one in LoadTara, therefore change the values the wizard will apply.
        /// </summary>
        public SensorThresholdParameters[] CurrentCalibratedThresholds
        {
            get { return m_arrCurrentCalibratedThresholds; }
        }

        /// <summary>
        /// Merges one frame of readings for one sensor connection into its working thresholds. The
        /// method returns without a change unless a device set exists, the connection has sensor
        /// data and the connection equals TaraPressureForSensor. Each state updates a different
        /// part of SensorThresholdParameters.
        /// </summary>
        private void SetupCalibration(PressureCalibrationState calibState, float[] sensorValues, int nSensorConnectionIndex)
        {
            if (this.CurrentDeviceSetInfo == null)
            {
                return;
            }

            if (this.CurrentDeviceSetInfo.GetSensorDataByIndex(nSensorConnectionIndex) == null)
            {
                return;
            }

            if (this.TaraPressureForSensor != nSensorConnectionIndex)
            {
                return;
            }

            // The tara thresholds become an element-wise running maximum. For example, stored
            // {0.2, 0.5} and a frame of {0.4, 0.1} give {0.4, 0.5}. The tara array is indexed up
            // to sensorValues.Length, so it must hold at least as many cells as the frame.
            if (calibState == PressureCalibrationState.TaraPressure)
            {
                float[] arrCombinedBorders = m_arrCurrentCalibratedThresholds[nSensorConnectionIndex].TaraThresholds;

                for (int i = 0; i < sensorValues.Length; i++)
                {
                    arrCombinedBorders[i] = Math.Max(arrCombinedBorders[i], sensorValues[i]);
                }

                m_arrCurrentCalibratedThresholds[nSensorConnectionIndex].SetTaraThresholds(arrCombinedBorders, false);
            }

            // The neutral thresholds are replaced by the latest frame with no accumulation, so the
            // last frame received wins.
            if (calibState == PressureCalibrationState.NeutralPressureLeft)
            {
                m_arrCurrentCalibratedThresholds[nSensorConnectionIndex].SetNeutralThresholds(sensorValues);
            }

            // The maximum runs over every cell and also over earlier frames, because it starts
            // from the stored value. Step 2 of NextStep zeroes that stored value first.
            if (calibState == PressureCalibrationState.MaximumPressure)
            {

                float fMaxSensorValue = m_arrCurrentCalibratedThresholds[nSensorConnectionIndex].MaxSensorValue;

                for (int i = 0; i < sensorValues.Length; i++)
                {
                    fMaxSensorValue = Math.Max(fMaxSensorValue, sensorValues[i]);
                }

                // The cast truncates, so any maximum below 1 is stored as 1. For example, 0.7
                // becomes 1 while 1.3 stays 1.3. A frame that is all zero yields 1 as well.
                if ((int)fMaxSensorValue == 0)
                {
                    fMaxSensorValue = 1f;
                }

                m_arrCurrentCalibratedThresholds[nSensorConnectionIndex].MaxSensorValue = fMaxSensorValue;
            }

        }


        /// <summary>
        /// Forwards the new tara values to the client. Any exception is logged and turned into
        /// false, so callers only ever see a bool.
        /// </summary>
        public async Task<bool> SaveTara(int sensorConnectionIndex, float[] newTaraValues)
        {
            try
            {
                bool bResult = await this.ConnectionManager.Measure.SaveTaraToClient(sensorConnectionIndex, newTaraValues);

                return bResult;
            }
            catch (Exception ex)
            {
                Logger.LogException(string.Format("SetTaraInfo(...) failed!"), ex);
            }

            return false;
        }

        /// <summary>
        /// Returns true when the connection has no sensor defined, because there is nothing to
        /// load, or when a matching tara was applied. It returns false when the client returns no
        /// tara, when the serial number does not match, when every value is zero, or when an
        /// exception occurs.
        /// </summary>
        public async Task<bool> LoadTara(int sensorConnectionIndex)
        {
            try
            {
                if (this.CurrentDeviceSetInfo.IsSensorDataDefined(sensorConnectionIndex) == false)
                {
                    return true;
                }

                KeyValuePair<string, float[]>? taraInfoOpt = await this.ConnectionManager.Measure.GetTaraInfoFromClient(sensorConnectionIndex);
                if (taraInfoOpt.HasValue)
                {
                    KeyValuePair<string, float[]> taraInfo = taraInfoOpt.Value;

                    // A tara made only of zeros is treated as if none were stored, and it is not
                    // applied.
                    bool bAllZero = Helpers.ArrayHelper.IfAll(taraInfo.Value, 0f);

                    // The stored tara is applied only when its key equals the serial number of the
                    // sensor now on this connection.
                    if (taraInfo.Key == this.CurrentDeviceSetInfo.GetSensorDataByIndex(sensorConnectionIndex).SensorSerialNumber && !bAllZero)
                    {
                        HorizontalPosition pos = this.CurrentDeviceSetInfo.GetHorizontalPosition(sensorConnectionIndex);
                        // The position text stays empty when the position is neither left nor
                        // right.
                        string sPosition = "";
                        if (pos == HorizontalPosition.Left)
                            sPosition = Properties.PlantaPressMeasurementPage.Device0_Text;
                        else if (pos == HorizontalPosition.Right)
                            sPosition = Properties.PlantaPressMeasurementPage.Device1_Text;

                        // The dialog appears only while the "don't show again" setting is false.
                        // After the dialog closes, the checkbox state is written into that
                        // setting.
                        if (Properties.Settings.Default.DontShowAgain_LoadedTaraQuestion == false)
                        {
                            MessageDialogEx LoadedTaraQuestion =
                            new MessageDialogEx(
                                string.Format(GetPageStringResource("LoadedTaraQuestionText"), sPosition)
                                , GetPageStringResource("LoadedTaraQuestionTitle")
                                , MessageBoxButton.OK
                                , MessageBoxImage.Asterisk
                                , MessageBoxResult.OK
                                , GetPageStringResource("DontShowAgainInformationText")
                                , false);

                            await LoadedTaraQuestion.ShowAsync();
                            Properties.Settings.Default.DontShowAgain_LoadedTaraQuestion = LoadedTaraQuestion.CheckboxChecked;

                        }

                        // The tara goes into both the device set's sensor parameters and the
                        // wizard's working thresholds, so a later SetNewCalibration keeps the
                        // loaded tara.
                        this.CurrentDeviceSetInfo.GetSensorDataByIndex(sensorConnectionIndex).SensorThresholdParameters.SetTaraThresholds(taraInfo.Value, false);
                        this.CurrentCalibratedThresholds[sensorConnectionIndex].SetTaraThresholds(taraInfo.Value, false);

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"LoadTara(...) failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// Returns true when there is nothing to warn about or no sensor is defined on the
        /// connection. It returns false after showing a warning dialog, or when an exception
        /// occurs. Both checks run before the single dialog, so one dialog can carry both warnings.
        /// </summary>
        public async Task<bool> CheckLastCalibrationDateAndLifeTimeInfo(int sensorConnectionIndex)
        {
            try
            {
                if (this.CurrentDeviceSetInfo.IsSensorDataDefined(sensorConnectionIndex) == false)
                {
                    return true;
                }

                ////////////////////////////////////////////////////////////////////////////////////////////////
                // Check last Sensor Calibration
                byte[] arrLastCalendarDateBytes = new byte[] { };

                bool bLastCalibratedFound =
                this.CurrentDeviceSetInfo.GetSensorDataByIndex(sensorConnectionIndex).SensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_LASTCALIBRATED, out arrLastCalendarDateBytes);

                byte[] arrSensorLifeTimeInfo = new byte[] { };
                bool bLifeTimeInfoFound = this.CurrentDeviceSetInfo.GetSensorDataByIndex(sensorConnectionIndex).SensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_LIFETIMEINFO, out arrSensorLifeTimeInfo);

                byte[] arrSensorLifeTimeInfoLimit = new byte[] { };
                bool bLifeTimeInfoLimitFound = this.CurrentDeviceSetInfo.GetSensorDataByIndex(sensorConnectionIndex).SensorProperties.TryGetValue(BaseConstants.PROP_SENSOR_LIFETIMEINFOLIMIT, out arrSensorLifeTimeInfoLimit);

                bool bShowLastCalibrationDateWarning = false;
                string msgTextCalibrationDate = "";

                bool bShowLifeTimeInfoWarning = false;
                string msgTextLifeTimeInfo = "";

                string sensorSerialNumber = this.CurrentDeviceSetInfo.GetSensorDataByIndex(sensorConnectionIndex).SensorSerialNumber;

                if (bLastCalibratedFound)
                {
                    // The calibration timestamp is decoded with the device setup's endianness. The
                    // two lifetime counters below use BaseConstants.CommunicationIsBigEndian
                    // instead.
                    DateTime? dtLastCalibratedSavedAtOpt = TransferData.GetTimestampFromBytes(arrLastCalendarDateBytes, this.ConnectionManager.DeviceSetup.CommunicationEndianess);

                    if (dtLastCalibratedSavedAtOpt.HasValue)
                    {

                        // for calculation UtcNow is used. But Parsing is done with minimum time string so we use Dat.AsUniversalTime() for handling its kind.
                        DateTime dtLastCalendarDate = dtLastCalibratedSavedAtOpt.Value.AsUniversalTime();
                        TimeSpan tsLastCalibratedCompareDateSpan = DateTime.UtcNow - dtLastCalendarDate;

                        TimeSpan tsLastCalibratedThreshold = TimeSpan.FromDays(Properties.Settings.Default.LastCalibratedThresholdInDays);

                        // The age is compared with the setting in days. For example, with a
                        // 365-day threshold and a calibration 400.6 days ago, the warning fires
                        // and "F0" shows the age as 401.
                        if (tsLastCalibratedCompareDateSpan > tsLastCalibratedThreshold)
                        {
                            bShowLastCalibrationDateWarning = true;
                            string displayLastCalibrationTimeSpan = tsLastCalibratedCompareDateSpan.TotalDays.ToString("F0");

                            msgTextCalibrationDate = string.Format(GetPageStringResource("CalibrationDateText"), sensorSerialNumber, displayLastCalibrationTimeSpan);

                            await Logger.LogWarnAsync($"CheckLastCalibrationDateAndLifeTimeInfo(...): " + msgTextCalibrationDate);

                        }

                    }
                }


                ////////////////////////////////////////////////////////////////////////////////////////////////
                // Check life time info
                if (bLifeTimeInfoFound && bLifeTimeInfoLimitFound)
                {
                    // Both counters are read as uint starting at byte offset 0 of their property
                    // bytes.
                    uint nLifeTimeInfo = TransferData.ConvertBytesTo<uint>(arrSensorLifeTimeInfo, 0, BaseConstants.CommunicationIsBigEndian);
                    uint nLifeTimeInfoLimit = TransferData.ConvertBytesTo<uint>(arrSensorLifeTimeInfoLimit, 0, BaseConstants.CommunicationIsBigEndian);

                    // The test uses >=, so reaching the limit exactly already warns. For example,
                    // a counter of 5000 with a limit of 5000 shows the warning.
                    if (nLifeTimeInfo >= nLifeTimeInfoLimit)
                    {
                        bShowLifeTimeInfoWarning = true;

                        msgTextLifeTimeInfo = string.Format(GetPageStringResource("LifeTimeInfoText"), sensorSerialNumber);

                        await Logger.LogWarnAsync($"CheckLastCalibrationDateAndLifeTimeInfo(...): " + msgTextLifeTimeInfo);

                        // When both warnings apply, the newline puts the two messages on separate
                        // lines in the dialog template.
                        if (bShowLastCalibrationDateWarning)
                        {
                            msgTextCalibrationDate = msgTextCalibrationDate + System.Environment.NewLine;
                        }
                    }

                }


                // One dialog is built from a format string with both messages filled in. A message
                // that does not apply stays empty, and the dialog result is not used.
                if (bShowLastCalibrationDateWarning || bShowLifeTimeInfoWarning)
                {
                    var result = await new MessageDialog(string.Format(GetPageStringResource("CalibrationHintDialogText"), msgTextCalibrationDate, msgTextLifeTimeInfo),
                         GetPageStringResource("CalibrationHintDialogTitle"), MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK).ShowAsync();

                    return false;
                }

                return true;

            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync($"CheckLastCalibrationDateAndLifeTimeInfo(...) failed!", ex);
            }

            return false;
        }

        /// <summary>
        /// For each connection that has sensor data, the method copies the new entry into both the
        /// device set and the working array. When the array is shorter than the connection count,
        /// the working array gets fresh parameters sized from MatrixSize, and the sensor's own
        /// parameters are left as they are. A null entry inside the array range leaves both
        /// untouched.
        /// </summary>
        public bool SetNewCalibration(FtdiCommunication.MatrixSensor.Pressure.SensorThresholdParameters[] newSensorThresholdParameters)
        {
            try
            {
                if (newSensorThresholdParameters == null)
                {
                    return false;
                }

                for (int i = 0; i < this.CurrentDeviceSetInfo.SensorConnectionCount; i++)
                {
                    // For example, with two connections and an array of length 1, connection 0 is
                    // copied and connection 1 is reset. The skip for null entries applies only
                    // within the array.
                    if (this.CurrentDeviceSetInfo.GetSensorDataByIndex(i) != null && (i >= newSensorThresholdParameters.Length || newSensorThresholdParameters[i] != null))
                    {
                        if (i < newSensorThresholdParameters.Length) //neuer Boarder gesetzt
                        {
                            // Create new instance with values from created calibration:
                            this.CurrentDeviceSetInfo.GetSensorDataByIndex(i).SensorThresholdParameters = new SensorThresholdParameters(newSensorThresholdParameters[i]);

                            // Create new instance with values from created calibration:
                            this.m_arrCurrentCalibratedThresholds[i] = new SensorThresholdParameters(newSensorThresholdParameters[i]);
                        }
                        else
                        {
                            //kein Boarder gesetzt
                            this.m_arrCurrentCalibratedThresholds[i] = new SensorThresholdParameters(this.CurrentDeviceSetInfo.GetSensorDataByIndex(i).MatrixSize);
                        }


                    }
                }

                // Reset Scale Limits in order to update MaxScale and MinScale with calibrated values:
                ResetScaleLimits(newSensorThresholdParameters);

                return true;

            }
            catch (Exception ex)
            {
                Logger.LogException($"SetNewCalibration(...) failed!", ex);
            }

            return false;
        }


        /// <summary>
        /// Reseting <seealso cref="m_MaxNmScale"/> and <seealso cref="m_MinNmScale"/>. Old calibrated data cant be used any longer.
        /// </summary>
        private void ResetScaleLimits(FtdiCommunication.MatrixSensor.Pressure.SensorThresholdParameters[] newSensorThresholdParameters)
        {
            // A null array leaves both scale limits as they were.
            if (newSensorThresholdParameters == null)
            {
                return;
            }


            // Reset:
            m_MaxNmScale = 0f;

            // Get max Value:
            for (int i = 0; i < newSensorThresholdParameters.Length; i++)
            {
                if (newSensorThresholdParameters[i] != null)
                {
                    // The maximum scale is the largest MaxSensorValue among the non-null entries.
                    // For example, 30 and 45 give 45. When every entry is null, both limits end up
                    // 0.
                    m_MaxNmScale = Math.Max(m_MaxNmScale, newSensorThresholdParameters[i].MaxSensorValue);
                }
            }


            // Reset:
            m_MinNmScale = m_MaxNmScale;

            // Get min Value:
            for (int i = 0; i < newSensorThresholdParameters.Length; i++)
            {
                // The minimum is the smallest neutral value across all non-null entries. For
                // example, neutral values {2.5, 1.0, 3} with a maximum of 45 give 1.0.
                if (newSensorThresholdParameters[i] != null)
                {
                    foreach (var item in newSensorThresholdParameters[i].NeutralThresholds)
                    {
                        if (item < m_MinNmScale)
                        {
                            m_MinNmScale = item;
                        }
                    }
                }
            }


            // The bound text properties are formatted with one decimal, for example "45.0" and
            // "1.0".
            this.MaxNmScale = m_MaxNmScale.ToString("F1");
            this.MinNmScale = m_MinNmScale.ToString("F1");


        }


        /// <summary>
        /// Returns its argument unchanged when the argument is negative, and only then is the step
        /// left as it was. Otherwise it stores the new step. At or past m_LastCalibrationStep it
        /// applies the calibration, closes the wizard and refreshes the pair status. For any other
        /// step it updates the picture, the text, the statistic highlighting and the navigation
        /// labels.
        /// </summary>
        private async Task<int> NextStep(int currentStep)
        {
            if (currentStep < 0)
                return currentStep;

            m_CurrentCalibrationStep = currentStep;

            if (m_CurrentCalibrationStep >= m_LastCalibrationStep) //end of wizard
            {
                this.SetNewCalibration(m_arrCurrentCalibratedThresholds);

                this.StopDevicePairCalibration();
                await this.RefreshIsDevicePairCalibrated();
                return m_CurrentCalibrationStep;
            }

            string strStepHintNum = string.Format(GetPageStringResource("CalibrationStepName"), m_CurrentCalibrationStep.ToString());
            string strStepNowNum = string.Format(GetPageStringResource("CalibrationStepName"), (m_CurrentCalibrationStep + 1).ToString());
            string strStepNextNum = string.Format(GetPageStringResource("CalibrationStepName"), (m_CurrentCalibrationStep + 2).ToString());
            this.CalibrationWizardHeadline.Text = GetPageStringResource("CalibrationWizardHeadline");
            // The navigation labels come in pairs, so step n owns indices 2n and 2n+1. For
            // example, step 1 uses 2 and 3, and the next pair is 4 and 5.
            int elemIndex = m_CurrentCalibrationStep * 2;
            int elemIndex2 = elemIndex + 1;
            int elemNextIndex = elemIndex2 + 1;
            int elemNextIndex2 = elemNextIndex + 1;
            string strNextStep = "";
            // When no next pair exists, the current step's own label text is used instead.
            if (elemNextIndex < m_NavStepButtons.Count)
            {
                strNextStep = m_NavStepButtons[elemNextIndex].Text;
            }
            else
            {
                //use same Text like the step before. it shows the same text again.
                strNextStep = m_NavStepButtons[elemIndex].Text;
            }
            switch (m_CurrentCalibrationStep)
            {
                case 0:
                    this.m_eCalibrationState = PressureCalibrationState.Beginning;
                    this.CalibrationWizardStepPicture.Source = Helpers.ImageUtil.GetImageSourceFromResource("calib_step_0.png", null);
                    this.CalibrationWizardStepDescription.Text = string.Format(GetPageStringResource("CalibrationWizardPreparationText"), strNextStep);
                    this.ResetStatisticViewRowHighlighting(StatisticViewRow.All, 0);
                    this.ResetStatisticViewRowHighlighting(StatisticViewRow.All, 1);
                    this.ResetCompleteStatisticNow(false);
                    break;
                case 1:
                    // ResetCalibration finishes before the state becomes TaraPressure. Returning
                    // to step 1 by Previous or by a label runs it again.
                    await this.ResetCalibration();
                    this.m_eCalibrationState = PressureCalibrationState.TaraPressure;
                    this.CalibrationWizardStepPicture.Source = Helpers.ImageUtil.GetImageSourceFromResource("calib_step_1.png", null);
                    this.CalibrationWizardStepDescription.Text = String.Format(GetPageStringResource("CalibrationWizardNeutralPressureText"), strNextStep);
                    this.ResetStatisticViewRowHighlighting(StatisticViewRow.All, 0);
                    this.ResetStatisticViewRowHighlighting(StatisticViewRow.All, 1);
                    this.SetStatisticViewRowHighlighting(StatisticViewRow.Minimum, 0, new SolidColorBrush(Colors.DarkCyan));
                    this.SetStatisticViewRowHighlighting(StatisticViewRow.Minimum, 1, new SolidColorBrush(Colors.DarkCyan));
                    this.ResetCompleteStatisticNow(false);
                    break;
                case 2:
                    // Zeroing MaxSensorValue discards any earlier maximum, so SetupCalibration's
                    // running maximum starts fresh on each entry to step 2. Every element of the
                    // array must be non-null here.
                    for (int i = 0; i < this.m_arrCurrentCalibratedThresholds.Length; i++)
                    {
                        this.m_arrCurrentCalibratedThresholds[i].MaxSensorValue = 0f;
                    }
                    this.m_eCalibrationState = PressureCalibrationState.MaximumPressure;
                    this.CalibrationWizardStepDescription.Text = String.Format(GetPageStringResource("CalibrationWizardMaxPressureText"), strNextStep);
                    this.CalibrationWizardStepPicture.Source = Helpers.ImageUtil.GetImageSourceFromResource("calib_step_2.png", null);
                    this.ResetStatisticViewRowHighlighting(StatisticViewRow.All, 0);
                    this.ResetStatisticViewRowHighlighting(StatisticViewRow.All, 1);
                    this.SetStatisticViewRowHighlighting(StatisticViewRow.Maximum, 0, new SolidColorBrush(Colors.Red));
                    this.SetStatisticViewRowHighlighting(StatisticViewRow.Maximum, 1, new SolidColorBrush(Colors.Red));
                    this.ResetCompleteStatisticNow(false);
                    break;
                case 3:
                    // The final step only switches the state, text and picture. Unlike the earlier
                    // steps, it does not reset the statistics.
                    this.m_eCalibrationState = PressureCalibrationState.Finishing;
                    this.CalibrationWizardStepDescription.Text = GetPageStringResource("CalibrationWizardPreparationFinishText");
                    this.CalibrationWizardStepPicture.Source = Helpers.ImageUtil.GetImageSourceFromResource("calib_step_3.png", null);
                    this.ResetStatisticViewRowHighlighting(StatisticViewRow.All, 0);
                    this.ResetStatisticViewRowHighlighting(StatisticViewRow.All, 1);
                    break;
            }

            //enable steps
            m_StepEnabled[elemIndex] = true;
            m_StepEnabled[elemIndex2] = true;
            // mark step finished
            m_StepFinished[elemIndex] = true;
            m_StepFinished[elemIndex2] = true;

            //next elem exists?
            if (elemNextIndex < m_StepEnabled.Count)
            {
                //enable next steps
                m_StepEnabled[elemNextIndex] = true;
                m_StepEnabled[elemNextIndex2] = true;
            }

            // Only the first label of the current pair is underlined. The colour order is
            // finished, then enabled, then disabled.
            for (int i = 0; i < m_NavStepButtons.Count; i++)
            {
                TextBlock tbNow = m_NavStepButtons[i];
                //highlight actual (next) step
                if (elemIndex == i)
                {
                    tbNow.TextDecorations = TextDecorations.Underline;
                }

                else
                {
                    tbNow.TextDecorations = null;
                }

                //format using step-informations
                if (m_StepEnabled[i]) //finished or enabled
                {
                    if (m_StepFinished[i]) //finished?
                    {
                        tbNow.Foreground = (SolidColorBrush)this.FindResource("CalibrationNavigation.FinishedStepColor");
                    }
                    else
                    {
                        tbNow.Foreground = (SolidColorBrush)this.FindResource("CalibrationNavigation.EnabledStepColor");
                    }
                }
                else
                {
                    // not finished and not eanbled => disabled
                    tbNow.Foreground = (SolidColorBrush)this.FindResource("CalibrationNavigation.DisabledStepColor");
                }
            }

            return m_CurrentCalibrationStep;
        }

        /// <summary>
        /// Label names are "step" followed by a number, and the number after the first four
        /// characters is the step to jump to. Only steps 0 to 3 are accepted, and only when the
        /// label's flag in m_StepEnabled is set.
        /// </summary>
        private async void CalibNav_Tapped(object sender, System.Windows.Input.MouseButtonEventArgs e)

        {
            // do not interpret this Event when sender event ist not TextBox:

            if (sender.GetType().Equals(typeof(TextBlock)))
            {
                TextBlock sendertb = (TextBlock)sender;
                if (sendertb.Name != null && sendertb.Name.Length > 4) //"step" hast 4 chars
                {
                    int calibBtnIndex = Convert.ToInt32(((TextBlock)sender).Name.Substring(4));

                    if (calibBtnIndex >= 0 && calibBtnIndex <= 3)
                    {
                        //sender is a NAv-TextBox and StringName is usable
                        int indexInList = m_NavStepButtons.IndexOf(sendertb);

                        if (m_StepEnabled[indexInList]) //clicked navigation step is enabled => next
                        {
                            int newCurrentStep = await this.NextStep(calibBtnIndex); //returns the new current step

                            // check if last step is reached
                            if (newCurrentStep + 1 >= m_LastCalibrationStep)
                            {
                                for (int i = 0; i < m_NavStepButtons.Count; i++)
                                {
                                    m_StepEnabled[i] = false;
                                }

                                await System.Threading.Tasks.Task.Delay(1000);
                                await this.NextStep(newCurrentStep + 1); //jump to Done
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Hovering an enabled label colours it and its partner in the pair. Disabled labels keep
        /// their colour.
        /// </summary>
        private void CalibNav_PointerEntered(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // do not interpret this Event when sender event ist not TextBox:
            if (!sender.GetType().Equals(typeof(TextBlock)))
            {
                return;
            }

            TextBlock sendertb = (TextBlock)sender;

            //sender is a NAv-TextBox and StringName is usable
            int indexInList = m_NavStepButtons.IndexOf(sendertb);
            if (indexInList == -1)
                return;

            // An even index pairs with the one after it and an odd index with the one before it.
            // For example, 4 pairs with 5, and 5 pairs with 4.
            int pairedIndexInList = indexInList + 1;
            if (indexInList % 2 != 0)
                pairedIndexInList = indexInList - 1;

            if (m_StepEnabled[indexInList]) //clicked navigation step is enabled => next
            {
                m_NavStepButtons[indexInList].Foreground = (SolidColorBrush)this.FindResource("CalibrationNavigation.HoveredStepColor");
                if (pairedIndexInList < m_NavStepButtons.Count)
                    m_NavStepButtons[pairedIndexInList].Foreground = (SolidColorBrush)this.FindResource("CalibrationNavigation.HoveredStepColor");

            }

        }


        /// <summary>
        /// Restores the finished or enabled colour on both labels of the pair. This matches the
        /// colouring NextStep applies, and disabled labels were never recoloured on entry.
        /// </summary>
        private void CalibNav_PointerExited(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // do not interpret this Event when sender event ist not TextBox:
            if (!sender.GetType().Equals(typeof(TextBlock)))
            {
                return;
            }

            TextBlock sendertb = (TextBlock)sender;
            int indexInList = m_NavStepButtons.IndexOf(sendertb);
            if (indexInList == -1)
                return;

            int pairedIndexInList = indexInList + 1;
            if (indexInList % 2 != 0)
                pairedIndexInList = indexInList - 1;

            if (m_StepEnabled[indexInList]) //clicked navigation step is enabled => next
            {
                if (m_StepFinished[indexInList])
                {
                    m_NavStepButtons[indexInList].Foreground = (SolidColorBrush)this.FindResource("CalibrationNavigation.FinishedStepColor");
                    if (pairedIndexInList < m_NavStepButtons.Count)
                        m_NavStepButtons[pairedIndexInList].Foreground = (SolidColorBrush)this.FindResource("CalibrationNavigation.FinishedStepColor");
                }

                else
                {
                    m_NavStepButtons[indexInList].Foreground = (SolidColorBrush)this.FindResource("CalibrationNavigation.EnabledStepColor");
                    if (pairedIndexInList < m_NavStepButtons.Count)
                        m_NavStepButtons[pairedIndexInList].Foreground = (SolidColorBrush)this.FindResource("CalibrationNavigation.EnabledStepColor");
                }
            }
        }

        public string CurrentLoadedFilename
        {
            get { return m_CurrentLoadedFilename; }
            set
            {
                m_CurrentLoadedFilename = value;
                NotifyPropertyChanged("CurrentLoadedFilename");
            }
        }

        /// <summary>
        /// Validation colouring applies only in live mode. Text holding non-ASCII or invalid
        /// file-name characters turns red. Valid text is black while the box has keyboard focus and
        /// dark green otherwise.
        /// </summary>
        private void FileDescription_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.IsLiveModeRunning)
            {
                TextBox thisBox = (TextBox)sender;
                if (RegexUtil.RgxFilterNonASCII.IsMatch(thisBox.Text) || RegexUtil.RgxFilterInvalidFileName.IsMatch(thisBox.Text))
                {
                    thisBox.Foreground = new SolidColorBrush(Colors.Red);
                }
                else if (thisBox.IsKeyboardFocused)
                {
                    thisBox.Foreground = new SolidColorBrush(Colors.Black); // set Foreground back to black when edit mode entered and valid text
                }
                else
                {
                    thisBox.Foreground = new SolidColorBrush(Colors.DarkGreen);
                }
            }
        }

        /// <summary>
        /// Editing colours are set first. Only the FileDescription box stores a backup, and
        /// TextBox_PressKey restores that backup on Escape.
        /// </summary>
        private void FileDescription_ChangeStarted(object sender, RoutedEventArgs e)
        {
            TextBox box = (TextBox)sender;
            box.Background = new SolidColorBrush(Colors.White);
            box.Foreground = new SolidColorBrush(Colors.Black);
            if (sender == FileDescription)
                CurrentLoadedRecordDescription_BACKUP = CurrentLoadedRecordDescription;
        }

        /// <summary>
        /// In live mode, offending characters are replaced with spaces, and each Text assignment
        /// raises TextChanged again. In play mode, the edited description is saved with the current
        /// record. Pressing Return also calls this method directly.
        /// </summary>
        private async void FileDescription_ChangeFinished(object sender, RoutedEventArgs e)
        {
            TextBox box = (TextBox)sender;
            if (this.IsLiveModeRunning)
            {
                if (RegexUtil.RgxFilterNonASCII.IsMatch(box.Text) || RegexUtil.RgxFilterInvalidFileName.IsMatch(box.Text))
                {
                    box.Text = RegexUtil.RgxFilterNonASCII.Replace(box.Text, " ");
                    box.Text = RegexUtil.RgxFilterInvalidFileName.Replace(box.Text, " ");
                }
            }
            box.Background = new SolidColorBrush(Colors.WhiteSmoke);
            box.Foreground = new SolidColorBrush(Colors.DarkGreen);

            if (this.IsPlayModeRunning == true)
            {
                await this.SaveCurrentRecordDataAsync(null, true);
            }
        }

        public bool IsFileDescriptionEnabled
        {
            get
            {
                // Editing is disabled in none mode and in record mode, and allowed in every other
                // mode.
                if (this.IsNoneModeRunning || this.IsRecordModeRunning)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public Visibility FileDescriptionVisibility
        {
            get { return m_FileDescriptionVisibility; }
            set
            {
                m_FileDescriptionVisibility = value;
                NotifyPropertyChanged("FileDescriptionVisibility");
                // IsFileDescriptionEnabled is notified here too, so bindings re-read it whenever
                // the visibility changes.
                NotifyPropertyChanged("IsFileDescriptionEnabled");
            }
        }

        /// <summary>
        /// While play mode is running or starting and a record is loaded, the description is read
        /// from and written to that record. Otherwise the backing field is used. The setter always
        /// updates the field as well.
        /// </summary>
        public string CurrentLoadedRecordDescription
        {
            get
            {
                string txt = m_CurrentLoadedRecordDescription;
                if (this.IsPlayModeRunning || this.StartingPlayMode)
                {
                    if (this.CurrentDataRecord != null)
                    {
                        txt = this.CurrentDataRecord.RecordDescription;
                    }
                }
                return txt;
            }
            set
            {
                m_CurrentLoadedRecordDescription = value;
                if (this.IsPlayModeRunning || this.StartingPlayMode)
                {
                    if (this.CurrentDataRecord != null)
                    {
                        this.CurrentDataRecord.RecordDescription = value;
                    }
                }

                NotifyPropertyChanged("CurrentLoadedRecordDescription");
                NotifyPropertyChanged("CurrentLoadedRecordDescriptionTooltipText");
                NotifyPropertyChanged("RemarkLabelText");
                // A value that differs from the backup shows the editing colours. A value equal to
                // the backup shows the idle colours that ChangeFinished uses, so an Escape restore
                // looks unchanged.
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

        public string CurrentLoadedRecordDescriptionTooltipText
        {
            get
            {
                // The tooltip is the description followed by a fixed hint on a new line.
                return this.CurrentLoadedRecordDescription + System.Environment.NewLine + Properties.PlantaPressMeasurementPage.CurrentLoadedRecordDescriptionTooltip_Text;
            }
        }

        private void TextBox_PressKey(object sender, KeyEventArgs e)
        {
            // Return commits the description edit, the same way leaving the box does, and then
            // drops the focus.
            if (e.Key == Key.Return)
            {
                if (sender == FileDescription)
                {
                    FileDescription_ChangeFinished(FileDescription, new System.Windows.RoutedEventArgs());
                }
                Keyboard.ClearFocus();
            }

            // Escape restores the backup for the edited box. The scale boxes are restored only
            // while automatic scaling is off; otherwise focus is just cleared.
            if (e.Key == Key.Escape)
            {
                if (sender == MaxScaleValueEdit && AutoMaxScale == false)
                {
                    MAXSCALE = MAXSCALE_BACKUP;
                }
                else if (sender == MinScaleValueEdit && AutoMinScale == false)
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
        /// Runs when keyboard focus changes and stores the scale value that Escape restores.
        /// Nothing is stored while automatic scaling is on.
        /// </summary>
        private void ScaleValueEdit_ManipulationStarted(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (sender == MaxScaleValueEdit && AutoMaxScale == false)
            {
                MAXSCALE_BACKUP = MAXSCALE;
            }

            else if (sender == MinScaleValueEdit && AutoMinScale == false)
            {
                MINSCALE_BACKUP = MINSCALE;
            }
        }

        public double MultiplicatorPlayMode { get; set; }

        public int UpdateRatePlayModeInMs { get; set; }

        /// <summary>
        /// Prepares the analysis toolbar and sets the playback multiplier to 1 and the update rate
        /// to 1 ms. It returns whether any records exist.
        /// </summary>
        public async Task<bool> InitializePlayView()
        {
            await InitializeAnalyseToolbarBarButtons();
            MultiplicatorPlayMode = 1;
            UpdateRatePlayModeInMs = 1;
            return await HasRecords();
        }

        public int CurrentFrame
        {
            get
            {
                return m_CurrentFrame;
            }
            set
            {
                // A current value of -1 always passes this test, and an incoming -1 is stored as
                // 0. For example, at 3, setting 3 does nothing. Setting -1 at 0 still stores 0 and
                // notifies again.
                if(m_CurrentFrame != value || m_CurrentFrame == -1)
                {
                    if(value == -1)
                        m_CurrentFrame = 0;
                    else
                        m_CurrentFrame = value;
                    // The time key label text is notified together with the frame, so both
                    // bindings refresh.
                    NotifyPropertyChanged("TimeKeyLabelText");
                    NotifyPropertyChanged("CurrentFrame");
                }
            }
        }
        

    }
}
