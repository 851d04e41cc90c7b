// Small working replacement for the XAML behaviors library (not served here): the attached behavior
// collection of an element.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// The behaviors attached to one element; adding a behavior attaches it, removing detaches it.
    /// </summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        #region Fields

        private readonly DependencyObject m_owner;
        private readonly List<Behavior> m_listAttached = new List<Behavior>();

        #endregion

        #region Constructor

        /// <summary>
        /// Creates the collection of the given element.
        /// </summary>
        internal BehaviorCollection(DependencyObject owner)
        {
            m_owner = owner;
            ((INotifyCollectionChanged)this).CollectionChanged += BehaviorCollection_CollectionChanged;
        }

        #endregion

        #region Methods

        private void BehaviorCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Compared with the attached list, so that clearing the collection detaches as well.
            foreach (Behavior behavior in m_listAttached.Where(it => !Contains(it)).ToList())
            {
                behavior.Detach();
                m_listAttached.Remove(behavior);
            }

            foreach (Behavior behavior in this.Where(it => !m_listAttached.Contains(it)).ToList())
            {
                behavior.Attach(m_owner);
                m_listAttached.Add(behavior);
            }
        }

        #endregion
    }

    /// <summary>
    /// Gives every element its collection of behaviors.
    /// </summary>
    public static class Interaction
    {
        #region Fields

        // Registered under another name than "Behaviors" so that XAML adds to the collection that
        // GetBehaviors returns instead of setting the property.
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata(null));

        #endregion

        #region Methods

        /// <summary>
        /// Returns the behaviors of the element, creating the empty collection on first use.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            BehaviorCollection behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(obj);
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }

        #endregion
    }
}
