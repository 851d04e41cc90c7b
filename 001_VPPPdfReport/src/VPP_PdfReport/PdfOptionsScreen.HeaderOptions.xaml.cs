/*
 * Keeps the PDF report settings object (PDFSettings) in step with the options screen. It covers
 * the analysis and comparison checkbox groups, two header slots A and B that each take an item
 * from the header item list, and a personal info panel. Each group's all box writes every related
 * setting at once, and a reentrancy flag lets any other sender only turn the all box off without
 * clearing the rest. The only-comparison box saves PDFSettings as JSON before clearing the
 * analysis settings and restores them from that copy when unchecked. Header items come from
 * HeaderItemsHandler, whose selection and list-change events drive button states, preview images
 * and notifications for the computed properties the view binds to. bPdfHeaderItemListWasChanged
 * marks which list changes should trigger one reload.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml.Serialization;
using Microsoft.Win32;
using Newtonsoft.Json;
using Talmevio.AppConstructionKit.AppControls;
using VisuPress.Serializing;
using Helpers;
using VPP_PdfReport.Properties;
using Application = System.Windows.Application;

namespace VPP_PdfReport
{
    public partial class PdfOptionsScreen : UserControl, INotifyPropertyChanged, VisuPressPlugins.IGeneralStatisticData2Plugin, VisuPressPlugins.IRecordDataComparisionPlugin
    {
        /// <summary>
        /// Shared Unchecked handler. When the all box itself is unchecked and no guard is set,
        /// every analysis setting is cleared; any other sender only turns the all box off. Trace: a
        /// sub-box is unchecked while the all box is checked, so the else branch sets
        /// m_bReCheckAnalyseDataSubCheckbox and sets IsChecked to false. That raises this handler
        /// again at once with the all box as sender. The guard sends the nested call into the else
        /// branch, where IsChecked is already false, so nothing else changes and the guard is
        /// reset.
        /// </summary>
        private void AnalyseDataAllCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender.Equals(AnalyseDataAllCheckBox) && !m_bReCheckAnalyseDataSubCheckbox)
            {
                var CheckedState = false;
                PDFSettings.LiveMarkerFramesCheckBoxIsChecked = CheckedState;
                PDFSettings.AnalyseMarkerFramesCheckBoxIsChecked = CheckedState;
                PDFSettings.ReferenceMarkerCheckBoxIsChecked = CheckedState;
                PDFSettings.ReferenceMarkerTextCheckBoxIsChecked = CheckedState;
                PDFSettings.ActualFrameCheckBoxIsChecked = CheckedState;
                PDFSettings.MaxFrameCheckBoxIsChecked = CheckedState;
                PDFSettings.AvgFrameCheckBoxIsChecked = CheckedState;
                PDFSettings.DiffFrameCheckBoxIsChecked = CheckedState;
                PDFSettings.MasspointCheckBoxIsChecked = CheckedState;
                // The butterfly setting is written only when that feature is enabled, so with the
                // feature off its stored value is left as it was.
                if (m_bButterflyFeatureEnabled)
                {
                    PDFSettings.ButterflyCheckBoxIsChecked = CheckedState;
                }
                PDFSettings.AnalyseRemarksIsChecked = CheckedState;
                PDFSettings.DiagnosisRemarkIsChecked = CheckedState;

                // The label switches to AllCheckBox_Content here and to NoneCheckBox_Content when
                // checked, the same as in the comparison group.
                AnalyseDataAllCheckBox.Content = PDFOptionsScreen.AllCheckBox_Content;
            }
            else
            {

                if (AnalyseDataAllCheckBox.IsChecked == true)
                {
                    // The guard must be set before IsChecked changes, because that change
                    // re-enters this handler at once; without it the nested call would clear every
                    // sub-setting.
                    m_bReCheckAnalyseDataSubCheckbox = true;
                    AnalyseDataAllCheckBox.IsChecked = false;
                    AnalyseDataAllCheckBox.Content = PDFOptionsScreen.AllCheckBox_Content;
                    m_bReCheckAnalyseDataSubCheckbox = false;
                }
            }
        }
        /// <summary>
        /// Turns on both load-difference feet and the four compare parameters, then relabels the
        /// box with NoneCheckBox_Content.
        /// </summary>
        private void ComparisionDataAllCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var CheckedState = true;

            // Load differences
            PDFSettings.CompareLeftFootCheckboxIsChecked = true;
            PDFSettings.CompareRightFootCheckboxIsChecked = true;
            // Param
            PDFSettings.CompareMaxFrameCheckBoxIsChecked = CheckedState;
            PDFSettings.CompareAvgFrameCheckBoxIsChecked = CheckedState;
            PDFSettings.CompareReferenceMarkerCheckBoxIsChecked = CheckedState;
            PDFSettings.CompareReferenceMarkerTextCheckBoxIsChecked = CheckedState;

            ComparisionDataAllCheckBox.Content = PDFOptionsScreen.NoneCheckBox_Content;
        }
        private void ComparisionDataAllCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Same guard pattern as AnalyseDataAllCheckBox_Unchecked, using
            // m_bReCheckComparisionDataSubCheckbox: only an unguarded uncheck of the all box
            // itself writes the comparison settings.
            if (sender.Equals(ComparisionDataAllCheckBox) && !m_bReCheckComparisionDataSubCheckbox)
            {
                var CheckedState = false;

                // Load differences
                PDFSettings.CompareLeftFootCheckboxIsChecked = true;
                PDFSettings.CompareRightFootCheckboxIsChecked = true;
                // Param
                PDFSettings.CompareMaxFrameCheckBoxIsChecked = CheckedState;
                PDFSettings.CompareAvgFrameCheckBoxIsChecked = CheckedState;
                PDFSettings.CompareReferenceMarkerCheckBoxIsChecked = CheckedState;
                PDFSettings.CompareReferenceMarkerTextCheckBoxIsChecked = CheckedState;

                ComparisionDataAllCheckBox.Content = PDFOptionsScreen.AllCheckBox_Content;
            }
            else
            {

                if (ComparisionDataAllCheckBox.IsChecked == true)
                {
                    // Set before IsChecked is cleared so the re-entrant Unchecked call for the all
                    // box skips the settings block.
                    m_bReCheckComparisionDataSubCheckbox = true;
                    ComparisionDataAllCheckBox.IsChecked = false;
                    ComparisionDataAllCheckBox.Content = PDFOptionsScreen.AllCheckBox_Content;
                    m_bReCheckComparisionDataSubCheckbox = false;
                }
            }
        }

        /// <summary>
        /// Saves a JSON copy of the whole PDFSettings before turning off the analysis settings, so
        /// the Unchecked handler can bring them back. The await completes before any setting is
        /// cleared, so the copy holds the earlier values. If serialization throws, the exception is
        /// swallowed and m_strPDFSettingsBackupForComparisionDataOnly keeps whatever it held
        /// before, possibly null. The reference marker settings are not in this set and keep their
        /// values.
        /// </summary>
        private async void ComparisionDataOnlyComparisonCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var bCheckedState = false;

            try
            {
                m_strPDFSettingsBackupForComparisionDataOnly = await CustomSerializer.SerializeJson(PDFSettings, true);
            }
            catch (Exception )
            {
            }

            PDFSettings.LiveMarkerFramesCheckBoxIsChecked = bCheckedState;
            PDFSettings.AnalyseMarkerFramesCheckBoxIsChecked = bCheckedState;
            PDFSettings.ActualFrameCheckBoxIsChecked = bCheckedState;
            PDFSettings.MaxFrameCheckBoxIsChecked = bCheckedState;
            PDFSettings.AvgFrameCheckBoxIsChecked = bCheckedState;
            PDFSettings.DiffFrameCheckBoxIsChecked = bCheckedState;
            PDFSettings.MasspointCheckBoxIsChecked = bCheckedState;
            if (m_bButterflyFeatureEnabled)
            {
                PDFSettings.ButterflyCheckBoxIsChecked = bCheckedState;
            }
            PDFSettings.AnalyseRemarksIsChecked = bCheckedState;
            PDFSettings.DiagnosisRemarkIsChecked = bCheckedState;

        }
        /// <summary>
        /// Restores the analysis settings from the copy saved on check. Only the fields the Checked
        /// handler cleared are copied back, and ButterflyCheckBoxIsChecked only when that feature
        /// is enabled. If the copy is null or empty, or deserializing throws or yields null, each
        /// of those settings is cleared instead. The copy is not discarded, so a later uncheck
        /// restores from it again unless a new check replaces it.
        /// </summary>
        private async void ComparisionDataOnlyComparisonCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender.Equals(OnlyComparisonCheckBox))
            {
                if(m_strPDFSettingsBackupForComparisionDataOnly!= null && m_strPDFSettingsBackupForComparisionDataOnly.Length >0)
                {
                    HumanPDFSettings bkp = null;

                    try
                    {
                        bkp = await CustomSerializer.DeserializeJson<HumanPDFSettings>(m_strPDFSettingsBackupForComparisionDataOnly, true);
                    }
                    catch (Exception)
                    {
                    }

                    if(bkp != null)
                    {
                        PDFSettings.LiveMarkerFramesCheckBoxIsChecked = bkp.LiveMarkerFramesCheckBoxIsChecked;
                        PDFSettings.AnalyseMarkerFramesCheckBoxIsChecked = bkp.AnalyseMarkerFramesCheckBoxIsChecked;
                        PDFSettings.ActualFrameCheckBoxIsChecked = bkp.ActualFrameCheckBoxIsChecked;
                        PDFSettings.MaxFrameCheckBoxIsChecked = bkp.MaxFrameCheckBoxIsChecked;
                        PDFSettings.AvgFrameCheckBoxIsChecked = bkp.AvgFrameCheckBoxIsChecked;
                        PDFSettings.DiffFrameCheckBoxIsChecked = bkp.DiffFrameCheckBoxIsChecked;
                        PDFSettings.MasspointCheckBoxIsChecked = bkp.MasspointCheckBoxIsChecked;
                        if (m_bButterflyFeatureEnabled)
                        {
                            PDFSettings.ButterflyCheckBoxIsChecked = bkp.ButterflyCheckBoxIsChecked;
                        }
                        PDFSettings.AnalyseRemarksIsChecked = bkp.AnalyseRemarksIsChecked;
                        PDFSettings.DiagnosisRemarkIsChecked = bkp.DiagnosisRemarkIsChecked;

                        // Returning here skips the clearing block below, which would otherwise
                        // wipe the restored values.
                        return;
                    }
                    
                }

                var CheckedState = false;
                PDFSettings.LiveMarkerFramesCheckBoxIsChecked = CheckedState;
                PDFSettings.AnalyseMarkerFramesCheckBoxIsChecked = CheckedState;
                PDFSettings.ActualFrameCheckBoxIsChecked = CheckedState;
                PDFSettings.MaxFrameCheckBoxIsChecked = CheckedState;
                PDFSettings.AvgFrameCheckBoxIsChecked = CheckedState;
                PDFSettings.DiffFrameCheckBoxIsChecked = CheckedState;
                PDFSettings.MasspointCheckBoxIsChecked = CheckedState;
                if (m_bButterflyFeatureEnabled)
                {
                    PDFSettings.ButterflyCheckBoxIsChecked = CheckedState;
                }
                PDFSettings.AnalyseRemarksIsChecked = CheckedState;
                PDFSettings.DiagnosisRemarkIsChecked = CheckedState;
            }
        }


        #region Company Logo Settings

        /// <summary>
        /// Writes the image file and signature of the selected header items to the PDF settings
        /// </summary>
        private void SaveHeaderItemsToPdfSettings()
        {
            // Unlike the PdfHeaderItemA and PdfHeaderItemB setters, which write only the image
            // file, this also stores each slot's signature text; an empty slot writes empty
            // strings for both.
            if (PdfHeaderItemA != null)
            {
                PDFSettings.PdfHeaderItemAImageFile = PdfHeaderItemA.ImageFilename;
                PDFSettings.PdfHeaderItemASignature = PdfHeaderItemA.SignatureText;
            }
            else
            {
                PDFSettings.PdfHeaderItemAImageFile = "";
                PDFSettings.PdfHeaderItemASignature = "";
            }

            if (PdfHeaderItemB != null)
            {
                PDFSettings.PdfHeaderItemBImageFile = PdfHeaderItemB.ImageFilename;
                PDFSettings.PdfHeaderItemBSignature = PdfHeaderItemB.SignatureText;
            }
            else
            {
                PDFSettings.PdfHeaderItemBImageFile = "";
                PDFSettings.PdfHeaderItemBSignature = "";
            }
        }

        /// <summary>
        /// The PdfHeaderItemHandler handles the visual and iterative elements of the company logo context.
        /// The used UI-elements bind to the handler and react to its properties and updates.
        /// It provides the index navigation (GoBack / GoForward), the SelectedIndex and the SelectedItem,
        /// which represents the currently selected object of PdfHeaderItemList.
        /// 
        /// For reloading the context use 'RefreshPdfHeaderItems()'.
        /// </summary>
        private PdfHeaderItemHandler HeaderItemsHandler { get; set; }

        /// <summary>
        /// Runs after the handler's selection moves. For a list of 3, index 0 hides Prev and shows
        /// Next, and index 2 shows Prev and hides Next. An empty list with index -1 disables Remove
        /// and hides both arrows. Hidden keeps each arrow's layout space, so the surrounding layout
        /// does not shift.
        /// </summary>
        private void HeaderItemsHandler_SelectionChanged(object sender, int newSelectedIndex)
        {
            if (HeaderItemsHandler.PdfHeaderItemList.Count == 0)
            {
                RemovePdfHeaderItem.IsEnabled = false;
            }
            else
            {
                RemovePdfHeaderItem.IsEnabled = true;
            }

            if (HeaderItemsHandler.SelectedIndex <= 0)
            {
                PrevPdfHeaderItem.IsEnabled = false;
                PrevPdfHeaderItem.Visibility = Visibility.Hidden;
            }
            else
            {
                PrevPdfHeaderItem.IsEnabled = true;
                PrevPdfHeaderItem.Visibility = Visibility.Visible;
            }

            if ((HeaderItemsHandler.PdfHeaderItemList.Count <= 1) || (HeaderItemsHandler.SelectedIndex == (HeaderItemsHandler.PdfHeaderItemList.Count - 1)))
            {
                NextPdfHeaderItem.IsEnabled = false;
                NextPdfHeaderItem.Visibility = Visibility.Hidden;
            }
            else
            {
                NextPdfHeaderItem.IsEnabled = true;
                NextPdfHeaderItem.Visibility = Visibility.Visible;
            }

            // Raises the notifications for the computed display properties so the signature text,
            // index text and image buttons follow the new selection.
            UpdateHeaderHandlerDisplayElements();
        }

        /// <summary>
        /// Hover feedback for the navigation arrows: text darkens from grey 0x99 to 0x66, and
        /// rectangles gain a thin outline. The check compares the exact runtime type, so a subclass
        /// of TextBlock or Rectangle gets no change.
        /// </summary>
        private void NavButtonEnter(object sender, MouseEventArgs e)
        {
            if (sender.GetType().Equals(typeof(TextBlock)))
            {
                (sender as TextBlock).Foreground = new SolidColorBrush(Color.FromArgb(255, 0x66, 0x66, 0x66));
            }
            else if (sender.GetType().Equals(typeof(Rectangle)))
            {
                (sender as Rectangle).StrokeThickness = 0.5;
            }
        }
        /// <summary>
        /// Reverses NavButtonEnter by restoring the lighter grey text and removing the outline.
        /// </summary>
        private void NavButtonLeave(object sender, MouseEventArgs e)
        {
            if (sender.GetType().Equals(typeof(TextBlock)))
            {
                (sender as TextBlock).Foreground = new SolidColorBrush(Color.FromArgb(255, 0x99, 0x99, 0x99));
            }
            else if (sender.GetType().Equals(typeof(Rectangle)))
            {
                (sender as Rectangle).StrokeThickness = 0;
            }
        }

        private void NextPdfHeaderItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Navigation goes only through the handler; the arrow states are set in
            // HeaderItemsHandler_SelectionChanged, not here.
            HeaderItemsHandler.GoForward();
        }
        private void PreviousPdfHeaderItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HeaderItemsHandler.GoBack();
        }

        // Binds get and sets to one iterator-element (SelectedItem)
        public string PdfHeaderFlipView_SelectedItemSignature
        {
            get
            {
                // With no handler or no selected item, an empty string is returned so the bound
                // text shows nothing.
                if (HeaderItemsHandler != null && HeaderItemsHandler.SelectedItem != null)
                {
                    return HeaderItemsHandler.SelectedItem.SignatureText;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                if (HeaderItemsHandler != null && HeaderItemsHandler.SelectedItem != null)
                {
                    HeaderItemsHandler.SelectedItem.SignatureText = value;
                }

                // Raised even when no item is selected, so the binding re-reads the getter and
                // falls back to an empty string.
                NotifyPropertyChanged("PdfHeaderFlipView_SelectedItemSignature");
            }
        }

        #region Footer and Signature-Element setup

        private void HeaderImageACheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // When the image is shown, the left headline text moves down to a top margin of 43,
            // and back to 3 when the image is hidden. The image uses Collapsed so that it gives up
            // its space.
            PdfPreviewHeadlineImageARectangle.Visibility = Visibility.Visible;
            PdfPreviewHeadlineTextA.Margin = new Thickness(-2, 43, 0, 0);
        }
        private void HeaderImageACheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            PdfPreviewHeadlineImageARectangle.Visibility = Visibility.Collapsed;
            PdfPreviewHeadlineTextA.Margin = new Thickness(-2, 3, 0, 0);
        }
        private void HeaderTextACheckBox_Checked(object sender, RoutedEventArgs e)
        {
            PdfPreviewHeadlineTextA.Visibility = Visibility.Visible;
        }
        private void HeaderTextACheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Hidden, not Collapsed, keeps the text's layout space, so the elements around it do
            // not move.
            PdfPreviewHeadlineTextA.Visibility = Visibility.Hidden;
        }


        private void HeaderImageBCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Mirror of the A handlers for the right slot, with the horizontal margin on the right
            // side.
            PdfPreviewHeadlineImageBRectangle.Visibility = Visibility.Visible;
            PdfPreviewHeadlineTextB.Margin = new Thickness(0, 43, -2, 0);
        }
        private void HeaderImageBCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            PdfPreviewHeadlineImageBRectangle.Visibility = Visibility.Collapsed;
            PdfPreviewHeadlineTextB.Margin = new Thickness(0, 3, -2, 0);
        }
        private void HeaderTextBCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            PdfPreviewHeadlineTextB.Visibility = Visibility.Visible;
        }
        private void HeaderTextBCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            PdfPreviewHeadlineTextB.Visibility = Visibility.Hidden;
        }

        private void ChooseAsLeftHeaderElementButton_Click(object sender, RoutedEventArgs e)
        {
            // Assigning through the PdfHeaderItemA setter also updates the stored file name, the
            // preview and the signature checkbox; a null SelectedItem empties the slot.
            PdfHeaderItemA = HeaderItemsHandler.SelectedItem;
        }
        private void ChooseAsRightHeaderElementButton_Click(object sender, RoutedEventArgs e)
        {
            // Same as the left button, for slot B.
            PdfHeaderItemB = HeaderItemsHandler.SelectedItem;
        }

        /// <summary>
        /// Left header slot. The setter copies only the image file name into PDFSettings; the
        /// signature reaches the settings only through SaveHeaderItemsToPdfSettings. Assigning null
        /// blanks the preview and disables HeaderSignatureACheckBox.
        /// </summary>
        private PdfHeaderItem PdfHeaderItemA
        {
            get
            {
                return this.m_PdfHeaderItemA;
            }
            set
            {
                this.m_PdfHeaderItemA = value;

                if (this.m_PdfHeaderItemA != null)
                {
                    PDFSettings.PdfHeaderItemAImageFile = this.m_PdfHeaderItemA.ImageFilename;
                    PdfPreviewHeadlineImageA = this.m_PdfHeaderItemA.Image;
                    PdfPreviewHeadlineSignatureA = this.m_PdfHeaderItemA.SignatureText;
                    HeaderSignatureACheckBox.IsEnabled = true;
                }
                else
                {
                    PDFSettings.PdfHeaderItemAImageFile = "";

                    PdfPreviewHeadlineImageA = null;
                    PdfPreviewHeadlineSignatureA = "";

                    HeaderSignatureACheckBox.IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// Right header slot, following the same rules as PdfHeaderItemA.
        /// </summary>
        private PdfHeaderItem PdfHeaderItemB
        {
            get
            {
                return this.m_PdfHeaderItemB;
            }
            set
            {
                this.m_PdfHeaderItemB = value;

                if (this.m_PdfHeaderItemB != null)
                {
                    PDFSettings.PdfHeaderItemBImageFile = this.m_PdfHeaderItemB.ImageFilename;
                    PdfPreviewHeadlineImageB = this.m_PdfHeaderItemB.Image;
                    PdfPreviewHeadlineSignatureB = this.m_PdfHeaderItemB.SignatureText;
                    HeaderSignatureBCheckBox.IsEnabled = true;
                }
                else
                {
                    PDFSettings.PdfHeaderItemBImageFile = "";

                    PdfPreviewHeadlineImageB = null;
                    PdfPreviewHeadlineSignatureB = "";

                    HeaderSignatureBCheckBox.IsEnabled = false;
                }
            }
        }

        // To be called e.g. after importing a new PdfHeaderItem to the handler's PdfHeaderItemList
        // Trys to reload the current PdfHeaderItemA and PdfHeaderItemB with the new context
        public void RefreshPdfHeaderItems()
        {
            // The previews are cleared first, so a slot whose stored file is no longer in the list
            // ends up empty. A slot with no match keeps its old PdfHeaderItemA or PdfHeaderItemB
            // reference, because its setter is not called.
            PdfPreviewHeadlineImageA = null;
            PdfPreviewHeadlineSignatureA = "";
            PdfPreviewHeadlineImageB = null;
            PdfPreviewHeadlineSignatureB = "";

            // The list is reloaded before matching so that the loop sees the handler's current
            // items.
            HeaderItemsHandler.RefreshItemList();

            foreach (PdfHeaderItem currentHeaderItem in HeaderItemsHandler.PdfHeaderItemList)
            {
                // Matching compares ImageFilename with the stored setting using case-sensitive
                // equality and skips empty settings; if two items share a file name, the later one
                // wins.
                if (PDFSettings.PdfHeaderItemAImageFile != null
                    && PDFSettings.PdfHeaderItemAImageFile != ""
                    && currentHeaderItem.ImageFilename.Equals(PDFSettings.PdfHeaderItemAImageFile))
                {
                    PdfHeaderItemA = currentHeaderItem;
                }

                if (PDFSettings.PdfHeaderItemBImageFile != null
                    && PDFSettings.PdfHeaderItemBImageFile != ""
                    && currentHeaderItem.ImageFilename.Equals(PDFSettings.PdfHeaderItemBImageFile))
                {
                    PdfHeaderItemB = currentHeaderItem;
                }
            }
            // Raised after the loop so the bindings read the final preview values once, whichever
            // slots matched.
            NotifyPropertyChanged("PdfPreviewHeadlineImageA");
            NotifyPropertyChanged("PdfPreviewHeadlineSignatureA");
            NotifyPropertyChanged("PdfPreviewHeadlineImageB");
            NotifyPropertyChanged("PdfPreviewHeadlineSignatureB");

            UpdateHeaderHandlerDisplayElements();
        }

        #endregion
        #region Iterator and HanderElements


        /// <summary>
        /// Forwards a change to the handler's list to the view as PdfHeaderFlipViewItemListSource.
        /// bPdfHeaderItemListWasChanged is a one-shot flag set by the add, remove and image
        /// handlers below. It is cleared before RefreshItemList, so if the reload raises
        /// PdfHeaderItemList again, the nested call only forwards the notification and does not
        /// reload a second time.
        /// </summary>
        protected void OnHeaderItemsHandler_NotifyPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("PdfHeaderItemList"))
            {
                NotifyPropertyChanged("PdfHeaderFlipViewItemListSource");

                if (bPdfHeaderItemListWasChanged == true)
                {
                    bPdfHeaderItemListWasChanged = false;
                    HeaderItemsHandler.RefreshItemList();
                }
            }
        }

        public ObservableCollection<PdfHeaderItem> PdfHeaderFlipViewItemListSource
        {
            get
            {
                // With no handler, each read returns a new empty collection that is not stored, so
                // items added to it are lost.
                if (HeaderItemsHandler != null)
                {
                    return HeaderItemsHandler.PdfHeaderItemList;
                }
                else
                {
                    return new ObservableCollection<PdfHeaderItem>();
                }
            }
            set
            {
                // Replaces the handler's list outright; the notification makes the bound view read
                // the new list.
                HeaderItemsHandler.PdfHeaderItemList = value;
                NotifyPropertyChanged("PdfHeaderFlipViewItemListSource");
            }
        }

        public String IndexDisplayString
        {
            get
            {
                // Shows a one-based position, so SelectedIndex 1 in a list of 3 gives "2 / 3". An
                // empty list gives "0 / 0", and a missing handler or list gives an empty string.
                if (HeaderItemsHandler != null && HeaderItemsHandler.PdfHeaderItemList != null)
                {
                    if (HeaderItemsHandler.PdfHeaderItemList.Count == 0)
                    {
                        return "0 / 0";
                    }
                    else
                    {
                        return (HeaderItemsHandler.SelectedIndex + 1).ToString() + " / " + HeaderItemsHandler.PdfHeaderItemList.Count.ToString();
                    }
                }
                else
                {
                    return "";
                }
            }
        }

        private void AddPdfHeaderItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (HeaderItemsHandler != null)
            {
                // The flag is set before the call so the list-change event from a successful add
                // triggers one reload; on failure it is cleared so that a later change does not
                // reload.
                bPdfHeaderItemListWasChanged = true;
                if (HeaderItemsHandler.AddNewPdfHeaderItem() == false)
                {
                    bPdfHeaderItemListWasChanged = false;
                    new ErrorMessageDialog(GetPluginStringResource("SaveCompanyLogoFailedDialogText"), GetPluginStringResource("SaveCompanyLogoFailedDialogTitle")).Show(false);
                }

                UpdateHeaderHandlerDisplayElements();
            }
        }
        /// <summary>
        /// Removes the selected item after a yes/no confirmation. Before removal, ItemId decides
        /// whether slot A or B holds that item, because the selection moves once the item is gone.
        /// On success the slot and both its stored settings are cleared to null rather than the
        /// empty strings the setter writes. RefreshPdfHeaderItems then reloads the list and
        /// reassigns the slots whether or not the removal succeeded.
        /// </summary>
        private async void RemovePdfHeaderItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (HeaderItemsHandler != null)
            {
                bPdfHeaderItemListWasChanged = true;
                if (await new MessageDialog(GetPluginStringResource("RemovePdfHeaderItemDialogText"), GetPluginStringResource("RemovePdfHeaderItemDialogTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None).ShowAsync(false) == MessageBoxResult.Yes)
                {
                    bool isItemAInUse = false;
                    if (PdfHeaderItemA != null)
                    {
                        if (PdfHeaderItemA.ItemId.Equals(HeaderItemsHandler.SelectedItem.ItemId))
                        {
                            isItemAInUse = true;
                        }
                    }

                    bool isItemBInUse = false;
                    if (PdfHeaderItemB != null)
                    {
                        if (PdfHeaderItemB.ItemId.Equals(HeaderItemsHandler.SelectedItem.ItemId))
                        {
                            isItemBInUse = true;
                        }
                    }

                    if (HeaderItemsHandler.RemoveCurrentPdfHeaderItem() == false)
                    {
                        bPdfHeaderItemListWasChanged = false;
                        new ErrorMessageDialog(GetPluginStringResource("RemovingFailedDialogText"), GetPluginStringResource("RemovingFailedDialogTitle")).Show(false);
                    }
                    else
                    {
                        if (isItemAInUse == true)
                        {
                            PdfHeaderItemA = null;
                            PDFSettings.PdfHeaderItemAImageFile = null;
                            PDFSettings.PdfHeaderItemASignature = null;
                        }
                        if (isItemBInUse == true)
                        {
                            PdfHeaderItemB = null;
                            PDFSettings.PdfHeaderItemBImageFile = null;
                            PDFSettings.PdfHeaderItemBSignature = null;
                        }
                    }

                    RefreshPdfHeaderItems();
                }
                UpdateHeaderHandlerDisplayElements();
            }
        }

        /// <summary>
        /// These properties are computed from the handler and have no setters, so these
        /// notifications are the only way their bindings update.
        /// </summary>
        private void UpdateHeaderHandlerDisplayElements()
        {
            NotifyPropertyChanged("PdfHeaderFlipView_SelectedItemSignature");
            NotifyPropertyChanged("IndexDisplayString");

            NotifyPropertyChanged("HasNoSignaturImage");
            NotifyPropertyChanged("CanRemoveSignaturImage");
            NotifyPropertyChanged("NoHeaderElementSelected");
        }

        /// <summary>
        /// True when there is no handler, no selected item, a negative index or an empty list; the
        /// two properties below return false in each of those cases.
        /// </summary>
        public bool NoHeaderElementSelected
        {
            get 
            {
                if(HeaderItemsHandler != null)
                {
                    if(HeaderItemsHandler.SelectedItem == null || HeaderItemsHandler.SelectedIndex < 0 || HeaderItemsHandler.PdfHeaderItemList.Count == 0) 
                    {
                        return true;
                    }
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// True only when an item is selected and it has no image or an empty ItemId.
        /// </summary>
        public bool HasNoSignaturImage
        {
            get
            {
                if(NoHeaderElementSelected == true)
                {
                    return false;
                }
                if(HeaderItemsHandler != null)
                {
                    if(HeaderItemsHandler.SelectedItem != null)
                    {
                        if(HeaderItemsHandler.SelectedItem.Image == null || HeaderItemsHandler.SelectedItem.ItemId == Guid.Empty)
                        {
                            return true;
                        }
                    }
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// The exact opposite for a selected item: true only when it has an image and a non-empty
        /// ItemId, so at most one of the two properties is true at any time.
        /// </summary>
        public bool CanRemoveSignaturImage
        {
            get
            {
                if (NoHeaderElementSelected == true)
                {
                    return false;
                }
                if (HeaderItemsHandler != null)
                {
                    if (HeaderItemsHandler.SelectedItem != null && HeaderItemsHandler.SelectedItem.Image != null && HeaderItemsHandler.SelectedItem.ItemId != Guid.Empty)
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Lets the user pick an image file for the selected item. Cancelling the dialog changes
        /// nothing; if no item is selected, the flag is cleared and an error is shown.
        /// </summary>
        private void AddPdfHeaderItemImage_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OpenFileDialog openFileDialog;

            openFileDialog = new OpenFileDialog();
            openFileDialog.Title = GetPluginStringResource("SelectCompanyLogoADialogTitle");
            openFileDialog.Filter = GetPluginStringResource("SelectCompanyLogoDialogFilter");

            if (openFileDialog.ShowDialog() == true)
            {
                bPdfHeaderItemListWasChanged = true;

                if (HeaderItemsHandler.SelectedItem == null)
                {
                    bPdfHeaderItemListWasChanged = false;
                    new ErrorMessageDialog(GetPluginStringResource("SaveCompanyLogoFailedDialogText"), GetPluginStringResource("SaveCompanyLogoFailedDialogTitle")).Show(false);
                    return;
                }

                // The image is changed by ItemId, and SelectedIndex is then assigned to itself so
                // the handler's setter runs again for the same index, as in
                // ResetSignaturImageButton_Click.
                HeaderItemsHandler.ChangeItemImage(HeaderItemsHandler.SelectedItem.ItemId, openFileDialog.FileName);
                HeaderItemsHandler.SelectedIndex = HeaderItemsHandler.SelectedIndex;
            }
        }
        /// <summary>
        /// Resets the selected item's image after confirmation. The flag is set first so that the
        /// list change raised by the reset triggers one reload in
        /// OnHeaderItemsHandler_NotifyPropertyChanged.
        /// </summary>
        private async void ResetSignaturImageButton_Click(object sender, RoutedEventArgs e)
        {
            bPdfHeaderItemListWasChanged = true;
            if (HeaderItemsHandler.SelectedItem == null)
            {
                bPdfHeaderItemListWasChanged = false;
                new ErrorMessageDialog(GetPluginStringResource("RemovingFailedDialogText"), GetPluginStringResource("RemovingFailedDialogTitle")).Show(false);
                return;
            }

            if (await new MessageDialog(GetPluginStringResource("ResetPdfHeaderItemImageDialogText"), GetPluginStringResource("ResetPdfHeaderItemImageDialogTitel"), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None).ShowAsync(false) == MessageBoxResult.Yes)
            {
                HeaderItemsHandler.ResetItemImage(HeaderItemsHandler.SelectedItem.ItemId);
                HeaderItemsHandler.SelectedIndex = HeaderItemsHandler.SelectedIndex; // Quick fix to reload the Image Context
                // A slot that shows the reset item gets its preview image straight from that item,
                // matched by ItemId rather than by file name.
                if (PdfHeaderItemA != null && PdfHeaderItemA.ItemId.Equals(HeaderItemsHandler.SelectedItem.ItemId))
                {
                    PdfPreviewHeadlineImageA = HeaderItemsHandler.SelectedItem.Image;
                }
                if (PdfHeaderItemB != null && PdfHeaderItemB.ItemId.Equals(HeaderItemsHandler.SelectedItem.ItemId))
                {
                    PdfPreviewHeadlineImageB = HeaderItemsHandler.SelectedItem.Image;
                }

                // The refresh then clears both previews and rebuilds them from the stored file
                // names.
                RefreshPdfHeaderItems();
            }
        }
        #endregion

        #endregion

        #region Personal Infos Options

        private void ChoicePersonalInfosButtonClick(object sender, RoutedEventArgs e)
        {
            // Switches the right-hand area to the personal info grid; Collapsed takes the main
            // grid out of layout. The notification makes the option list binding re-read the
            // collection.
            this.RightMainGrid.Visibility = Visibility.Collapsed;
            this.RightPersonalInfoGrid.Visibility = Visibility.Visible;

            NotifyPropertyChanged("PersonalInfosOptionsForReport");
        }

        private void BackFromPersonalInfosButtonClick(object sender, RoutedEventArgs e)
        {
            // Returns to the main grid and notifies again so the binding re-reads the list.
            this.RightMainGrid.Visibility = Visibility.Visible;
            this.RightPersonalInfoGrid.Visibility = Visibility.Collapsed;

            NotifyPropertyChanged("PersonalInfosOptionsForReport");

        }

        /// <summary>
        /// There is no setter, so the bound collection reference changes only through
        /// m_ocPersonalInfosOptionsForReport.
        /// </summary>
        public ObservableCollection<OptionItem> PersonalInfosOptionsForReport
        {
            get
            {
                return this.m_ocPersonalInfosOptionsForReport;
            }
        }
        #endregion
    }
}
