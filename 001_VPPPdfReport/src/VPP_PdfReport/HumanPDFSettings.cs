/*
 * Holds PDF report settings as a data-contract object: header image files and signatures for two
 * header items, a series of checkbox flags, a personal-info option list and an image compression
 * mode. Each public setter passes through NotifyPropertyChanged, which turns IsDirty on and raises
 * PropertyChanged, so listeners and the dirty tracking stay in step. The stored shape is set by
 * the DataMember names on the private fields, not by the property names. Serialization callbacks
 * drop a retired header id on save and, on load, copy it into both header image fields when they
 * are missing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using Helpers;
using VisuPress;

namespace VPP_PdfReport
{
    /// <summary>
    /// Each DataMember Name below is the key used in saved settings. Renaming a property or field
    /// is harmless, but changing a Name or removing a member means that value in existing saved
    /// data is no longer read.
    /// </summary>
    [DataContract]
    public class HumanPDFSettings : INotifyPropertyChanged, IDirtyFlag
    {
        /// <summary>
        /// Not a DataMember, so the dirty state is never persisted, and a loaded instance reports
        /// clean until a setter changes something.
        /// </summary>
        private bool m_IsDirty = false;

        public bool IsDirty
        {
            get
            {
                return m_IsDirty;
            }
            // Raises the IsDirty notification on every assignment, including setting it back to
            // false or to its current value. It does not go through NotifyPropertyChanged, so
            // clearing the flag does not immediately mark it dirty again.
            set
            {
                m_IsDirty = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsDirty"));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The compiler fills propertyName with the calling property's name, so a call from
        /// PdfHeaderItemBSignature's setter raises "PdfHeaderItemBSignature". Dirty marking sits
        /// inside the subscriber check, so while no handler is attached a setter changes its field
        /// but leaves IsDirty untouched.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                // Setting IsDirty raises the notification for "IsDirty" from its own setter without
                // re-entering this method. The IsDirty notification is raised before the
                // one for the changed property.
                if(!m_IsDirty)
                {
                    IsDirty = true;
                }

                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Retired single header id, kept only to read older saved data under the key
        /// "PdfHeaderItemId". Because EmitDefaultValue is false, it is left out of the output
        /// whenever it is null, which OnSerializing arranges.
        /// </summary>
        [DataMember(EmitDefaultValue = false, Name = "PdfHeaderItemId")]
        private string m_strPdfHeaderItemId_obsolete = "";
        /// <summary>
        /// The public name differs from both the backing field and the stored key
        /// "PdfHeaderItemAImage". Bindings use the property name, and saved data uses the key.
        /// </summary>
        public string PdfHeaderItemAImageFile
        {
            get { return m_strPdfHeaderItemAImage; }
            set
            {
                m_strPdfHeaderItemAImage = value;
                // Like most setters here, it notifies without comparing, so assigning the same
                // text again still raises PropertyChanged and marks the settings dirty.
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "PdfHeaderItemAImage")]
        private string m_strPdfHeaderItemAImage = "";

        public string PdfHeaderItemASignature
        {
            get { return m_strPdfHeaderItemASignature; }
            set
            {
                m_strPdfHeaderItemASignature = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "PdfHeaderItemASignature")]
        private string m_strPdfHeaderItemASignature = "";

        public string PdfHeaderItemBImageFile
        {
            get { return m_strPdfHeaderItemBImage; }
            set
            {
                m_strPdfHeaderItemBImage = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "PdfHeaderItemBImage")]
        private string m_strPdfHeaderItemBImage = "";

        public string PdfHeaderItemBSignature
        {
            get { return m_strPdfHeaderItemBSignature; }
            set
            {
                m_strPdfHeaderItemBSignature = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "PdfHeaderItemBSignature")]
        private string m_strPdfHeaderItemBSignature = "";

        /// <summary>
        /// The four header item flags start as true, while the other checkbox flags start as false.
        /// These initial values come from the field initializers.
        /// </summary>
        public bool PdfHeaderItemAImageIsChecked
        {
            get { return m_bPdfHeaderItemAImageIsChecked; }
            set
            {
                m_bPdfHeaderItemAImageIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "PdfHeaderItemAImageIsChecked")]
        private bool m_bPdfHeaderItemAImageIsChecked = true;

        public bool PdfHeaderItemBImageIsChecked
        {
            get { return m_bPdfHeaderItemBImageIsChecked; }
            set
            {
                m_bPdfHeaderItemBImageIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "PdfHeaderItemBImageIsChecked")]
        private bool m_bPdfHeaderItemBImageIsChecked = true;

        public bool PdfHeaderItemASignatureIsChecked
        {
            get { return m_bPdfHeaderItemASignatureIsChecked; }
            set
            {
                m_bPdfHeaderItemASignatureIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "PdfHeaderItemASignatureIsChecked")]
        private bool m_bPdfHeaderItemASignatureIsChecked = true;

        public bool PdfHeaderItemBSignatureIsChecked
        {
            get { return m_bPdfHeaderItemBSignatureIsChecked; }
            set
            {
                m_bPdfHeaderItemBSignatureIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "PdfHeaderItemBSignatureIsChecked")]
        private bool m_bPdfHeaderItemBSignatureIsChecked = true;


        public bool OtherInsuranceCheckBoxIsChecked
        {
            get { return m_bOtherInsuranceCheckBoxIsChecked; }
            set
            {
                m_bOtherInsuranceCheckBoxIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "OtherInsuranceCheckBoxIsChecked")]
        private bool m_bOtherInsuranceCheckBoxIsChecked = false;

        public bool HealthInsuranceCheckBoxIsChecked
        {
            get { return m_bHealthInsuranceCheckBoxIsChecked; }
            set
            {
                m_bHealthInsuranceCheckBoxIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "HealthInsuranceCheckBoxIsChecked")]
        private bool m_bHealthInsuranceCheckBoxIsChecked = false;

        public bool CareInsuranceCheckBoxIsChecked
        {
            get { return m_bCareInsuranceCheckBoxIsChecked; }
            set
            {
                m_bCareInsuranceCheckBoxIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "CareInsuranceCheckBoxIsChecked")]
        private bool m_bCareInsuranceCheckBoxIsChecked = false;

        public bool PersonalDataRemarksIsChecked
        {
            get { return m_bPersonalDataRemarksIsChecked; }
            set
            {
                m_bPersonalDataRemarksIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "PersonalDataRemarksIsChecked")]
        private bool m_bPersonalDataRemarksIsChecked = false;

        public bool PersonalDataImageIsChecked
        {
            get { return m_bPersonalDataImageIsChecked; }
            set
            {
                m_bPersonalDataImageIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "PersonalDataImageIsChecked")]
        private bool m_bPersonalDataImageIsChecked = false;

        public bool ActualFrameCheckBoxIsChecked
        {
            get { return m_bActualFrameCheckBoxIsChecked; }
            set
            {
                m_bActualFrameCheckBoxIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "ActualFrameCheckBoxIsChecked")]
        private bool m_bActualFrameCheckBoxIsChecked = false;

        public bool AnalyseRemarksIsChecked
        {
            get { return m_bAnalyseRemarksIsChecked; }
            set
            {
                m_bAnalyseRemarksIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "AnalyseRemarksIsChecked")]
        private bool m_bAnalyseRemarksIsChecked = false;

        public bool DiagnosisRemarkIsChecked
        {
            get { return m_bDiagnosisRemarkIsChecked; }
            set
            {
                m_bDiagnosisRemarkIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "DiagnosisRemarkIsChecked")]
        private bool m_bDiagnosisRemarkIsChecked = false;

        public bool LiveMarkerFramesCheckBoxIsChecked
        {
            get { return m_bLiveMarkerFramesCheckBoxIsChecked; }
            set
            {
                m_bLiveMarkerFramesCheckBoxIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "LiveMarkerFramesCheckBoxIsChecked")]
        private bool m_bLiveMarkerFramesCheckBoxIsChecked = false;

        public bool AnalyseMarkerFramesCheckBoxIsChecked
        {
            get { return m_bAnalyseMarkerFramesCheckBoxIsChecked; }
            set
            {
                m_bAnalyseMarkerFramesCheckBoxIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "AnalyseMarkerFramesCheckBoxIsChecked")]
        private bool m_bAnalyseMarkerFramesCheckBoxIsChecked = false;

        public bool MaxFrameCheckBoxIsChecked
        {
            get { return m_bMaxFrameCheckBoxIsChecked; }
            set
            {
                m_bMaxFrameCheckBoxIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "MaxFrameCheckBoxIsChecked")]
        private bool m_bMaxFrameCheckBoxIsChecked = false;

        public bool AvgFrameCheckBoxIsChecked
        {
            get { return m_bAvgFrameCheckBoxIsChecked; }
            set
            {
                m_bAvgFrameCheckBoxIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "AvgFrameCheckBoxIsChecked")]
        private bool m_bAvgFrameCheckBoxIsChecked = false;

        public bool DiffFrameCheckBoxIsChecked
        {
            get { return m_bDiffFrameCheckBoxIsChecked; }
            set
            {
                m_bDiffFrameCheckBoxIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "DiffFrameCheckBoxIsChecked")]
        private bool m_bDiffFrameCheckBoxIsChecked = false;

        public bool MasspointCheckBoxIsChecked
        {
            get { return m_bMasspointCheckBoxIsChecked; }
            set
            {
                m_bMasspointCheckBoxIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "MasspointCheckBoxIsChecked")]
        private bool m_bMasspointCheckBoxIsChecked = false;

        public bool ButterflyCheckBoxIsChecked
        {
            get { return m_bButterflyCheckBoxIsChecked; }
            set
            {
                m_bButterflyCheckBoxIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "ButterflyCheckBoxIsChecked")]
        private bool m_bButterflyCheckBoxIsChecked = false;


        /// <summary>
        /// Replacing the list raises a notification. Adding to or removing from the returned list
        /// in place raises nothing and leaves IsDirty unchanged.
        /// </summary>
        public List<OptionItem> PersonalInfosOptionsForReport
        {
            get { return m_listPersonalInfosOptionsForReport; }
            set
            {
                m_listPersonalInfosOptionsForReport = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "PersonalInfosOptionsForReport")]
        private List<OptionItem> m_listPersonalInfosOptionsForReport = new List<OptionItem>();

        /// <summary>
        /// The enum is kept as its raw number in a uint field and cast back on each read, so any
        /// stored number comes back as that enum value, even one that matches no named member.
        /// </summary>
        public ImageCompressionModePDF ImageCompressionModePDF
        {
            get { return (ImageCompressionModePDF)m_ImageCompressionModePDF; }
            set
            {
                // Unlike the other setters, this one compares first, so assigning the current mode
                // raises nothing and leaves IsDirty as it was.
                if((uint)value != m_ImageCompressionModePDF)
                {
                    m_ImageCompressionModePDF = (uint)value;
                    NotifyPropertyChanged();
                }
            }
        }
        [DataMember(Name = "ImageCompressionModePDF")]
        private uint m_ImageCompressionModePDF = 2u;

        public bool CompareLeftFootCheckboxIsChecked
        {
            get { return m_bCompareLeftFootCheckboxIsChecked; }
            set
            {
                m_bCompareLeftFootCheckboxIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "CompareLeftFootCheckboxIsChecked")]
        private bool m_bCompareLeftFootCheckboxIsChecked = false;

        public bool CompareRightFootCheckboxIsChecked
        {
            get { return m_bCompareRightFootCheckboxIsChecked; }
            set
            {
                m_bCompareRightFootCheckboxIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "CompareRightFootCheckboxIsChecked")]
        private bool m_bCompareRightFootCheckboxIsChecked = false;

        public bool CompareMaxFrameCheckBoxIsChecked
        {
            get { return m_bCompareMaxFrameCheckBoxIsChecked; }
            set
            {
                m_bCompareMaxFrameCheckBoxIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "CompareMaxFrameCheckBoxIsChecked")]
        private bool m_bCompareMaxFrameCheckBoxIsChecked = false;

        public bool CompareAvgFrameCheckBoxIsChecked
        {
            get { return m_bCompareAvgFrameCheckBoxIsChecked; }
            set
            {
                m_bCompareAvgFrameCheckBoxIsChecked = value;
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "CompareAvgFrameCheckBoxIsChecked")]
        private bool m_bCompareAvgFrameCheckBoxIsChecked = false;


        /// <summary>
        /// Paired with ReferenceMarkerTextCheckBoxIsChecked so that, through the setters, the text
        /// flag is on only while the marker flag is on. Unchecking the marker clears the text, and
        /// checking the text sets the marker. Each cross-call goes in the direction that does not
        /// call back, so there is no loop.
        /// </summary>
        public bool ReferenceMarkerCheckBoxIsChecked
        {
            get { return m_bReferenceMarkerCheckBoxIsChecked; }
            set
            {
                m_bReferenceMarkerCheckBoxIsChecked = value;
                if(!m_bReferenceMarkerCheckBoxIsChecked)
                { 
                    // Trace for setting this to false while the text flag is on: the text setter
                    // stores false, skips its own branch and raises
                    // "ReferenceMarkerTextCheckBoxIsChecked". This setter then raises
                    // "ReferenceMarkerCheckBoxIsChecked", so listeners see the dependent flag
                    // change first.
                    ReferenceMarkerTextCheckBoxIsChecked = false;
                }
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "ReferenceMarkerCheckBoxIsChecked")]
        private bool m_bReferenceMarkerCheckBoxIsChecked = false;

        public bool ReferenceMarkerTextCheckBoxIsChecked
        {
            get { return m_bReferenceMarkerTextCheckBoxIsChecked; }
            set
            {
                m_bReferenceMarkerTextCheckBoxIsChecked = value;
                if(m_bReferenceMarkerTextCheckBoxIsChecked)
                { 
                    // Setting the text flag to true runs the marker setter with true, whose
                    // clearing branch is skipped, and the marker notification is raised before the
                    // text one. Setting the text flag to false leaves the marker as it is.
                    ReferenceMarkerCheckBoxIsChecked = true;
                }
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "ReferenceMarkerTextCheckBoxIsChecked")]
        private bool m_bReferenceMarkerTextCheckBoxIsChecked = false;


        /// <summary>
        /// Same pairing rule and notification order as the reference marker pair above, applied to
        /// the compare flags. The two pairs do not affect each other.
        /// </summary>
        public bool CompareReferenceMarkerCheckBoxIsChecked
        {
            get { return m_bCompareReferenceMarkerCheckBoxIsChecked; }
            set
            {
                m_bCompareReferenceMarkerCheckBoxIsChecked = value;
                if (!m_bCompareReferenceMarkerCheckBoxIsChecked)
                {
                    CompareReferenceMarkerTextCheckBoxIsChecked = false;
                }
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "CompareReferenceMarkerCheckBoxIsChecked")]
        private bool m_bCompareReferenceMarkerCheckBoxIsChecked = false;

        public bool CompareReferenceMarkerTextCheckBoxIsChecked
        {
            get { return m_bCompareReferenceMarkerTextCheckBoxIsChecked; }
            set
            {
                m_bCompareReferenceMarkerTextCheckBoxIsChecked = value;
                if (m_bCompareReferenceMarkerTextCheckBoxIsChecked)
                {
                    CompareReferenceMarkerCheckBoxIsChecked = true;
                }
                NotifyPropertyChanged();
            }
        }
        [DataMember(Name = "CompareReferenceMarkerTextCheckBoxIsChecked")]
        private bool m_bCompareReferenceMarkerTextCheckBoxIsChecked = false;

        
        /// <summary>
        /// Runs before each save and nulls the retired id so it is omitted from the output. The
        /// field stays null in memory afterwards, which OnDeserialized treats as nothing to
        /// migrate.
        /// </summary>
        [OnSerializing]
        void OnSerializing(StreamingContext context)
        {
            m_strPdfHeaderItemId_obsolete = null;
        }

        /// <summary>
        /// Runs after a load has filled the fields. The data contract serializers fill fields
        /// without running their initializers, so a key missing from old data leaves its string
        /// field null rather than "". That null is how data saved before the A and B image keys
        /// existed is recognised.
        /// </summary>
        [OnDeserialized]
        void OnDeserialized(StreamingContext sc)
        {
            // Example: old data holding only "PdfHeaderItemId" leaves image A null with the id
            // set, so A receives the id, while data already holding "PdfHeaderItemAImage", even as
            // "", is left alone. The setter is used, but a freshly loaded object has no handlers
            // yet, so this does not mark it dirty.
            if (m_strPdfHeaderItemAImage == null && m_strPdfHeaderItemId_obsolete != null)
            {
                PdfHeaderItemAImageFile = m_strPdfHeaderItemId_obsolete;
            }

            // Image B is migrated separately from the same retired id, so old data ends with both
            // header items pointing at the one former image.
            if (m_strPdfHeaderItemBImage == null && m_strPdfHeaderItemId_obsolete != null)
            {
                PdfHeaderItemBImageFile = m_strPdfHeaderItemId_obsolete;
            }
        }

    };
}
