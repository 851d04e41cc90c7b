// Stand-in for the maker's app framework Talmevio.AppConstructionKit: the list of report header
// items (a logo image and a signature text each) kept as files in a folder, written from the calls
// of the PDF report plug-in.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using Helpers;

namespace Talmevio.AppConstructionKit.AppControls
{
    /// <summary>
    /// One header item: a logo image file and a signature text, both stored in the handler's
    /// folder as "&lt;prefix&gt;_&lt;id&gt;.txt" and "&lt;prefix&gt;_&lt;id&gt;.&lt;image extension&gt;", the id
    /// being a Guid.
    /// </summary>
    public class PdfHeaderItem : INotifyPropertyChanged
    {
        #region Fields
        private readonly string m_strSignatureFile;
        #endregion

        #region Constructor
        /// <summary>
        /// Reads the item with the given id from the folder.
        /// </summary>
        internal PdfHeaderItem(Guid itemId, string signatureFile, string imageFile)
        {
            ItemId = itemId;
            m_strSignatureFile = signatureFile;
            ImageFilename = imageFile ?? string.Empty;
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised when a property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties
        /// <summary>
        /// Identifies the item.
        /// </summary>
        public Guid ItemId { get; }

        /// <summary>
        /// Full path of the item's logo; empty if it has none.
        /// </summary>
        public string ImageFilename { get; }

        /// <summary>
        /// The logo; null if the item has none.
        /// </summary>
        public ImageSource Image
        {
            get { return File.Exists(ImageFilename) ? ImageUtil.GetImageSourceFromLocalFile(ImageFilename) : null; }
        }

        /// <summary>
        /// The signature text; setting it saves it.
        /// </summary>
        public string SignatureText
        {
            get { return File.Exists(m_strSignatureFile) ? File.ReadAllText(m_strSignatureFile) : string.Empty; }
            set
            {
                File.WriteAllText(m_strSignatureFile, value ?? string.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SignatureText)));
            }
        }
        #endregion
    }

    /// <summary>
    /// The header items of a folder, one of them selected.
    /// </summary>
    public class PdfHeaderItemHandler : INotifyPropertyChanged
    {
        #region Fields
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".bmp" };

        private readonly string m_strPrefix;
        private readonly string m_strFolder;
        private ObservableCollection<PdfHeaderItem> m_PdfHeaderItemList = new ObservableCollection<PdfHeaderItem>();
        private int m_nSelectedIndex = -1;
        private ImageBrush m_HeaderImageBrush;
        #endregion

        #region Constructor
        /// <summary>
        /// Loads the items named with the prefix from the folder (which is created if needed) and
        /// selects the first.
        /// </summary>
        public PdfHeaderItemHandler(string prefix, string folder)
        {
            m_strPrefix = prefix;
            m_strFolder = folder;
            Directory.CreateDirectory(m_strFolder);
            RefreshItemList();
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised when a property changed; "PdfHeaderItemList" when the list was reloaded.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised with the new index when the selection was set.
        /// </summary>
        public event EventHandler<int> SelectionChanged;
        #endregion

        #region Properties
        /// <summary>
        /// The items.
        /// </summary>
        public ObservableCollection<PdfHeaderItem> PdfHeaderItemList
        {
            get { return m_PdfHeaderItemList; }
            set
            {
                m_PdfHeaderItemList = value ?? new ObservableCollection<PdfHeaderItem>();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Index of the selected item, -1 if none. Setting it (also to the same value) shows the
        /// item's logo in the header brush and raises SelectionChanged.
        /// </summary>
        public int SelectedIndex
        {
            get { return m_nSelectedIndex; }
            set
            {
                m_nSelectedIndex = (m_PdfHeaderItemList.Count == 0) ? -1 : Math.Max(0, Math.Min(value, m_PdfHeaderItemList.Count - 1));
                if (m_HeaderImageBrush != null)
                {
                    m_HeaderImageBrush.ImageSource = SelectedItem?.Image;
                }

                OnPropertyChanged();
                OnPropertyChanged(nameof(SelectedItem));
                SelectionChanged?.Invoke(this, m_nSelectedIndex);
            }
        }

        /// <summary>
        /// The selected item, or null.
        /// </summary>
        public PdfHeaderItem SelectedItem
        {
            get { return (m_nSelectedIndex >= 0 && m_nSelectedIndex < m_PdfHeaderItemList.Count) ? m_PdfHeaderItemList[m_nSelectedIndex] : null; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// The brush that shows the selected item's logo.
        /// </summary>
        public void SetPdfHeaderImageBrush(ImageBrush headerImageBrush)
        {
            m_HeaderImageBrush = headerImageBrush;
            SelectedIndex = m_nSelectedIndex;
        }

        /// <summary>
        /// Reads the items from the folder again; the selected item stays selected if it still exists.
        /// </summary>
        public void RefreshItemList()
        {
            Guid? selectedId = SelectedItem?.ItemId;
            ObservableCollection<PdfHeaderItem> items = new ObservableCollection<PdfHeaderItem>();
            foreach (string signatureFile in Directory.GetFiles(m_strFolder, m_strPrefix + "_*.txt").OrderBy(it => File.GetCreationTimeUtc(it)))
            {
                Guid itemId;
                if (Guid.TryParse(Path.GetFileNameWithoutExtension(signatureFile).Substring(m_strPrefix.Length + 1), out itemId))
                {
                    items.Add(new PdfHeaderItem(itemId, signatureFile, FindImageFile(itemId)));
                }
            }

            PdfHeaderItemList = items;
            int nIndex = items.ToList().FindIndex(it => it.ItemId == selectedId);
            SelectedIndex = (nIndex >= 0) ? nIndex : 0;
        }

        /// <summary>
        /// Selects the next item.
        /// </summary>
        public void GoForward()
        {
            SelectedIndex = m_nSelectedIndex + 1;
        }

        /// <summary>
        /// Selects the previous item.
        /// </summary>
        public void GoBack()
        {
            SelectedIndex = m_nSelectedIndex - 1;
        }

        /// <summary>
        /// Adds an item with empty signature and no logo and selects it; false if it could not
        /// be saved.
        /// </summary>
        public bool AddNewPdfHeaderItem()
        {
            try
            {
                Guid itemId = Guid.NewGuid();
                File.WriteAllText(GetSignatureFile(itemId), string.Empty);
                RefreshItemList();
                SelectedIndex = m_PdfHeaderItemList.ToList().FindIndex(it => it.ItemId == itemId);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the selected item's files; false if there is none or deleting failed.
        /// </summary>
        public bool RemoveCurrentPdfHeaderItem()
        {
            PdfHeaderItem item = SelectedItem;
            if (item == null)
            {
                return false;
            }

            try
            {
                DeleteImageFile(item.ItemId);
                File.Delete(GetSignatureFile(item.ItemId));
                int nIndex = m_nSelectedIndex;
                RefreshItemList();
                SelectedIndex = nIndex;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the image file into the folder as the item's logo.
        /// </summary>
        public void ChangeItemImage(Guid itemId, string sourceImageFile)
        {
            DeleteImageFile(itemId);
            File.Copy(sourceImageFile, GetItemFile(itemId, Path.GetExtension(sourceImageFile).ToLowerInvariant()));
            RefreshItemList();
        }

        /// <summary>
        /// Removes the item's logo.
        /// </summary>
        public void ResetItemImage(Guid itemId)
        {
            DeleteImageFile(itemId);
            RefreshItemList();
        }
        #endregion

        #region Helpers
        private string GetItemFile(Guid itemId, string extension)
        {
            return Path.Combine(m_strFolder, m_strPrefix + "_" + itemId.ToString("N") + extension);
        }

        private string GetSignatureFile(Guid itemId)
        {
            return GetItemFile(itemId, ".txt");
        }

        private string FindImageFile(Guid itemId)
        {
            return ImageExtensions.Select(ext => GetItemFile(itemId, ext)).FirstOrDefault(File.Exists);
        }

        private void DeleteImageFile(Guid itemId)
        {
            string imageFile = FindImageFile(itemId);
            if (imageFile != null)
            {
                File.Delete(imageFile);
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
