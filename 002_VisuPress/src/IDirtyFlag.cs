namespace VisuPress
{
    /// <summary>
    /// Marks an object whose persisted state has changed since it was loaded or last saved.
    /// </summary>
    public interface IDirtyFlag
    {
        /// <summary>
        /// True once a persisted value was changed; the owner resets it after saving.
        /// </summary>
        bool IsDirty { get; set; }
    }
}
