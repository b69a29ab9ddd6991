/*
 * Declares three domain categories on top of the framework's NorrorelDomainCategory, each tagged
 * with an image name, a display sequence and a default translation, and each typed as the base
 * category.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Represents a bestmix domain category.
    /// </summary>
    public class BestmixDomainCategory : NorrorelDomainCategory
    {                
        /// <summary>
        /// Display sequences run 1 to 3 in declaration order, with Main first.
        /// </summary>
        [ImageName("MainApplication")]
        [DisplaySequence(1)]
        [DefaultTranslation("Main")]
        public static NorrorelDomainCategory Main;

        [ImageName("ManagementApplication")]
        [DisplaySequence(2)]
        [DefaultTranslation("Management")]
        public static NorrorelDomainCategory Management;

        [ImageName("Procision")]
        [DisplaySequence(3)]
        [DefaultTranslation("Procision")]
        public static NorrorelDomainCategory Procision;
    }
}
