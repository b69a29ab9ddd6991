using System;

namespace Norrorel.Framework.Core
{
    /// <summary>
    /// This class can be used as a replacement for DateTime in specific cases where UTC timestamps are required e.g. cache validity
    /// </summary>
    public class NorrorelDateTime
    {
        /// <summary>
        /// Single indirection point for UTC "now", so callers never use local time for timestamps.
        /// </summary>
        public static DateTime UtcNow => DateTime.UtcNow;
    }
}
