/*
 * Builds the live preview of the PDF report's first page inside the options screen.
 * InitPersonalInfoOptionsForReport copies the personal-info option items from PDFSettings, fills
 * each item's label, tooltip and value, and rebuilds a two-column grid of TextBlocks whose
 * Visibility is bound to the item. When a user toggles an item's OptionState,
 * PersonalInfoOptionItem_PropertyChanged passes it to SetPreviewVisibilityForPersonalOptionInfo,
 * which shows or hides that grid row or the photo rectangle. The read-only PdfPreview* properties
 * feed the other bound texts and images, using loaded master and record data when present and
 * resource example strings otherwise. The button and visibility handlers route into loading and
 * OptionSelectionFinished.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Helpers;
using Helpers.Extensions;
using VPP_CamExport;
using VPP_PdfReport;

#nullable enable

namespace VPP_PdfReport
{
    public partial class PdfOptionsScreen : UserControl, INotifyPropertyChanged,
                       VisuPressPlugins.IVisuPressPlugin,
                       VisuPressPlugins.IGeneralStatisticData2Plugin,
                       VisuPressPlugins.IGeneralStatisticDataPlugin,
                       VisuPressPlugins.IDataVisualizationPlugin,
                       VisuPressPlugins.IVisuPressPluginMenuIntegration,
                       VisuPressPlugins.IScreenPlugin,
                       VisuPressPlugins.IRecordDataOperationPlugin,
                       VisuPressPlugins.IMasterDataOperationPlugin,
                       VisuPressPlugins.IRecordDataComparisionPlugin
    {
        #region properties and variables

        /// <summary>
        /// Rebuilds the personal-data part of the preview from PDFSettings and the current master
        /// and record data, then refreshes the dependent bindings. It can run repeatedly: the grid
        /// is emptied first, and each item's handler is removed before it is added again, so items
        /// shared with PDFSettings keep one subscription each.
        /// </summary>
        private void InitPersonalInfoOptionsForReport()
        {
            // The country is resolved once, before the loop, because only the Address case uses
            // it. Free text wins; an empty Country falls back to the CountryList entry at
            // CountryIndex. With no master data it stays empty.
            string country = "";
            if (CurrentMasterData != null)
            {
                country = CurrentMasterData.Country;
                if (country.Length == 0)
                {
                    country = GetPluginStringRessourceListValue(CurrentMasterData.CountryIndex, "CountryList");
                }
            }

            // A new collection is built on every call, so the remove-then-add of the collection
            // handler only ever adds it once; the handler itself does nothing. The items are the
            // same OptionItem objects held by PDFSettings.
            m_ocPersonalInfosOptionsForReport = new ObservableCollection<OptionItem>(this.PDFSettings.PersonalInfosOptionsForReport);
            m_ocPersonalInfosOptionsForReport.CollectionChanged -= new NotifyCollectionChangedEventHandler(PersonalInfosOptionsForReport_CollectionChanged);
            m_ocPersonalInfosOptionsForReport.CollectionChanged += new NotifyCollectionChangedEventHandler(PersonalInfosOptionsForReport_CollectionChanged);

            // Both rows and children are cleared, otherwise each call would append another full
            // set of rows below the old ones.
            PatientInfosPreviewGrid.RowDefinitions.Clear();
            PatientInfosPreviewGrid.Children.Clear();

            for (int i = 0; i < m_ocPersonalInfosOptionsForReport.Count; i++)
            {
                OptionItem item = m_ocPersonalInfosOptionsForReport[i];

                item.PropertyChanged -= new PropertyChangedEventHandler(PersonalInfoOptionItem_PropertyChanged);
                item.PropertyChanged += new PropertyChangedEventHandler(PersonalInfoOptionItem_PropertyChanged);
                // Label and tooltip come from resources keyed by OptionId plus "_Text"; for
                // OptionId "Gender" the label is the "Gender_Text" string followed by a colon.
                item.OptionLabel = GetPluginStringResource(item.OptionId + "_Text") + ":";
                item.OptionTooltip = GetPluginStringResource("PersonalInfoOption_TooltipPart") + " " + GetPluginStringResource(item.OptionId + "_Text") + ".";

                // The example value from the "_PreviewValue" resource stays in effect when no
                // master data is loaded, when the OptionId matches no case below (such as
                // PatientImage), or for RecordId when no record data is loaded.
                string data = GetPluginStringResource(item.OptionId + "_PreviewValue");
                if (CurrentMasterData != null)
                {
                    // Maps each known OptionId to its master data field; list-backed fields
                    // (address form, title, gender) are turned into display text through the named
                    // resource list.
                    switch (item.OptionId)
                    {
                        case "FormOfAddress":
                            data = GetPluginStringRessourceListValue(CurrentMasterData.FormOfAddress, "FormOfAddressList");
                            break;
                        case "PersonTitle":
                            data = GetPluginStringRessourceListValue(CurrentMasterData.Title, "TitleList");
                            break;
                        case "Name":
                            data = CurrentMasterData.FamilyName + ", " + CurrentMasterData.GivenName;
                            break;
                        case "DateOfBirth":
                            // An empty date shows "-"; otherwise the fixed dd.MM.yyyy pattern
                            // gives, for 3 March 1980, "03.03.1980".
                            if (!CurrentMasterData.Birthday.IsEmptyDate())
                                data = CurrentMasterData.Birthday.ToString("dd.MM.yyyy");
                            else
                                data = "-";
                            break;
                        case "Gender":
                            data = GetPluginStringRessourceListValue(CurrentMasterData.Gender, "GenderList");
                            break;
                        case "Address":
                            // The address spans three lines: street and number, postal code and
                            // city, then the country resolved before the loop.
                            data = CurrentMasterData.Street + " " + CurrentMasterData.HouseNumber + Environment.NewLine
                                          + CurrentMasterData.PostalCode + " " + CurrentMasterData.City + Environment.NewLine
                                          + country;
                            break;
                        case "TelephoneNumber":
                            data = CurrentMasterData.TelephoneNumber;
                            break;
                        case "MobileNumber":
                            data = CurrentMasterData.MobileNumber;
                            break;
                        case "EmailAddress":
                            data = CurrentMasterData.EmailAddress;
                            break;
                        case "BodyHeight":
                            data = CurrentMasterData.BodyHeightText;
                            break;
                        case "BodyWeight":
                            data = CurrentMasterData.BodyWeightText;
                            break;
                        case "ShoeSize":
                            data = CurrentMasterData.ShoeSize;
                            break;
                        case "Insoles":
                            data = CurrentMasterData.Insoles;
                            break;
                        case "HealthInsurance":
                            data = CurrentMasterData.HealthInsurance;
                            break;
                        case "HealthInsuranceId":
                            data = CurrentMasterData.HealthInsuranceId;
                            break;
                        case "InsuredClassification":
                            data = CurrentMasterData.InsuredClassificationString;
                            break;
                        case "ExtendedInsuredClassification":
                            data = CurrentMasterData.ExtendedInsuredClassification;
                            break;
                        case "ExtendedInsuranceCardId":
                            data = CurrentMasterData.ExtendedInsuranceCardId;
                            break;
                        case "DateOfExpiryInsuranceCard":
                            if (!CurrentMasterData.DateOfExpireInsuranceCard.IsEmptyDate())
                                data = CurrentMasterData.DateOfExpireInsuranceCard.ToString("dd.MM.yyyy");
                            else
                                data = "-";
                            break;
                        case "RecordId":
                            // RecordId is the only value taken from the record rather than the
                            // master data.
                            if (CurrentRecordData != null)
                            {
                                data = CurrentRecordData.RecordId;
                            }
                            break;
                    }
                }

                // PatientImage gets no grid row; it is shown through the separate photo rectangle
                // handled in SetPreviewVisibilityForPersonalOptionInfo.
                if (item.OptionId != "PatientImage")
                {
                    item.OptionValue = data;

                    // The binding's source is the item, so setting item.Visibility later shows or
                    // hides both TextBlocks of the row without rebuilding the grid. The same
                    // binding is applied to the label and the value.
                    Binding visibilityBinding = new Binding("Visibility")
                    {
                        Source = item
                    };

                    // An Auto-height row shrinks to nothing when both of its TextBlocks are
                    // Collapsed, so switched-off options leave no gap.
                    PatientInfosPreviewGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                    TextBlock label = new TextBlock()
                    {
                        Text = item.OptionLabel
                    };
                    label.SetBinding(TextBlock.VisibilityProperty, visibilityBinding);
                    label.Style = this.FindResource("PdfPreviewTextStyle") as Style;
                    label.FontSize = 7.0;
                    label.Margin = new Thickness(0);

                    // The unit is added only to the displayed text; OptionValue keeps the plain
                    // value. A BodyHeightText of "180" shows as "180 cm".
                    var value = item.OptionValue;
                    if (item.OptionId == "BodyHeight")
                    {
                        value += " cm";
                    }
                    else if (item.OptionId == "BodyWeight")
                    {
                        value += " kg";
                    }

                    TextBlock control = new TextBlock()
                    {
                        Text = value,
                        Margin = new Thickness(0)
                    };

                    // The record id is drawn at 3.8 while every other value uses 7.0.
                    if (item.OptionId == "RecordId")
                    {
                        control.FontSize = 3.8;
                    }
                    else
                    {
                        control.FontSize = 7.0;
                    }

                    control.SetBinding(VisibilityProperty, visibilityBinding);

                    control.Style = this.FindResource("PdfPreviewTextStyle") as Style;

                    PatientInfosPreviewGrid.Children.Add(label);
                    // Count - 1 is the row just added for this item; the label goes in column 0
                    // and the value in column 1.
                    Grid.SetRow(label, PatientInfosPreviewGrid.RowDefinitions.Count - 1);
                    Grid.SetColumn(label, 0);

                    PatientInfosPreviewGrid.Children.Add(control);
                    Grid.SetRow(control, PatientInfosPreviewGrid.RowDefinitions.Count - 1);
                    Grid.SetColumn(control, 1);
                }

                // Runs for every item, PatientImage included, so the preview matches each
                // OptionState before any change event arrives.
                SetPreviewVisibilityForPersonalOptionInfo(item);
            }

            // These getters read CurrentMasterData and CurrentRecordData, so bindings must be told
            // to read them again after a reload.
            NotifyPropertyChanged("PdfPreviewExampleFoto");
            NotifyPropertyChanged("PdfPreviewVisuPressVersion");
            NotifyPropertyChanged("PdfPreviewRecordId");
            NotifyPropertyChanged("PdfPreviewRecordDescription");
        }

        private void PersonalInfosOptionsForReport_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
        }


        /// <summary>
        /// Reacts only to OptionState changes; every other property change, including the
        /// Visibility that SetPreviewVisibilityForPersonalOptionInfo sets, returns early, so the
        /// handler does not re-enter itself.
        /// </summary>
        private void PersonalInfoOptionItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "OptionState")
                return;

            // The exact type comparison means a sender of a type derived from OptionItem is not
            // handled.
            if (typeof(OptionItem) == sender.GetType())
            {
                OptionItem? item = sender as OptionItem;
                SetPreviewVisibilityForPersonalOptionInfo(item);
            }
        }

        /// <summary>
        /// Switching on makes the row or photo Visible. Switching off collapses a text row,
        /// removing its space, but only hides the photo rectangle, which keeps its place in the
        /// layout.
        /// </summary>
        private void SetPreviewVisibilityForPersonalOptionInfo(OptionItem item)
        {
            if (item.OptionState)
            {
                if (item.OptionId == "PatientImage")
                {
                    this.PdfPreviewExampleFotoRectangle.Visibility = Visibility.Visible;
                    NotifyPropertyChanged("PdfPreviewExampleFoto");
                }
                else
                {
                    item.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (item.OptionId == "PatientImage")
                {
                    this.PdfPreviewExampleFotoRectangle.Visibility = Visibility.Hidden;
                    NotifyPropertyChanged("PdfPreviewExampleFoto");
                }
                else
                {
                    item.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Shows "-" until a record is loaded.
        /// </summary>
        public string PdfPreviewRecordId
        {
            get
            {
                if (CurrentRecordData != null)
                {
                    return CurrentRecordData.RecordId;
                }

                return "-";
            }
        }
        public string PdfPreviewRecordDescription
        {
            get
            {
                if (CurrentRecordData != null)
                {
                    return CurrentRecordData.RecordDescription;
                }

                return "-";
            }
        }

        /// <summary>
        /// The version text comes from the executing assembly and is prefixed with the product name
        /// and "v".
        /// </summary>
        public string PdfPreviewVisuPressVersion
        {
            get
            {
                return "VisuPress v" + GetVisuPressVersionFromExecutingAssembly();
            }
        }

        /// <summary>
        /// Evaluated on each read, so it shows today's date in the current culture's short date
        /// format after the resource label.
        /// </summary>
        public string PdfPreviewCreationDate
        {
            get
            {
                return GetPluginStringResource("PdfPreviewCreationDate_Text") + " " + DateTime.Now.ToShortDateString();
            }
        }

        /// <summary>
        /// This and the following label getters are plain resource lookups by fixed "_Text" keys
        /// and never depend on loaded data.
        /// </summary>
        public string PdfPreviewIdentification
        {
            get
            {
                return GetPluginStringResource("PdfPreviewIdentification_Text");
            }
        }

        public string PdfPreviewPageNumber
        {
            get
            {
                return GetPluginStringResource("PdfPreviewPageNumber_Text");
            }
        }

        public string PdfPreviewPatientData
        {
            get
            {
                return GetPluginStringResource("PdfPreviewPatientData_Text");
            }
        }

        public string PdfPreviewFormOfAddress
        {
            get
            {
                return GetPluginStringResource("PdfPreviewFormOfAddress_Text");
            }
        }

        public string PdfPreviewFormOfAddressValue
        {
            get
            {
                return GetPluginStringResource("PdfPreviewFormOfAddressValue_Text");
            }
        }

        public string PdfPreviewTitle
        {
            get
            {
                return GetPluginStringResource("PdfPreviewTitle_Text");
            }
        }

        public string PdfPreviewTitleValue
        {
            get
            {
                return GetPluginStringResource("PdfPreviewTitleValue_Text");
            }
        }

        public string PdfPreviewFamilyName
        {
            get
            {
                return GetPluginStringResource("PdfPreviewFamilyName_Text");
            }
        }

        /// <summary>
        /// Like the other Value getters below, returns the real field when master data is loaded
        /// and the resource example text otherwise.
        /// </summary>
        public string PdfPreviewFamilyNameValue
        {
            get
            {
                if (CurrentMasterData != null)
                {
                    return CurrentMasterData.FamilyName;
                }

                return GetPluginStringResource("PdfPreviewFamilyNameValue_Text");
            }
        }

        public string PdfPreviewName
        {
            get
            {
                return GetPluginStringResource("PdfPreviewName_Text");
            }
        }

        public string PdfPreviewNameValue
        {
            get
            {
                if (CurrentMasterData != null)
                {
                    return CurrentMasterData.FamilyName + ", " + CurrentMasterData.GivenName;
                }

                return GetPluginStringResource("PdfPreviewNameValue_Text");
            }
        }

        public string PdfPreviewBirthday
        {
            get
            {
                return GetPluginStringResource("PdfPreviewBirthday_Text");
            }
        }

        /// <summary>
        /// Unlike the grid path, which shows "-", a loaded but empty birthday falls through to the
        /// resource example value.
        /// </summary>
        public string PdfPreviewBirthdayValue
        {
            get
            {
                if (CurrentMasterData != null)
                {
                    if (!CurrentMasterData.Birthday.IsEmptyDate())
                        return CurrentMasterData.Birthday.ToString("dd.MM.yyyy");
                }

                return GetPluginStringResource("PdfPreviewBirthdayValue_Text");
            }
        }


        /// <summary>
        /// The setter also notifies the width property, because that width is derived from this
        /// image.
        /// </summary>
        public ImageSource? PdfPreviewHeadlineImageA {
            get
            {
                return m_PdfPreviewHeadlineImageA;
            }
            set
            {
                m_PdfPreviewHeadlineImageA = value;
                NotifyPropertyChanged("PdfPreviewHeadlineImageA");
                NotifyPropertyChanged("PdfPreviewHeadlineImageAWidth");
            }
        }

        /// <summary>
        /// Scales the image to the rectangle's height while keeping its aspect ratio: a 40-high
        /// rectangle and a 300 by 100 image give 40 × 300 / 100 = 120. Returns 0 when the image or
        /// rectangle is missing.
        /// </summary>
        public double PdfPreviewHeadlineImageAWidth
        {
            get
            {
                if (PdfPreviewHeadlineImageA != null && PdfPreviewHeadlineImageARectangle != null)
                {
                    return
                        PdfPreviewHeadlineImageARectangle.Height * PdfPreviewHeadlineImageA.Width / PdfPreviewHeadlineImageA.Height;
                }

                return 0.0;
            }
        }

        /// <summary>
        /// Notifies only itself; no derived property depends on the signature text.
        /// </summary>
        public string? PdfPreviewHeadlineSignatureA
        {
            get
            {
                return m_strPdfPreviewHeadlineSignatureA;
            }
            set
            {
                m_strPdfPreviewHeadlineSignatureA = value;
                NotifyPropertyChanged("PdfPreviewHeadlineSignatureA");
            }
        }

        /// <summary>
        /// Second headline image; its setter likewise notifies the derived width.
        /// </summary>
        public ImageSource? PdfPreviewHeadlineImageB
        {
            get
            {
                return m_PdfPreviewHeadlineImageB;
            }
            set
            {
                m_PdfPreviewHeadlineImageB = value;
                NotifyPropertyChanged("PdfPreviewHeadlineImageB");
                NotifyPropertyChanged("PdfPreviewHeadlineImageBWidth");
            }
        }

        /// <summary>
        /// Same aspect-ratio rule as image A, using rectangle B's height.
        /// </summary>
        public double PdfPreviewHeadlineImageBWidth
        {
            get
            {
                if (PdfPreviewHeadlineImageB != null && this.PdfPreviewHeadlineImageBRectangle != null)
                {
                    return
                        PdfPreviewHeadlineImageBRectangle.Height * this.PdfPreviewHeadlineImageB.Width / this.PdfPreviewHeadlineImageB.Height;
                }

                return 0.0;
            }
        }

        public string? PdfPreviewHeadlineSignatureB
        {
            get
            {
                return m_strPdfPreviewHeadlineSignatureB;
            }
            set
            {
                m_strPdfPreviewHeadlineSignatureB = value;
                NotifyPropertyChanged("PdfPreviewHeadlineSignatureB");
            }
        }


        /// <summary>
        /// Three outcomes: loaded master data with a personal image returns that image, loaded
        /// master data without one returns null, and no master data returns a sample photo from an
        /// embedded resource.
        /// </summary>
        public ImageSource? PdfPreviewExampleFoto
        {
            get
            {
                if (CurrentMasterData != null)
                {
                    if (CurrentMasterData.HasPersonalImage)
                    {
                        return CurrentMasterData.PatientImage;
                    }
                }
                else
                {
                    return Helpers.ImageUtil.GetImageSourceFromResource(
                          "VisuPressResX/OSV Build/Resources/ErikaMustermannFoto.jpg",
                          "VPP_PdfReport");
                }

                return null;
            }
        }

        /// <summary>
        /// Scales the photo to the rectangle's width while keeping its aspect ratio: width 60 and a
        /// 400 by 500 image give 60 × 500 / 400 = 75. Returns 0 when there is no photo.
        /// </summary>
        public double PdfPreviewExampleFotoHeight
        {
            get
            {
                double width = this.PdfPreviewExampleFotoRectangle.Width;
                if (PdfPreviewExampleFoto != null)
                    return width * PdfPreviewExampleFoto.Height / PdfPreviewExampleFoto.Width;

                return 0.0;
            }
        }

        public string PdfPreviewReportId
        {
            get
            {
                return GetPluginStringResource("PdfPreviewReportId_Text");
            }
        }


        /// <summary>
        /// Shows the same RecordId as PdfPreviewRecordId but falls back to a resource example
        /// instead of "-".
        /// </summary>
        public string PdfPreviewReportIdValue
        {
            get
            {
                if (CurrentRecordData != null)
                {
                    return CurrentRecordData.RecordId;
                }

                return GetPluginStringResource("PdfPreviewReportIdValue_Text");
            }
        }

        public string PdfPreviewHealthInsuranceName
        {
            get
            {
                return GetPluginStringResource("PdfPreviewHealthInsuranceName_Text");
            }
        }

        public string PdfPreviewHealthInsuranceNameValue
        {
            get
            {
                if (CurrentMasterData != null)
                {
                    return CurrentMasterData.HealthInsurance;
                }

                return GetPluginStringResource("PdfPreviewHealthInsuranceNameValue_Text");
            }
        }

        public string PdfPreviewHealthInsuranceId
        {
            get
            {
                return GetPluginStringResource("PdfPreviewHealthInsuranceId_Text");
            }
        }

        public string PdfPreviewHealthInsuranceIdValue
        {
            get
            {
                if (CurrentMasterData != null)
                {
                    return CurrentMasterData.HealthInsuranceId;
                }

                return GetPluginStringResource("PdfPreviewHealthInsuranceIdValue_Text");
            }
        }

        public string PdfPreviewShoesize
        {
            get
            {
                return GetPluginStringResource("PdfPreviewShoesize_Text");
            }
        }

        public string PdfPreviewShoesizeValue
        {
            get
            {
                if (CurrentMasterData != null)
                {
                    return CurrentMasterData.ShoeSize;
                }

                return GetPluginStringResource("PdfPreviewShoesizeValue_Text");
            }
        }

        /// <summary>
        /// The footer logo is loaded from the resource again on every read.
        /// </summary>
        public ImageSource? PdfPreviewTalmevioFooterImage
        {
            get
            {
                ImageSource? img = Helpers.ImageUtil.GetImageSourceFromResource("logoA.png", null);
                return img;
            }
        }

        /// <summary>
        /// Same aspect-ratio rule as the headline images, based on the footer rectangle's height.
        /// </summary>
        public double PdfPreviewTalmevioFooterImageWidth
        {
            get
            {
                double width = this.PdfPreviewTalmevioFooterImageRectangle.Height * this.PdfPreviewTalmevioFooterImage.Width / this.PdfPreviewTalmevioFooterImage.Height;
                return width;
            }
        }

        /// <summary>
        /// True only when the plugin is initialized and started and both master data and record
        /// data are loaded.
        /// </summary>
        public bool CanGeneratePdfReport
        {
            get
            {
                if (IsPluginInitialized && IsPluginStarted)
                {
                    if (CurrentMasterData != null)
                    {
                        if (CurrentRecordData != null)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }
        #endregion

        /// <summary>
        /// Loads the dialog content only on the transition from hidden to visible; its result is
        /// not awaited, so this handler returns at once.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true && (bool)e.OldValue == false)
            {
                ContentDialog_LoadedAsync(sender, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Each dialog button passes its own PdfOptionsDialogResult to OptionSelectionFinished.
        /// Exceptions are logged here because an exception leaving an async void handler would
        /// reach the dispatcher unhandled.
        /// </summary>
        private async void ContentDialog_PrimaryButtonClick(Object sender, RoutedEventArgs e)
        {
            try
            {
                await OptionSelectionFinished(PdfOptionsDialogResult.Create);
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("ContentDialog_PrimaryButtonClick(...) failed unexpected!", ex);
            }
        }

        /// <summary>
        /// Cancels the option selection through OptionSelectionFinished, logging any failure in the
        /// same way.
        /// </summary>
        private async void ContentDialog_SecondaryButtonClick(Object sender, RoutedEventArgs e)
        {
            try
            {
                await OptionSelectionFinished(PdfOptionsDialogResult.Cancel);
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("ContentDialog_SecondaryButtonClick(...) failed unexpected!", ex);
            }
        }

        /// <summary>
        /// Passes the Send result; failures are logged, not rethrown.
        /// </summary>
        private async void ContentDialog_TertiaryButtonClick(Object sender, RoutedEventArgs e)
        {
            try
            {
                await OptionSelectionFinished(PdfOptionsDialogResult.Send);
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("ContentDialog_TertiaryButtonClick(...) failed unexpected!", ex);
            }
        }

        /// <summary>
        /// Passes the Store result; failures are logged, not rethrown.
        /// </summary>
        private async void ContentDialog_StoreButtonClick(Object sender, RoutedEventArgs e)
        {
            try
            {
                await OptionSelectionFinished(PdfOptionsDialogResult.Store);
            }
            catch (Exception ex)
            {
                await VisuPress.Logging.Logger.LogExceptionAsync("ContentDialog_StoreButtonClick(...) failed unexpected!", ex);
            }
        }
    }
}
