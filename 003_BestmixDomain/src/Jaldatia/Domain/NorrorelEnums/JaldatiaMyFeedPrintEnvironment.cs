using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Jaldatia.Domain.NorrorelEnums
{
    /// <summary>
    /// Options for the print environment. Each static field is one option, and its attribute gives
    /// the default display text.
    /// </summary>
    public class JaldatiaMyFeedPrintEnvironment: NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Production")]
        public static JaldatiaMyFeedPrintEnvironment Production;

        [DefaultTranslation("Test")]
        public static JaldatiaMyFeedPrintEnvironment Test;

        public NorrorelTranslateToken TranslateToken { get; set; }
        
        /// <summary>
        /// Hides the base lookup so callers get this type back without a cast.
        /// </summary>
        public new static JaldatiaMyFeedPrintEnvironment GetByName(string name)
        {
            return NorrorelEnum.GetByName<JaldatiaMyFeedPrintEnvironment>(name);
        }

        /// <summary>
        /// Hides the base list so callers get a typed list of every option.
        /// </summary>
        public new static List<JaldatiaMyFeedPrintEnvironment> GetAll()
        {
            return NorrorelEnum.GetAll<JaldatiaMyFeedPrintEnvironment>();
        }
    }
}
