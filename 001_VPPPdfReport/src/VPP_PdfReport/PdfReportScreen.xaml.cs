/*
 * Builds the PDF report options screen by wiring its buttons, checkboxes and header items to their
 * handlers, and declares the result types it hands out. ConnectLayoutEvents subscribes every
 * handler with +=, so it must run once per control instance. The nested delegate carries a
 * PdfOptionsDialogResult to whoever is told the dialog closed. PDFOptionsSelectionInitResult pairs
 * an initialisation success flag with a report version number.
 */
using Helpers;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Web;
using System.Windows.Shapes;
using VisuPressPlugins;
using VPP_CamExport;
using static VPP_PdfReport.PdfOptionsScreen;

namespace VPP_PdfReport
{
    public partial class PdfOptionsScreen : UserControl, INotifyPropertyChanged, IVisuPressPlugin, IGeneralStatisticData2Plugin, IGeneralStatisticDataPlugin, IDataVisualizationPlugin, IVisuPressPluginMenuIntegration, IScreenPlugin, IRecordDataOperationPlugin, IMasterDataOperationPlugin, IRecordDataComparisionPlugin
    {
        /// <summary>
        /// Each subscription adds a handler and nothing removes them, so a second call would make
        /// every event run its handler twice.
        /// </summary>
        private void ConnectLayoutEvents()
        {
            // Both lifecycle events are raised by the control itself, not by a child element.
            Loaded += ContentDialog_LoadedAsync;
            IsVisibleChanged += UserControl_IsVisibleChanged;

            // All four header navigation items share the same hover handlers, and each has its own
            // click handler. PreviewMouseLeftButtonDown is the tunnelling event, so it reaches the
            // handler before any child element handles the bubbling MouseLeftButtonDown.
            PrevPdfHeaderItem.MouseEnter += NavButtonEnter;
            PrevPdfHeaderItem.MouseLeave += NavButtonLeave;
            PrevPdfHeaderItem.PreviewMouseLeftButtonDown += PreviousPdfHeaderItem_PreviewMouseLeftButtonDown;

            AddPdfHeaderItem.MouseEnter += NavButtonEnter;
            AddPdfHeaderItem.MouseLeave += NavButtonLeave;
            AddPdfHeaderItem.PreviewMouseLeftButtonDown += AddPdfHeaderItem_PreviewMouseLeftButtonDown;

            RemovePdfHeaderItem.MouseEnter += NavButtonEnter;
            RemovePdfHeaderItem.MouseLeave += NavButtonLeave;
            RemovePdfHeaderItem.PreviewMouseLeftButtonDown += RemovePdfHeaderItem_PreviewMouseLeftButtonDown;

            NextPdfHeaderItem.MouseEnter += NavButtonEnter;
            NextPdfHeaderItem.MouseLeave += NavButtonLeave;
            NextPdfHeaderItem.PreviewMouseLeftButtonDown += NextPdfHeaderItem_PreviewMouseLeftButtonDown;

            ResetSignaturImageButton.Click += ResetSignaturImageButton_Click;

            // The header image rectangle gets the same hover handlers as the navigation items, so
            // it reacts to the pointer like a button.
            PdfHeaderImageRectangle.PreviewMouseLeftButtonDown += AddPdfHeaderItemImage_PreviewMouseLeftButtonDown;
            PdfHeaderImageRectangle.MouseEnter += NavButtonEnter;
            PdfHeaderImageRectangle.MouseLeave += NavButtonLeave;

            ChooseAsLeftHeaderElementButton.Click += ChooseAsLeftHeaderElementButton_Click;
            HeaderImageACheckBox.Unchecked += HeaderImageACheckBox_Unchecked;
            HeaderImageACheckBox.Checked += HeaderImageACheckBox_Checked;
            // The signature checkboxes are routed to handlers named for header text. The A side
            // and the B side each have their own set of four handlers.
            HeaderSignatureACheckBox.Unchecked += HeaderTextACheckBox_Unchecked;
            HeaderSignatureACheckBox.Checked += HeaderTextACheckBox_Checked;

            ChooseAsRightHeaderElementButton.Click += ChooseAsRightHeaderElementButton_Click;
            HeaderImageBCheckBox.Unchecked += HeaderImageBCheckBox_Unchecked;
            HeaderImageBCheckBox.Checked += HeaderImageBCheckBox_Checked;
            HeaderSignatureBCheckBox.Unchecked += HeaderTextBCheckBox_Unchecked;
            HeaderSignatureBCheckBox.Checked += HeaderTextBCheckBox_Checked;

            // Only the "all" box handles Checked. Unchecking any single personal data box runs the
            // same handler as unchecking the "all" box, so every such uncheck goes through one
            // shared path.
            PersonalDataAllCheckBox.Checked += PersonalDataAllCheckBox_Checked;
            PersonalDataAllCheckBox.Unchecked += PersonalDataAllCheckBox_Unchecked;
            HealthInsuranceCheckBox.Unchecked += PersonalDataAllCheckBox_Unchecked;
            CareInsuranceCheckBox.Unchecked += PersonalDataAllCheckBox_Unchecked;
            OtherInsuranceCheckBox.Unchecked += PersonalDataAllCheckBox_Unchecked;
            PersonalDataRemarks.Unchecked += PersonalDataAllCheckBox_Unchecked;
            PersonalDataImage.Unchecked += PersonalDataAllCheckBox_Unchecked;
            ChoicePersonalInfosButton.Click += ChoicePersonalInfosButtonClick;

            AnalyseDataAllCheckBox.Checked += AnalyseDataAllCheckBox_Checked;
            AnalyseDataAllCheckBox.Unchecked += AnalyseDataAllCheckBox_Unchecked;

            ComparisionDataAllCheckBox.Checked += ComparisionDataAllCheckBox_Checked;
            ComparisionDataAllCheckBox.Unchecked += ComparisionDataAllCheckBox_Unchecked;
            // The only-comparison box has its own pair of handlers, separate from the "all"
            // comparison box.
            OnlyComparisonCheckBox.Checked += ComparisionDataOnlyComparisonCheckBox_Checked;
            OnlyComparisonCheckBox.Unchecked += ComparisionDataOnlyComparisonCheckBox_Unchecked;

            BackFromPersonalInfosButton.Click += BackFromPersonalInfosButtonClick;
            // The button names differ from the handler names: Cancel goes to the secondary
            // handler, Send to the tertiary, Create to the primary and Store to the store handler.
            CancelButton.Click += ContentDialog_SecondaryButtonClick;
            SendReportButton.Click += ContentDialog_TertiaryButtonClick;
            CreateReportButton.Click += ContentDialog_PrimaryButtonClick;
            StoreReportButton.Click += ContentDialog_StoreButtonClick;
        }

        public delegate void NotifyHumanPDFOptionsDialogClosed(PdfOptionsDialogResult dialogResult);

    }
    
    /// <summary>
    /// Both properties have private setters, so they are set only in the constructor. A default
    /// instance has Success false and Version 0.
    /// </summary>
    public struct PDFOptionsSelectionInitResult
    {
        public PDFOptionsSelectionInitResult(bool initResult, double reportVersion)
        {
            this.Success = initResult;
            this.Version = reportVersion;
        }

        public bool Success
        {
            get;
            private set;
        }
        public double Version
        {
            get;
            private set;
        }

    }

}
