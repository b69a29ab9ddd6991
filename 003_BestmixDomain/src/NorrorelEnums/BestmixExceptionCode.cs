/*
 * Adds two error-type exception codes to the framework's NorrorelExceptionCode, each with a
 * default translation for its message.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.Enums;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Defines bestmix exception codes.
    /// </summary>
    public class BestmixExceptionCode : NorrorelExceptionCode
    {
        [ExceptionCodeType(ExceptionCodeType.Error)]
        [DefaultTranslation("Public API connection error")]
        public static BestmixExceptionCode PublicApiConnectionError;

        /// <summary>
        /// Both codes are marked ExceptionCodeType.Error; neither uses another exception code type.
        /// </summary>
        [ExceptionCodeType(ExceptionCodeType.Error)]
        [DefaultTranslation("ExESS Error")]
        public static BestmixExceptionCode ExessError;
    }
}
