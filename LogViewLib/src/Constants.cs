namespace LogViewLib
{
    /// <summary>
    /// Limits
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Maximum number of an ID class
        /// </summary>
        public const int IDs = 8;

        /// <summary>
        /// Maximum number of user flags in  analysis, applies for both user flags and application flags.
        /// </summary>
        public const int UserFlags = 64;

        /// <summary>
        /// Application flags, session wise flags
        /// </summary>
        public const int ApplicationFlags = 64;

        /// <summary>
        /// 64k is used to avoid 32 bit overflow in (x * BlockSize) etc.
        /// </summary>
        public const uint BlockSize = 65536;

        /// <summary>
        /// Limits the number of uri names to display in lists of top items
        /// </summary>
        public const int MaxShowObjects = 8000;
    }

}
