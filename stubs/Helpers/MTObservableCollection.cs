// Stand-in for the maker's utility library Helpers: an observable collection that may be changed
// from any thread.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;

namespace Helpers
{
    /// <summary>
    /// An ObservableCollection whose change notifications reach each listener on the thread of the
    /// listener's dispatcher, so bound WPF lists may be fed from worker threads.
    /// </summary>
    public class MTObservableCollection<T> : ObservableCollection<T>
    {
        #region Constructors
        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        public MTObservableCollection()
        {
        }

        /// <summary>
        /// Creates a collection holding the given items.
        /// </summary>
        public MTObservableCollection(IEnumerable<T> items) : base(items)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// The items that match the condition.
        /// </summary>
        public List<T> FindAll(Predicate<T> match)
        {
            return this.Where(it => match(it)).ToList();
        }

        /// <summary>
        /// Removes the items that match the condition; returns how many were removed.
        /// </summary>
        public int RemoveAll(Predicate<T> match)
        {
            List<T> toRemove = FindAll(match);
            foreach (T item in toRemove)
            {
                Remove(item);
            }

            return toRemove.Count;
        }

        /// <summary>
        /// Raises CollectionChanged for each listener on its own dispatcher when it has one.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChangedEventHandler handlers = CollectionChangedHandlers;
            if (handlers == null)
            {
                return;
            }

            using (BlockReentrancy())
            {
                foreach (NotifyCollectionChangedEventHandler handler in handlers.GetInvocationList())
                {
                    DispatcherObject dispatcherObject = handler.Target as DispatcherObject;
                    if (dispatcherObject != null && !dispatcherObject.CheckAccess())
                    {
                        dispatcherObject.Dispatcher.Invoke(DispatcherPriority.DataBind, handler, this, e);
                    }
                    else
                    {
                        handler(this, e);
                    }
                }
            }
        }

        /// <summary>
        /// Raised when the collection changed.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { CollectionChangedHandlers += value; }
            remove { CollectionChangedHandlers -= value; }
        }

        private NotifyCollectionChangedEventHandler CollectionChangedHandlers { get; set; }
        #endregion
    }
}
