namespace Game
{
    /// <summary>
    /// Tests and clears bits of a ReloadFlags value.
    /// </summary>
    public static class ReloadFlagsExtensions
    {
        /// <summary>
        /// True when every bit of flags is set; None is always present.
        /// </summary>
        public static bool HasFlags(this ReloadFlags self, ReloadFlags flags)
        {
            return (self & flags) == flags;
        }

        /// <summary>
        /// The value with the bits of flags turned off.
        /// </summary>
        public static ReloadFlags ClearFlags(this ReloadFlags self, ReloadFlags flags)
        {
            return self & ~flags;
        }
    }
}
