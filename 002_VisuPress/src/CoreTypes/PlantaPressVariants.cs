namespace VisuPress.CoreTypes
{
    /// <summary>
    /// Size variants (sensor model) of the foot plate sensors. Values below 1000 are normal
    /// shapes, values between 1000 and 2000 wide shapes and values above 2000 stump shapes; within
    /// a shape the variants above x200 carry their own contour (the size range, e.g. 36/37).
    /// </summary>
    public enum PlantaPressVariants
    {
        /// <summary>Normal shape, generic contour.</summary>
        Normal = 100,
        /// <summary>Normal shape, sizes 36/37.</summary>
        Normal_36_37 = 236,
        /// <summary>Normal shape, sizes 38/39.</summary>
        Normal_38_39 = 238,
        /// <summary>Normal shape, sizes 40/41.</summary>
        Normal_40_41 = 240,
        /// <summary>Normal shape, sizes 42/43.</summary>
        Normal_42_43 = 242,
        /// <summary>Normal shape, sizes 44/45.</summary>
        Normal_44_45 = 244,
        /// <summary>Normal shape, sizes 46/47.</summary>
        Normal_46_47 = 246,

        /// <summary>Wide shape, generic contour.</summary>
        Wide = 1100,
        /// <summary>Wide shape, sizes 36/37.</summary>
        Wide_36_37 = 1236,
        /// <summary>Wide shape, sizes 38/39.</summary>
        Wide_38_39 = 1238,
        /// <summary>Wide shape, sizes 40/41.</summary>
        Wide_40_41 = 1240,
        /// <summary>Wide shape, sizes 42/43.</summary>
        Wide_42_43 = 1242,
        /// <summary>Wide shape, sizes 44/45.</summary>
        Wide_44_45 = 1244,
        /// <summary>Wide shape, sizes 46/47.</summary>
        Wide_46_47 = 1246,

        /// <summary>Stump shape, generic contour.</summary>
        Stump = 2100,
        /// <summary>Stump shape, sizes 38-41.</summary>
        Stump_38_41 = 2238,
        /// <summary>Stump shape, sizes 42-45.</summary>
        Stump_42_45 = 2242
    }
}
