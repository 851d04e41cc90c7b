// Small working replacement for the XAML behaviors library (not served here): a behavior is attached
// to one element and gets OnAttached/OnDetaching calls.
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Adds behaviour to the element it is attached to through <see cref="Interaction.GetBehaviors"/>.
    /// </summary>
    public abstract class Behavior : Freezable
    {
        #region Fields

        private DependencyObject m_associatedObject;

        #endregion

        #region Properties

        /// <summary>
        /// The element the behavior is attached to, or null.
        /// </summary>
        protected DependencyObject AssociatedObject { get { return m_associatedObject; } }

        #endregion

        #region Methods

        /// <summary>
        /// Attaches the behavior to the element; a behavior belongs to one element at a time.
        /// </summary>
        internal void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == m_associatedObject)
            {
                return;
            }

            if (m_associatedObject != null)
            {
                throw new InvalidOperationException("The behavior is already attached to another element.");
            }

            m_associatedObject = dependencyObject;
            OnAttached();
        }

        /// <summary>
        /// Detaches the behavior from its element.
        /// </summary>
        internal void Detach()
        {
            if (m_associatedObject == null)
            {
                return;
            }

            OnDetaching();
            m_associatedObject = null;
        }

        /// <summary>
        /// Called after the behavior is attached to <see cref="AssociatedObject"/>.
        /// </summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>
        /// Called before the behavior is detached from <see cref="AssociatedObject"/>.
        /// </summary>
        protected virtual void OnDetaching()
        {
        }

        /// <summary>
        /// Creates a new instance of the behavior's own type (used when it is cloned).
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }

        #endregion
    }

    /// <summary>
    /// A behavior for elements of type <typeparamref name="T"/>.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        #region Properties

        /// <summary>
        /// The element the behavior is attached to, or null.
        /// </summary>
        protected new T AssociatedObject { get { return (T)base.AssociatedObject; } }

        #endregion
    }
}
