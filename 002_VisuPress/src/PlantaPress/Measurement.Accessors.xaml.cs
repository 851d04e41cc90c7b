/*
 * Part of the Measurement page that handles validation errors in the minimum and maximum scale
 * text boxes and exposes the page's scale, device-set, visualization and center-of-pressure state.
 * The scale setters store a changed value, call ScaleChanged(false) and then raise a change
 * notification. CurrentDeviceSetInfo takes the device set from the current data record during
 * playback and from the live connection otherwise. The visualization and COP accessors hand out
 * the cache, timestamp and control arrays held in backing fields.
 */
using MeasuringComponents;
using Microsoft.WindowsAPICodePack.DirectX.Direct2D1;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using VisuPress.Logging;
using VisuPressPlugins;
using static Talmevio.AppConstructionKit.AppPage.AppPageBase;
using Microsoft.Win32;
using System.Media;
using Direct2D;
using Direct2D.Controls.PressureVisualization;
using Direct2D.Controls.Charts;

namespace VisuPress.PlantaPress
{
    public partial class Measurement : PlantaPressPageBase, ISupportDataVisualization2Plugin, ISupportGeneralStatisticData2Plugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        /// <summary>
        /// Pairs MaxScaleValueEdit with MinScaleValueEdit so that while one box holds invalid
        /// input, the other box is disabled and the invalid text turns red. The validation rule's
        /// tooltip text becomes the box's tooltip.
        /// </summary>
        private void LimitInput_Error(object sender, ValidationErrorEventArgs e)
        {
            // The check is for the exact type, so a control derived from TextBox is ignored here.
            if (sender.GetType() != typeof(TextBox))
            {
                return;
            }

            TextBox TextBoxToCancel = (TextBox)sender;
            TextBox TextBoxInputIsFalse = null;
            // An error in the maximum box disables the minimum box, and the reverse, so the
            // partner value cannot change while this one is invalid.
            if (this.MaxScaleValueEdit == TextBoxToCancel)
            {
                TextBoxInputIsFalse = MinScaleValueEdit;
            }
            else if (this.MinScaleValueEdit == TextBoxToCancel)
            {
                TextBoxInputIsFalse = MaxScaleValueEdit;
            }

            bool has_error = Validation.GetHasError(TextBoxToCancel);

            IConfigValidation val_rule = e.Error.RuleInError as IConfigValidation;

            if (val_rule != null && val_rule is IConfigValidation)
            {
                string val_rule_err_msg = val_rule.ToolTip;

                // A rule tooltip may name the pressure unit as a format slot or as a token. For
                // example, "Limit in {0}" or "Limit in #UNIT#" with PressureUnitText "bar" both
                // become "Limit in bar".
                if (val_rule_err_msg.Contains("{0}"))
                {
                    val_rule_err_msg = string.Format(val_rule_err_msg, PressureUnitText);
                }
                if (val_rule_err_msg.Contains("#UNIT#"))
                {
                    val_rule_err_msg = val_rule_err_msg.Replace("#UNIT#", PressureUnitText);
                }

                TextBoxToCancel.ToolTip = val_rule_err_msg;
            }

            // Tag marks that the error styling is already applied. Only the first error event
            // paints the text red and disables the partner. Only the first clear afterwards paints
            // it black and enables the partner again. Repeated events leave the styling as it is.
            if (has_error)
            {
                if (TextBoxToCancel.Tag == null)
                {
                    TextBoxToCancel.Foreground = new SolidColorBrush(Colors.Red);
                    TextBoxInputIsFalse.IsEnabled = false;
                }
                TextBoxToCancel.Tag = new object();

            }
            else if (!has_error)
            {
                if (TextBoxToCancel.Tag != null)
                {
                    TextBoxToCancel.Foreground = new SolidColorBrush(Colors.Black);
                    TextBoxInputIsFalse.IsEnabled = true;
                }
                TextBoxToCancel.Tag = null;
            }
        }

        #region MIN_MAX_SCALE

        /// <summary>
        /// Upper scale limit. A changed value is also copied into m_MaxNmScale. ScaleChanged(false)
        /// runs before the notification, so bound listeners see the scale after it has been
        /// recomputed.
        /// </summary>
        public float MAXSCALE
        {
            get
            {
                return m_MAXSCALE;
            }
            set
            {
                // An exception from ScaleChanged or from a change handler is logged and swallowed.
                // The new value stays stored even if the update fails partway.
                try
                {
                    if (m_MAXSCALE != value)
                    {
                        m_MAXSCALE = value;
                        m_MaxNmScale = value;
                        ScaleChanged(false);
                        NotifyPropertyChanged("MAXSCALE");
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("Setting property MAXSCALE failed unexpected!", ex);
                }
            }
        }

        /// <summary>
        /// Lower scale limit, handled like MAXSCALE. A changed value is mirrored into m_MinNmScale.
        /// </summary>
        public float MINSCALE
        {
            get
            {
                return m_MINSCALE;
            }
            set
            {
                try
                {
                    if (m_MINSCALE != value)
                    {
                        m_MINSCALE = value;
                        m_MinNmScale = value;
                        ScaleChanged(false);
                        NotifyPropertyChanged("MINSCALE");
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException("Setting property MINSCALE failed unexpected!", ex);
                }
            }
        }

        /// <summary>
        /// Lower end of the displayed scale. With the color scale slider it is the slider's display
        /// minimum; otherwise it is the configured MINSCALE. No change notification is raised for
        /// this property here.
        /// </summary>
        public float ScaleStartValue
        {
            get
            {
                if (UseColorScaleSlider)
                {
                    return MINSCALE_DISPLAY;
                }
                else
                {
                    return MINSCALE;
                }
            }
        }

        /// <summary>
        /// Unlike MINSCALE, this setter neither copies the value into the Nm field nor catches
        /// exceptions from ScaleChanged.
        /// </summary>
        public float MINSCALE_DISPLAY
        {
            get
            {
                return m_MINSCALE_DISPLAY;
            }
            set
            {
                if (m_MINSCALE_DISPLAY != value)
                {
                    m_MINSCALE_DISPLAY = value;
                    ScaleChanged(false);
                    NotifyPropertyChanged("MINSCALE_DISPLAY");
                }
            }
        }
        #endregion
        /// <summary>
        /// Holds current device set
        /// </summary>
        public DeviceSetInfo_PlantaPress CurrentDeviceSetInfo
        {
            get
            {
                if (IsPlayModeRunning || StartingPlayMode)
                {
                    // During playback, or while playback is starting, and not while live mode is
                    // starting, an initialized record supplies the device set. If that record has
                    // no device set, the result is null; there is no fallback to the connection.
                    if (!this.StartingLiveMode
                        && IsDataRecordInitialized)
                    {
                        if (CurrentDataRecord.DeviceSetInfo != null)
                        {
                            return (DeviceSetInfo_PlantaPress)CurrentDataRecord.DeviceSetInfo;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }

                // Outside that case, the device set comes from the active connection, cast to the
                // PlantaPress type.
                if (ConnectionManager != null)
                {
                    return (DeviceSetInfo_PlantaPress)ConnectionManager.Connection.CurrentConnectedDeviceSet;
                }
                return null;
            }
        }

        #region Visualization

        /// <summary>
        /// Cache-Objekt mit bereits berechneten Visualisierungsobjekten. 
        /// </summary>
        public Point2F[][] MassPointsOnVisCache { get { return m_arrMassPointsOnVisCache; } }

        /// <summary>
        /// Returns the backing array itself, not a copy, so callers change the page's own timestamp
        /// lists.
        /// </summary>
        public List<DateTime>[] VisMasspointTimestamps { get { return m_arrVisMasspointTimestamps; } }

        /// <summary>
        /// Collection of D2D Canvases for visualization pages for each sensor
        /// </summary>
        public Direct2DControl[] VisCtrlsCanvas { get { return m_arrVisCtrlsCanvas; } }

        /// <summary>
        /// Collection of D2DVisualizationCtrls for each sensor
        /// </summary>
        public D2DVisualizationCtrlSensor[] VisCtrls { get { return m_arrVisCtrls; } }
        #endregion

        #region Center-Of-Pressure (COP)
        /// <summary>
        /// Raises the notification on every assignment, even when the value does not change.
        /// </summary>
        public bool LiveCopWasActive
        {
            get
            {
                return m_bLiveCopWasActive;
            }
            set
            {
                m_bLiveCopWasActive = value;
                NotifyPropertyChanged(nameof(LiveCopWasActive));
            }
        }

        /// <summary>
        /// Cache-Objekt mit bereits berechneten Visualisierungsobjekten
        /// </summary>
        public Point2F[][] LiveCopCache { get { return m_arrLiveCopCache; } }

        public List<DateTime>[] CopMasspointTimestamps { get { return m_arrCopMasspointTimestamps; } }

        public Direct2DControl[] CopCtrlsCanvas { get { return m_arrCopCtrlsCanvas; } }

        public D2DVisualizationCtrlCop2Sensors[] CopCtrls { get { return m_arrCopCtrls; } }

        public MatrixSensorChartControl GaitProfileChartCtrl { get { return m_GaitProfileChartCtrl; } }

        public MatrixSensorPreviewChartControl ChartPreviewCtrl { get { return m_ChartPreviewCtrl; } }

        #endregion

        /// <summary>
        /// Can be set only by this class or a derived class.
        /// </summary>
        public bool DoOutputBenchmarkResults { get; protected set; }

        /// <summary>
        /// Current Visualization Mode Property
        /// </summary>
        public SensorInterpolationVariant CurrentSensorInterpolationVariant
        {
            get { return m_CurrentSensorInterpolationVariant; }
            // Raises the notification on every assignment, with no equality check.
            protected set
            {
                m_CurrentSensorInterpolationVariant = value;
                NotifyPropertyChanged(nameof(CurrentSensorInterpolationVariant));
            }
        }
    }
}
