/*
 * Keeps the Overall comparison statistics for the left and right sides in two-element arrays, with
 * index 0 for left and 1 for right, and exposes them as bindable properties that read 0 while
 * ShowLeftValues or ShowRightValues is off. Percent shares and difference strings are computed on
 * every get from these values and the live Overall statistics. Incoming statistic events are
 * routed by visIdx to per-side handlers. Those handlers assign values under a per-side lock, so
 * each setter notifies its dependent properties. Toggling between absolute and percent differences
 * re-notifies the difference strings, label and tooltips, and the column widths collapse when
 * comparison is hidden.
 */
using Helpers;
using MasterDataComponents;
using Microsoft.Win32;
using System;
using System.IO.Compression;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Media3D;
using Talmevio.AppConstructionKit.AppPage;
using VisuPress.Extensions;
using VisuPress.Logging;
using VisuPressPlugins;

namespace VisuPress.PlantaPress
{
    public partial class Measurement : PlantaPressPageBase, IVisuPressPage, ITranslation, ILoadFiles, ISupportDataVisualization2Plugin, ISupportDataVisualizationPlugin, ISupportGeneralStatisticData2Plugin, ISupportGeneralStatisticDataPlugin, ISupportPageMenuIntegrationPlugin, ISupportMasterDataOperationPlugin, ISupportRecordDataOperationPlugin, ISupportRecordDataComparisionPlugin
    {
        // Comparision stuff
        #region Comparision stuff

        #region Right-side comparison getter/setter
        public double RightComparisionOverallTtlFrontPressure 
        { 
            // Reads slot 1 of m_ComparisionOverallTtlFrontPressure. While ShowRightValues is false
            // it reports 0, but the stored value is kept, so the real value is returned again once
            // the side is shown.
            get 
            { 
                if (ShowRightValues)
                {
                    return m_ComparisionOverallTtlFrontPressure[1];
                }
                return 0;
            }
            // Stores the value whatever ShowRightValues is. The Percent and PercentDiff names are
            // notified as well because both are computed from this value and have no setter of
            // their own to raise a change.
            set 
            { 
                m_ComparisionOverallTtlFrontPressure[1]  = value;
                NotifyPropertyChanged("RightComparisionOverallTtlFrontPressure");
                NotifyPropertyChanged("RightComparisionOverallTtlFrontPressurePercent");
                NotifyPropertyChanged("RightComparisionOverallTtlFrontPressurePercentDiff");
            }
        }
        /// <summary>
        /// Same pattern as the front-pressure property above, backed by slot 1 of
        /// m_ComparisionOverallTtlBackPressure.
        /// </summary>
        public double RightComparisionOverallTtlBackPressure 
        { 
            get 
            {
                if (ShowRightValues)
                {
                    return m_ComparisionOverallTtlBackPressure[1];
                }
                return 0;
            }
            // Notifies the back Percent and PercentDiff names for the same reason as the front
            // setter, since both getters read this value.
            set 
            { 
                m_ComparisionOverallTtlBackPressure[1] = value;
                NotifyPropertyChanged("RightComparisionOverallTtlBackPressure");
                NotifyPropertyChanged("RightComparisionOverallTtlBackPressurePercent");
                NotifyPropertyChanged("RightComparisionOverallTtlBackPressurePercentDiff");
            }
        }
        /// <summary>
        /// Left share of the combined comparison total, computed as 100 * left / (left + right).
        /// With left 300 and right 200 this gives 60. The sum check keeps a zero or negative sum
        /// from being used as a divisor and yields 0 in that case or when the left side is hidden.
        /// </summary>
        public double LeftComparisionOverallTtlPressurePercent
        {
            get
            {
                if(ShowLeftValues && (LeftComparisionOverallTtlPressure + RightComparisionOverallTtlPressure) > 0)
                {
                    return (100.0 * LeftComparisionOverallTtlPressure)/(LeftComparisionOverallTtlPressure+RightComparisionOverallTtlPressure);
                }
                return 0;
            }
        }
        /// <summary>
        /// Live left share minus the comparison left share with one decimal and '%' appended. For
        /// example, live 55.0 and comparison 60.0 pass -5.0 to ToSignedString. A hidden side gives
        /// the literal "0%".
        /// </summary>
        public string LeftComparisionOverallTtlPressurePercentDiff
        {
            get 
            {
                if(ShowLeftValues)
                {
                    return MathExtension.ToSignedString((LeftOverallTtlPressurePercent - LeftComparisionOverallTtlPressurePercent),1) + "%";
                }
                return "0%";
            }
        }
        /// <summary>
        /// Front portion of the left comparison total in percent. Front 120 of a total of 300 gives
        /// 40. A total that is not positive returns 0 instead of dividing.
        /// </summary>
        public double LeftComparisionOverallTtlFrontPressurePercent
        {
            get
            {
                if(ShowLeftValues && LeftComparisionOverallTtlPressure > 0)
                {
                    return (100.0 * LeftComparisionOverallTtlFrontPressure) / LeftComparisionOverallTtlPressure;
                }
                return 0;
            }
        }
        /// <summary>
        /// Uses the same difference scheme as the total share, applied to the front percentage:
        /// live minus comparison, one decimal, '%' appended.
        /// </summary>
        public string LeftComparisionOverallTtlFrontPressurePercentDiff
        {
            get 
            {
                if(ShowLeftValues)
                {
                    return MathExtension.ToSignedString((LeftOverallTtlFrontPressurePercent - LeftComparisionOverallTtlFrontPressurePercent),1) + "%";
                }
                return "0%";
            }
        }
        /// <summary>
        /// Back counterpart of the front percentage, using the same left total as divisor. For
        /// example, back 180 of 300 gives 60, which together with the 40 front example adds to 100
        /// because the overall handlers assign the total as front plus back.
        /// </summary>
        public double LeftComparisionOverallTtlBackPressurePercent
        {
            get
            {
                if(ShowLeftValues && LeftComparisionOverallTtlPressure > 0)
                {
                    return (100.0 * LeftComparisionOverallTtlBackPressure) / LeftComparisionOverallTtlPressure;
                }
                return 0;
            }
        }
        /// <summary>
        /// Live back percentage minus the comparison back percentage, formatted like the other
        /// share differences.
        /// </summary>
        public string LeftComparisionOverallTtlBackPressurePercentDiff
        {
            get 
            {
                if(ShowLeftValues)
                {
                    return MathExtension.ToSignedString((LeftOverallTtlBackPressurePercent - LeftComparisionOverallTtlBackPressurePercent),1) + "%";
                }
                return "0%";
            }
        }
        /// <summary>
        /// Right-side mirror of the left share. Both use the same left + right denominator, so with
        /// both sides shown and a positive sum the two shares add up to 100.
        /// </summary>
        public double RightComparisionOverallTtlPressurePercent
        {
            get
            {
                if(ShowRightValues && (LeftComparisionOverallTtlPressure + RightComparisionOverallTtlPressure) > 0)
                {
                    return (100.0 * RightComparisionOverallTtlPressure)/(LeftComparisionOverallTtlPressure+RightComparisionOverallTtlPressure);
                }
                return 0;
            }
        }
        /// <summary>
        /// Right-side share difference: live right share minus comparison right share, one decimal,
        /// '%' appended, or "0%" when hidden.
        /// </summary>
        public string RightComparisionOverallTtlPressurePercentDiff
        {
            get 
            {
                if(ShowRightValues)
                {
                    return MathExtension.ToSignedString((RightOverallTtlPressurePercent - RightComparisionOverallTtlPressurePercent),1) + "%";
                }
                return "0%";
            }
        }
        /// <summary>
        /// Front portion of the right comparison total. The total must be positive, otherwise 0 is
        /// returned.
        /// </summary>
        public double RightComparisionOverallTtlFrontPressurePercent
        {
            get
            {
                if(ShowRightValues && RightComparisionOverallTtlPressure > 0)
                {
                    return (100.0 * RightComparisionOverallTtlFrontPressure) / RightComparisionOverallTtlPressure;
                }
                return 0;
            }
        }
        /// <summary>
        /// Right front difference, formatted like the left one.
        /// </summary>
        public string RightComparisionOverallTtlFrontPressurePercentDiff
        {
            get 
            {
                if(ShowRightValues)
                {
                    return MathExtension.ToSignedString((RightOverallTtlFrontPressurePercent - RightComparisionOverallTtlFrontPressurePercent),1) + "%";
                }
                return "0%";
            }
        }
        /// <summary>
        /// Back portion of the right comparison total, with the same positive-total guard as the
        /// front portion.
        /// </summary>
        public double RightComparisionOverallTtlBackPressurePercent
        {
            get
            {
                if(ShowRightValues && RightComparisionOverallTtlPressure > 0)
                {
                    return (100.0 * RightComparisionOverallTtlBackPressure) / RightComparisionOverallTtlPressure;
                }
                return 0;
            }
        }
        /// <summary>
        /// Right back difference, formatted like the left one.
        /// </summary>
        public string RightComparisionOverallTtlBackPressurePercentDiff
        {
            get 
            {
                if(ShowRightValues)
                {
                    return MathExtension.ToSignedString((RightOverallTtlBackPressurePercent - RightComparisionOverallTtlBackPressurePercent),1) + "%";
                }
                return "0%";
            }
        }
        /// <summary>
        /// Integer area value in slot 0 of m_ComparisionOverallAvgPressureArea. The setter notifies
        /// only this property and its Diff string.
        /// </summary>
        public int LeftComparisionOverallAvgPressureArea 
        { 
            get 
            { 
                if (ShowLeftValues)
                {
                    return m_ComparisionOverallAvgPressureArea[0];
                }
                return 0;
            }
            set 
            { 
                m_ComparisionOverallAvgPressureArea[0] = value;
                NotifyPropertyChanged("LeftComparisionOverallAvgPressureArea");
                NotifyPropertyChanged("LeftComparisionOverallAvgPressureAreaDiff");
            }
        }
        /// <summary>
        /// Unlike the CM2, Max and Min differences, this one ignores
        /// ShowDifferencePercentStatisticValues. It always formats live minus comparison with zero
        /// decimals and appends '%'. For example, live 120 and comparison 115 pass 5.
        /// </summary>
        public string LeftComparisionOverallAvgPressureAreaDiff
        {
            get
            {
                if(ShowLeftValues)
                {
                    return MathExtension.ToSignedString((LeftOverallAvgPressureArea - LeftComparisionOverallAvgPressureArea),0) + "%";
                }
                return "0%";
            }
        }
        /// <summary>
        /// Right-side integer area, slot 1 of m_ComparisionOverallAvgPressureArea, reported as 0
        /// while the right side is hidden.
        /// </summary>
        public int RightComparisionOverallAvgPressureArea 
        { 
            get 
            { 
                if (ShowRightValues)
                {
                    return m_ComparisionOverallAvgPressureArea[1];
                }
                return 0;
            }
            set 
            { 
                m_ComparisionOverallAvgPressureArea[1] = value;
                NotifyPropertyChanged("RightComparisionOverallAvgPressureArea");
                NotifyPropertyChanged("RightComparisionOverallAvgPressureAreaDiff");
            }
        }
        /// <summary>
        /// Same fixed format as the left area difference: integer subtraction, zero decimals, '%'
        /// appended.
        /// </summary>
        public string RightComparisionOverallAvgPressureAreaDiff
        {
            get
            {
                if(ShowRightValues)
                {
                    return MathExtension.ToSignedString((RightOverallAvgPressureArea - RightComparisionOverallAvgPressureArea),0) + "%";
                }
                return "0%";
            }
        }
        /// <summary>
        /// Left area in cm², held in slot 0 of m_ComparisionOverallAvgPressureAreaCM2. The handlers
        /// fill it by dividing the incoming mm² value by 100.
        /// </summary>
        public double LeftComparisionOverallAvgPressureAreaCM2 
        { 
            get 
            { 
                if (ShowLeftValues)
                {
                    return m_ComparisionOverallAvgPressureAreaCM2[0];
                }
                return 0;
            }
            set 
            { 
                // Notifies the Diff string but not DiffPerc, because the Diff getter recomputes
                // DiffPerc itself when percent mode is on.
                m_ComparisionOverallAvgPressureAreaCM2[0] = value;
                NotifyPropertyChanged("LeftComparisionOverallAvgPressureAreaCM2");
                NotifyPropertyChanged("LeftComparisionOverallAvgPressureAreaCM2Diff");
            }
        }
        /// <summary>
        /// The result depends on ShowDifferencePercentStatisticValues. In percent mode it is the
        /// relative value from the DiffPerc property plus '%'; otherwise it is the absolute live
        /// minus comparison value with one decimal and no unit. A hidden side yields "0" without
        /// '%', unlike the share differences above.
        /// </summary>
        public string LeftComparisionOverallAvgPressureAreaCM2Diff
        {
            get
            {
                if(ShowLeftValues)
                {
                    if(ShowDifferencePercentStatisticValues)
                    {
                        return MathExtension.ToSignedString(LeftComparisionOverallAvgPressureAreaCM2DiffPerc,1) + "%";
                    }
                    return MathExtension.ToSignedString(LeftOverallAvgPressureAreaCM2 - LeftComparisionOverallAvgPressureAreaCM2, 1);
                }
                return "0";
            }
        }
        /// <summary>
        /// Passes the comparison value first and the live value second to MathExtension.PercDiff.
        /// The Diff string reads this value in percent mode.
        /// </summary>
        public double LeftComparisionOverallAvgPressureAreaCM2DiffPerc
        {
            get
            {
                if(ShowLeftValues)
                {
                    return MathExtension.PercDiff(LeftComparisionOverallAvgPressureAreaCM2,LeftOverallAvgPressureAreaCM2);
                }
                return 0;
            }
        }
        /// <summary>
        /// Right-side cm² area, slot 1 of m_ComparisionOverallAvgPressureAreaCM2.
        /// </summary>
        public double RightComparisionOverallAvgPressureAreaCM2 
        { 
            get 
            { 
                if (ShowRightValues)
                {
                    return m_ComparisionOverallAvgPressureAreaCM2[1];
                }
                return 0;
            }
            set 
            { 
                m_ComparisionOverallAvgPressureAreaCM2[1] = value;
                NotifyPropertyChanged("RightComparisionOverallAvgPressureAreaCM2");
                NotifyPropertyChanged("RightComparisionOverallAvgPressureAreaCM2Diff");
            }
        }
        /// <summary>
        /// Same two-mode formatting as the left cm² difference, driven by the right-side values.
        /// </summary>
        public string RightComparisionOverallAvgPressureAreaCM2Diff
        {
            get
            {
                if(ShowRightValues)
                {
                    if(ShowDifferencePercentStatisticValues)
                    {
                        return MathExtension.ToSignedString(RightComparisionOverallAvgPressureAreaCM2DiffPerc,1) + "%";
                    }
                    return MathExtension.ToSignedString(RightOverallAvgPressureAreaCM2 - RightComparisionOverallAvgPressureAreaCM2, 1);
                }
                return "0";
            }
        }
        /// <summary>
        /// Right-side relative difference, with comparison and live passed to PercDiff in the same
        /// order as on the left.
        /// </summary>
        public double RightComparisionOverallAvgPressureAreaCM2DiffPerc
        {
            get
            {
                if(ShowRightValues)
                {
                    return MathExtension.PercDiff(RightComparisionOverallAvgPressureAreaCM2,RightOverallAvgPressureAreaCM2);
                }
                return 0;
            }
        }
        
        /// <summary>
        /// Float maximum pressure for the left comparison, stored in slot 0 of
        /// m_ComparisionOverallMaxPressure.
        /// </summary>
        public float LeftComparisionOverallMaxPressure 
        {
            get 
            { 
                if (ShowLeftValues)
                {
                    return m_ComparisionOverallMaxPressure[0];
                }
                return 0;
            }
            set 
            {
                m_ComparisionOverallMaxPressure[0] = value;
                NotifyPropertyChanged("LeftComparisionOverallMaxPressure"); 
                NotifyPropertyChanged("LeftComparisionOverallMaxPressureDiff");
            }
        }
        /// <summary>
        /// Uses the same two-mode format as the cm² difference. For example, in absolute mode live
        /// 250.0 and comparison 230.5 give 19.5 with one decimal.
        /// </summary>
        public string LeftComparisionOverallMaxPressureDiff
        {
            get 
            {
                if(ShowLeftValues)
                {
                    if(ShowDifferencePercentStatisticValues)
                    {
                        return MathExtension.ToSignedString(LeftComparisionOverallMaxPressureDiffPerc,1) + "%";
                    }
                    return MathExtension.ToSignedString(LeftOverallMaxPressure - LeftComparisionOverallMaxPressure, 1);
                }
                return "0";
            }
        }
        /// <summary>
        /// Relative maximum-pressure difference. The comparison value goes first and the live value
        /// second, matching the area variant.
        /// </summary>
        public double LeftComparisionOverallMaxPressureDiffPerc
        {
            get
            {
                if(ShowLeftValues)
                {
                    return MathExtension.PercDiff(LeftComparisionOverallMaxPressure,LeftOverallMaxPressure);
                }
                return 0;
            }
        }
        /// <summary>
        /// Right maximum pressure, slot 1 of m_ComparisionOverallMaxPressure.
        /// </summary>
        public float RightComparisionOverallMaxPressure 
        {
            get 
            { 
                if (ShowRightValues)
                {
                    return m_ComparisionOverallMaxPressure[1];
                }
                return 0;
            }
            set 
            {
                m_ComparisionOverallMaxPressure[1] = value;
                NotifyPropertyChanged("RightComparisionOverallMaxPressure"); 
                NotifyPropertyChanged("RightComparisionOverallMaxPressureDiff");
            }
        }
        /// <summary>
        /// Right maximum difference, switching between percent and absolute like the left one.
        /// </summary>
        public string RightComparisionOverallMaxPressureDiff
        {
            get 
            {
                if(ShowRightValues)
                {
                    if(ShowDifferencePercentStatisticValues)
                    {
                        return MathExtension.ToSignedString(RightComparisionOverallMaxPressureDiffPerc,1) + "%";
                    }
                    return MathExtension.ToSignedString(RightOverallMaxPressure - RightComparisionOverallMaxPressure, 1);
                }
                return "0";
            }
        }
        /// <summary>
        /// Right relative maximum-pressure difference via PercDiff.
        /// </summary>
        public double RightComparisionOverallMaxPressureDiffPerc
        {
            get
            {
                if(ShowRightValues)
                {
                    return MathExtension.PercDiff(RightComparisionOverallMaxPressure,RightOverallMaxPressure);
                }
                return 0;
            }
        }
        /// <summary>
        /// Float minimum pressure for the left comparison, slot 0 of
        /// m_ComparisionOverallMinPressure.
        /// </summary>
        public float LeftComparisionOverallMinPressure 
        {
            get 
            { 
                if (ShowLeftValues)
                {
                    return m_ComparisionOverallMinPressure[0];
                }
                return 0;
            }
            set 
            {
                m_ComparisionOverallMinPressure[0] = value;
                NotifyPropertyChanged("LeftComparisionOverallMinPressure"); 
                NotifyPropertyChanged("LeftComparisionOverallMinPressureDiff");
            }
        }
        /// <summary>
        /// Left minimum difference, using the same percent/absolute switch and the same "0" result
        /// for a hidden side.
        /// </summary>
        public string LeftComparisionOverallMinPressureDiff
        {
            get 
            {
                if(ShowLeftValues)
                {
                    if(ShowDifferencePercentStatisticValues)
                    {
                        return MathExtension.ToSignedString(LeftComparisionOverallMinPressureDiffPerc,1) + "%";
                    }
                    return MathExtension.ToSignedString(LeftOverallMinPressure - LeftComparisionOverallMinPressure, 1);
                }
                return "0";
            }
        }
        /// <summary>
        /// Left relative minimum-pressure difference via PercDiff.
        /// </summary>
        public double LeftComparisionOverallMinPressureDiffPerc
        {
            get
            {
                if(ShowLeftValues)
                {
                    return MathExtension.PercDiff(LeftComparisionOverallMinPressure,LeftOverallMinPressure);
                }
                return 0;
            }
        }
        /// <summary>
        /// Right minimum pressure, slot 1 of m_ComparisionOverallMinPressure.
        /// </summary>
        public float RightComparisionOverallMinPressure 
        {
            get 
            { 
                if (ShowRightValues)
                {
                    return m_ComparisionOverallMinPressure[1];
                }
                return 0;
            }
            set 
            {
                m_ComparisionOverallMinPressure[1] = value;
                NotifyPropertyChanged("RightComparisionOverallMinPressure"); 
                NotifyPropertyChanged("RightComparisionOverallMinPressureDiff");
            }
        }
        /// <summary>
        /// Right minimum difference, using the same percent/absolute switch.
        /// </summary>
        public string RightComparisionOverallMinPressureDiff
        {
            get 
            {
                if(ShowRightValues)
                {
                    if(ShowDifferencePercentStatisticValues)
                    {
                        return MathExtension.ToSignedString(RightComparisionOverallMinPressureDiffPerc,1) + "%";
                    }
                    return MathExtension.ToSignedString(RightOverallMinPressure - RightComparisionOverallMinPressure, 1);
                }
                return "0";
            }
        }
        /// <summary>
        /// Right relative minimum-pressure difference via PercDiff.
        /// </summary>
        public double RightComparisionOverallMinPressureDiffPerc
        {
            get
            {
                if(ShowRightValues)
                {
                    return MathExtension.PercDiff(RightComparisionOverallMinPressure,RightOverallMinPressure);
                }
                return 0;
            }
        }
        #endregion Right-side comparison getter/setter

        /// <summary>
        /// True only while comparison mode is running and this instance's comparison type is
        /// CurrentRecording. It is read from VisuPressApp on every get and has no setter, so the
        /// column-width properties that depend on it refresh only when their own names are
        /// notified.
        /// </summary>
        public bool ShowComparisionStatisticValues
        {
            get
            {
                return (VisuPressApp.IsComparisionModeRunning && (VisuPressApp.ThisInstanceComparisionType == VisuPressComparisionInstanceType.CurrentRecording));
            }
        }
        //Column buttons label
        public string DifferenceColumnButtonLabel
        {
            // Heading of the difference column: the localized Difference_Text, with " %" appended
            // in percent mode.
            get 
            {
                if(ShowDifferencePercentStatisticValues)
                {
                    return Properties.PlantaPressMeasurementPage.Difference_Text + " %";
                }
                return Properties.PlantaPressMeasurementPage.Difference_Text;
            }
        }
        //Column buttons tooltips
        public string L_CurrentDifferenceColumnButtonTooltip
        {
            // In percent mode, "(in %)" is appended directly to the localized tooltip text with no
            // separating space. The other three tooltips follow the same rule.
            get 
            {
                if(ShowDifferencePercentStatisticValues)
                {
                    return Properties.PlantaPressMeasurementPage.Difference_L_Curr_Tooltip + "(in %)";
                }
                return Properties.PlantaPressMeasurementPage.Difference_L_Curr_Tooltip;
            }
        }
        public string R_CurrentDifferenceColumnButtonTooltip
        {
            get 
            {
                if(ShowDifferencePercentStatisticValues)
                {
                    return Properties.PlantaPressMeasurementPage.Difference_R_Curr_Tooltip + "(in %)";
                }
                return Properties.PlantaPressMeasurementPage.Difference_R_Curr_Tooltip;
            }
        }
        public string L_OverallDifferenceColumnButtonTooltip
        {
            get 
            {
                if(ShowDifferencePercentStatisticValues)
                {
                    return Properties.PlantaPressMeasurementPage.Difference_L_Overall_Tooltip + "(in %)";
                }
                return Properties.PlantaPressMeasurementPage.Difference_L_Overall_Tooltip;
            }
        }
        public string R_OverallDifferenceColumnButtonTooltip
        {
            get 
            {
                if(ShowDifferencePercentStatisticValues)
                {
                    return Properties.PlantaPressMeasurementPage.Difference_R_Overall_Tooltip + "(in %)";
                }
                return Properties.PlantaPressMeasurementPage.Difference_R_Overall_Tooltip;
            }
        }

        /// <summary>
        /// Backed by m_bShowDifferencePercentStatisticValues. Every text that depends on the mode
        /// is computed in a getter, so the setter raises PropertyChanged for the label, all four
        /// tooltips and each Current and Overall difference string on both sides. A difference
        /// property missing from this list would keep its old format until some other notification
        /// reached it.
        /// </summary>
        public bool ShowDifferencePercentStatisticValues
        {
            get
            { 
                return m_bShowDifferencePercentStatisticValues; 
            }
            set
            {
                m_bShowDifferencePercentStatisticValues = value;
                NotifyPropertyChanged("ShowDifferencePercentStatisticValues"); 
                NotifyPropertyChanged("DifferenceColumnButtonLabel");
                NotifyPropertyChanged("L_CurrentDifferenceColumnButtonTooltip");
                NotifyPropertyChanged("R_CurrentDifferenceColumnButtonTooltip");
                NotifyPropertyChanged("L_OverallDifferenceColumnButtonTooltip");
                NotifyPropertyChanged("R_OverallDifferenceColumnButtonTooltip");
                NotifyPropertyChanged("LeftComparisionCurrentAvgPressureDiff");
                NotifyPropertyChanged("LeftComparisionCurrentAvgPressureAreaDiff");
                NotifyPropertyChanged("LeftComparisionCurrentAvgPressureAreaCM2Diff");
                NotifyPropertyChanged("LeftComparisionCurrentMaxPressureDiff");
                NotifyPropertyChanged("LeftComparisionCurrentMinPressureDiff");
                NotifyPropertyChanged("RightComparisionCurrentAvgPressureDiff");
                NotifyPropertyChanged("RightComparisionCurrentAvgPressureAreaDiff");
                NotifyPropertyChanged("RightComparisionCurrentAvgPressureAreaCM2Diff");
                NotifyPropertyChanged("RightComparisionCurrentMaxPressureDiff");
                NotifyPropertyChanged("RightComparisionCurrentMinPressureDiff");
                NotifyPropertyChanged("LeftComparisionOverallAvgPressureDiff");
                NotifyPropertyChanged("LeftComparisionOverallAvgPressureAreaDiff");
                NotifyPropertyChanged("LeftComparisionOverallAvgPressureAreaCM2Diff");
                NotifyPropertyChanged("LeftComparisionOverallMaxPressureDiff");
                NotifyPropertyChanged("LeftComparisionOverallMinPressureDiff");
                NotifyPropertyChanged("RightComparisionOverallAvgPressureDiff");
                NotifyPropertyChanged("RightComparisionOverallAvgPressureAreaDiff");
                NotifyPropertyChanged("RightComparisionOverallAvgPressureAreaCM2Diff");
                NotifyPropertyChanged("RightComparisionOverallMaxPressureDiff");
                NotifyPropertyChanged("RightComparisionOverallMinPressureDiff");
            }
        }

        #region Methods

        /// <summary>
        /// Raises notifications for the left overall comparison values and their percentage shares
        /// without changing any stored value. This makes bindings re-read getters whose results
        /// depend on state outside the setters, such as ShowLeftValues. The difference strings are
        /// not in this list.
        /// </summary>
        private void UpdateLeftComparisionOverallStatistic()
        {
            NotifyPropertyChanged("LeftComparisionOverallAvgPressure");
            NotifyPropertyChanged("LeftComparisionOverallTtlPressurePercent");
            NotifyPropertyChanged("LeftComparisionOverallTtlFrontPressurePercent");
            NotifyPropertyChanged("LeftComparisionOverallTtlBackPressurePercent");
            NotifyPropertyChanged("LeftComparisionOverallAvgPressureArea");
            NotifyPropertyChanged("LeftComparisionOverallAvgPressureAreaCM2");
            NotifyPropertyChanged("LeftComparisionOverallMaxPressure");
            NotifyPropertyChanged("LeftComparisionOverallMinPressure");
        }

        /// <summary>
        /// Right-side counterpart: it re-notifies the right overall values and shares only.
        /// </summary>
        private void UpdateRightComparisionOverallStatistic()
        {
            NotifyPropertyChanged("RightComparisionOverallAvgPressure");
            NotifyPropertyChanged("RightComparisionOverallTtlPressurePercent");
            NotifyPropertyChanged("RightComparisionOverallTtlFrontPressurePercent");
            NotifyPropertyChanged("RightComparisionOverallTtlBackPressurePercent");
            NotifyPropertyChanged("RightComparisionOverallAvgPressureArea");
            NotifyPropertyChanged("RightComparisionOverallAvgPressureAreaCM2");
            NotifyPropertyChanged("RightComparisionOverallMaxPressure");
            NotifyPropertyChanged("RightComparisionOverallMinPressure");
        }

        /// <summary>
        /// Re-notifies the left Current comparison values and shares, using the same list as the
        /// Overall method.
        /// </summary>
        private void UpdateLeftComparisionCurrentStatistic()
        {
            NotifyPropertyChanged("LeftComparisionCurrentAvgPressure");
            NotifyPropertyChanged("LeftComparisionCurrentTtlPressurePercent");
            NotifyPropertyChanged("LeftComparisionCurrentTtlFrontPressurePercent");
            NotifyPropertyChanged("LeftComparisionCurrentTtlBackPressurePercent");
            NotifyPropertyChanged("LeftComparisionCurrentAvgPressureArea");
            NotifyPropertyChanged("LeftComparisionCurrentAvgPressureAreaCM2");
            NotifyPropertyChanged("LeftComparisionCurrentMaxPressure");
            NotifyPropertyChanged("LeftComparisionCurrentMinPressure");
        }

        /// <summary>
        /// Re-notifies the right Current comparison values and shares.
        /// </summary>
        private void UpdateRightComparisionCurrentStatistic()
        {
            NotifyPropertyChanged("RightComparisionCurrentAvgPressure");
            NotifyPropertyChanged("RightComparisionCurrentTtlPressurePercent");
            NotifyPropertyChanged("RightComparisionCurrentTtlFrontPressurePercent");
            NotifyPropertyChanged("RightComparisionCurrentTtlBackPressurePercent");
            NotifyPropertyChanged("RightComparisionCurrentAvgPressureArea");
            NotifyPropertyChanged("RightComparisionCurrentAvgPressureAreaCM2");
            NotifyPropertyChanged("RightComparisionCurrentMaxPressure");
            NotifyPropertyChanged("RightComparisionCurrentMinPressure");
        }

        /// <summary>
        /// Flips the mode through the property setter rather than the backing field, so every
        /// notification in that setter fires.
        /// </summary>
        private void DiffValuesDisplayMode_Click(object sender, RoutedEventArgs e)
        {
            if (ShowDifferencePercentStatisticValues)
            {
                ShowDifferencePercentStatisticValues = false;
            }
            else
            {
                ShowDifferencePercentStatisticValues = true;
            }
        }
        /// <summary>
        /// When comparison is shown, the width comes from the StatisticColumnWidth resource, which
        /// must be a GridLength for the cast to succeed. Otherwise a fixed 0.43-star width is used.
        /// FindResource throws if the key cannot be found.
        /// </summary>
        public GridLength CurrentColumnWidth
        {
            get
            {
                if(ShowComparisionStatisticValues)
                {
                    return (GridLength) FindResource("StatisticColumnWidth");
                }
                return new GridLength(0.43, GridUnitType .Star);
            }
        }
        /// <summary>
        /// Minimum width of the difference column. A value of 0 while comparison is hidden lets the
        /// column collapse. The resource must be a boxed double, or the unboxing cast throws.
        /// </summary>
        public double DifferenceColumnMinWidth
        {
            get
            {
                if(ShowComparisionStatisticValues)
                {
                    return (double) FindResource("StatisticDiffColumnWidthValue");
                }
                return 0;
            }
        }
        /// <summary>
        /// Same rule for the reference column, using the StatisticColumnWidthValue resource.
        /// </summary>
        public double ReferenceColumnMinWidth
        {
            get
            {
                if(ShowComparisionStatisticValues)
                {
                    return (double) FindResource("StatisticColumnWidthValue");
                }
                return 0;
            }
        }
        /// <summary>
        /// Always read from resources, whatever the comparison mode.
        /// </summary>
        public double LabelColumnMinWidth
        {
            get
            {
                return (double )FindResource("LabelColumnMinWidth");
            }
        }
        #endregion Methods

        #region Event Handling
        /// <summary>
        /// Routes by side index: 0 goes to the left handler, and any other value, such as 1, goes
        /// to the right handler. It returns Task so the catch can await the async logger.
        /// </summary>
        private async Task VisuPressApp_NewCurrentStatisticDataReceivedForComparision(int visIdx, float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure, double ttlBackPressure, int pressureArea, double pressureAreaMM2, ulong frameCounter)
        {
            try
            {
                if(visIdx == 0)
                {
                    OnLeftCurrentStatisticDataReceivedForComparision(maxPressure, minPressure, avgPressure, ttlFrontPressure, ttlBackPressure, pressureArea, pressureAreaMM2, frameCounter);
                }
                else
                {
                    OnRightCurrentStatisticDataReceivedForComparision(maxPressure, minPressure, avgPressure, ttlFrontPressure, ttlBackPressure, pressureArea, pressureAreaMM2, frameCounter);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync(nameof(VisuPressApp_NewCurrentStatisticDataReceivedForComparision) + "(...) failed!", ex);
            }
        }

        /// <summary>
        /// Copies one current-statistic sample into the left comparison properties.
        /// DeviceLeftStatsCalcLock serializes this with other code that takes the same lock. The
        /// sample is dropped while m_eCalibrationState is NeutralPressureRight. Exceptions are
        /// logged synchronously and not rethrown.
        /// </summary>
        private void OnLeftCurrentStatisticDataReceivedForComparision(float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure, double ttlBackPressure, int pressureArea, double pressureAreaMM2, ulong frameCounter)
        {
            try
            {
                lock (DeviceLeftStatsCalcLock)
                {
                    if (m_eCalibrationState != PressureCalibrationState.NeutralPressureRight)
                    {
                        LeftComparisionCurrentAvgPressure = avgPressure;
                        // The total is not delivered by the event but derived as front plus back,
                        // e.g. 120.5 + 80.0 = 200.5.
                        LeftComparisionCurrentTtlPressure = ttlFrontPressure + ttlBackPressure;
                        LeftComparisionCurrentTtlFrontPressure = ttlFrontPressure;
                        LeftComparisionCurrentTtlBackPressure = ttlBackPressure;

                        LeftComparisionCurrentAvgPressureArea = pressureArea;
                        // Converts the incoming mm² area to cm² by dividing by 100, since 1 cm² is
                        // 100 mm². For example, 2350 mm² becomes 23.5.
                        LeftComparisionCurrentAvgPressureAreaCM2 = pressureAreaMM2 / 100.0;

                        LeftComparisionCurrentMaxPressure = maxPressure;
                        LeftComparisionCurrentMinPressure = minPressure;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(nameof(OnLeftCurrentStatisticDataReceivedForComparision) + "(...) failed!", ex);
            }
        }

        /// <summary>
        /// Right-side mirror of the left handler. It uses DeviceRightStatsCalcLock and drops
        /// samples while the state is NeutralPressureLeft.
        /// </summary>
        private void OnRightCurrentStatisticDataReceivedForComparision(float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure, double ttlBackPressure, int pressureArea, double pressureAreaMM2, ulong frameCounter)
        {
            try
            {
                lock (DeviceRightStatsCalcLock)
                {
                    if (m_eCalibrationState != PressureCalibrationState.NeutralPressureLeft)
                    {
                        RightComparisionCurrentAvgPressure = avgPressure;
                        RightComparisionCurrentTtlPressure = ttlFrontPressure + ttlBackPressure;
                        RightComparisionCurrentTtlFrontPressure = ttlFrontPressure;
                        RightComparisionCurrentTtlBackPressure = ttlBackPressure;

                        RightComparisionCurrentAvgPressureArea = pressureArea;
                        RightComparisionCurrentAvgPressureAreaCM2 = pressureAreaMM2 / 100.0;

                        RightComparisionCurrentMaxPressure = maxPressure;
                        RightComparisionCurrentMinPressure = minPressure;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(nameof(OnRightCurrentStatisticDataReceivedForComparision) + "(...) failed!", ex);
            }
        }

        /// <summary>
        /// Overall counterpart of the current-statistic router, dispatching by visIdx in the same
        /// way.
        /// </summary>
        private async Task VisuPressApp_NewOverallStatisticDataReceivedForComparision(int visIdx, float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure, double ttlBackPressure, int pressureArea, double pressureAreaMM2, ulong frameCounter)
        {
            try
            {
                if(visIdx == 0)
                {
                    OnLeftOverallStatisticDataReceivedForComparision(maxPressure, minPressure, avgPressure, ttlFrontPressure, ttlBackPressure, pressureArea, pressureAreaMM2, frameCounter);
                }
                else
                {
                    OnRightOverallStatisticDataReceivedForComparision(maxPressure, minPressure, avgPressure, ttlFrontPressure, ttlBackPressure, pressureArea, pressureAreaMM2, frameCounter);
                }
            }
            catch (Exception ex)
            {
                await Logger.LogExceptionAsync(nameof(VisuPressApp_NewOverallStatisticDataReceivedForComparision) + "(...) failed!", ex);
            }
        }

        /// <summary>
        /// Writes one overall sample into the left comparison properties, using the same lock,
        /// calibration check, total derivation and mm²-to-cm² conversion as the current handler.
        /// </summary>
        private void OnLeftOverallStatisticDataReceivedForComparision(float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure, double ttlBackPressure, int pressureArea, double pressureAreaMM2, ulong frameCounter)
        {
            try
            {
                lock (DeviceLeftStatsCalcLock)
                {
                    if (m_eCalibrationState != PressureCalibrationState.NeutralPressureRight)
                    {
                        LeftComparisionOverallAvgPressure = avgPressure;
                        LeftComparisionOverallTtlPressure = ttlFrontPressure + ttlBackPressure;
                        LeftComparisionOverallTtlFrontPressure = ttlFrontPressure;
                        LeftComparisionOverallTtlBackPressure = ttlBackPressure;

                        LeftComparisionOverallAvgPressureArea = pressureArea;
                        LeftComparisionOverallAvgPressureAreaCM2 = pressureAreaMM2 / 100.0;

                        LeftComparisionOverallMaxPressure = maxPressure;
                        LeftComparisionOverallMinPressure = minPressure;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(nameof(OnLeftOverallStatisticDataReceivedForComparision) + "(...) failed!", ex);
            }
        }

        /// <summary>
        /// Right overall handler, using DeviceRightStatsCalcLock and skipping samples while the
        /// state is NeutralPressureLeft.
        /// </summary>
        private void OnRightOverallStatisticDataReceivedForComparision(float maxPressure, float minPressure, float avgPressure, double ttlFrontPressure, double ttlBackPressure, int pressureArea, double pressureAreaMM2, ulong frameCounter)
        {
            try
            {
                lock (DeviceRightStatsCalcLock)
                {
                    if (m_eCalibrationState != PressureCalibrationState.NeutralPressureLeft)
                    {
                        RightComparisionOverallAvgPressure = avgPressure;
                        // The total is assigned before front and back. The front and back setters
                        // notify their Percent properties, which divide by this total, so a
                        // binding that refreshes on that notification already sees the new total.
                        RightComparisionOverallTtlPressure = ttlFrontPressure + ttlBackPressure;
                        RightComparisionOverallTtlFrontPressure = ttlFrontPressure;
                        RightComparisionOverallTtlBackPressure = ttlBackPressure;

                        RightComparisionOverallAvgPressureArea = pressureArea;
                        // For example, 1800 mm² is stored as 18.0 cm², and its setter notifies the
                        // cm² Diff string.
                        RightComparisionOverallAvgPressureAreaCM2 = pressureAreaMM2 / 100.0;

                        RightComparisionOverallMaxPressure = maxPressure;
                        RightComparisionOverallMinPressure = minPressure;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(nameof(OnRightOverallStatisticDataReceivedForComparision) + "(...) failed!", ex);
            }
        }
        #endregion Event Handling

        #endregion Comparision stuff

        #region Bildauswertung properties

        /// <summary>
        /// Read from application settings on every get. No change notification is raised here.
        /// </summary>
        public bool UseColorScaleSlider
        {
            get { return Properties.Settings.Default.UseColorScaleSlider; }
        }

        /// <summary>
        /// Fixed name that matches the Properties.PlantaPressMeasurementPage resource class, which
        /// supplies the labels and tooltips above.
        /// </summary>
        public string TranslationResourceName
        {
            get { return "PlantaPressMeasurementPage"; }
        }

        #endregion
    }
}
