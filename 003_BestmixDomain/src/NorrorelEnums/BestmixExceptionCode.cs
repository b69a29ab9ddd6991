using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Defines bestmix exception codes.
    /// </summary>
    public class BestmixExceptionCode : NorrorelExceptionCode
    {
        /// <summary>
        /// Codes for failures raised by the API connection and by ExESS; the captions are only
        /// fallbacks for translation.
        /// </summary>
        [DefaultTranslation("Public API connection error")]
        public static BestmixExceptionCode PublicApiConnectionError;

        [DefaultTranslation("ExESS Error")]
        public static BestmixExceptionCode ExessError;
    }
}
