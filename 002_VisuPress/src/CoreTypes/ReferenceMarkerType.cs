namespace VisuPress.CoreTypes
{
    /// <summary>
    /// Position a reference marker belongs to. Several names stand for the same position.
    /// </summary>
    public enum ReferenceMarkerType
    {
        /// <summary>No position.</summary>
        Undefined = -1,
        /// <summary>Same as <see cref="Undefined"/>.</summary>
        None = Undefined,
        /// <summary>Same as <see cref="Undefined"/>.</summary>
        RMT_None = Undefined,

        /// <summary>Left sensor / left foot.</summary>
        Left = 0,
        /// <summary>Same as <see cref="Left"/>.</summary>
        LEFT = Left,
        /// <summary>Same as <see cref="Left"/>.</summary>
        PressureLeft = Left,

        /// <summary>Right sensor / right foot.</summary>
        Right = 1,
        /// <summary>Same as <see cref="Right"/>.</summary>
        RIGHT = Right,
        /// <summary>Same as <see cref="Right"/>.</summary>
        PressureRight = Right,

        /// <summary>Not bound to a side (e.g. a seat mat).</summary>
        Generic = 2
    }
}
