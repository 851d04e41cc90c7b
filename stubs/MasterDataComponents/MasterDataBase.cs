// Stand-in for the maker's patient data library MasterDataComponents: the bases of a master data
// entry and of a master data collection, and the search result item of the master data overview.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Media;
using VisuPress;

namespace MasterDataComponents
{
    /// <summary>
    /// Base of a master data entry: it tells bindings about changes and knows where its files are.
    /// </summary>
    public abstract class MasterDataBase : INotifyPropertyChanged
    {
        /// <summary>Raised when a property changed.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Folder of the entry's files (master data file, image, records).</summary>
        public abstract string DataFolderPath { get; }

        /// <summary>Text that names the entry completely (name and account number).</summary>
        public abstract string MasterDataFullDisplayString { get; }

        /// <summary>Text that names the entry shortly (name).</summary>
        public abstract string MasterDataShortDisplayString { get; }

        /// <summary>Sets a field and raises PropertyChanged when the value changed.</summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }

        /// <summary>Raises PropertyChanged.</summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Base of a master data collection: the entries, the active entry and the import of archives.
    /// </summary>
    public abstract class MasterDataCollectionBase
    {
        /// <summary>Id of the active entry (Guid.Empty: none, or a new entry is being created).</summary>
        public Guid ActiveDataId { get; set; }

        /// <summary>The entry with the id, or null.</summary>
        public abstract MasterDataBase GetDataById(Guid id);

        /// <summary>Loads all entries of the storage, reporting the progress in percent.</summary>
        public abstract Task<bool> LoadCollectionAsync(PercentProgressCallback percentProgressedCallback);

        /// <summary>Imports the master data of an archive (.vpzip), reporting the progress in percent.</summary>
        public abstract Task<bool> ImportCollectionAsync(string archiveFilePath, PercentProgressCallback percentProgressedCallback);
    }

    /// <summary>
    /// An item of the master data overview: either a master data entry or a tag.
    /// </summary>
    public class SearchResults<TData, TTag> : INotifyPropertyChanged where TData : class where TTag : class
    {
        private bool m_bIsSelected;

        /// <summary>Item for an entry (tag null) or for a tag (masterData null).</summary>
        public SearchResults(TData masterData, TTag masterDataTag)
        {
            MasterData = masterData;
            MasterDataTag = masterDataTag;
        }

        /// <summary>Raised when a property changed.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The entry (null for a tag item).</summary>
        public TData MasterData { get; private set; }

        /// <summary>The tag (null for an entry item).</summary>
        public TTag MasterDataTag { get; private set; }

        /// <summary>True for an entry item.</summary>
        public bool IsMasterData
        {
            get { return MasterData != null; }
        }

        /// <summary>True for a tag item.</summary>
        public bool IsMasterDataTag
        {
            get { return MasterDataTag != null; }
        }

        /// <summary>True while the item is selected.</summary>
        public bool IsSelected
        {
            get { return m_bIsSelected; }
            set
            {
                m_bIsSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        /// <summary>Brush of a selected item.</summary>
        public SolidColorBrush DefaultSelectedColorBrush { get; set; }
    }
}
