using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Jaldatia.Domain.NorrorelEnums
{
    /// <summary>
    /// Ways to order a composition: by material code or by descending percentage.
    /// </summary>
    public class JaldatiaOrderCompositionType: NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Material code")]
        public static JaldatiaOrderCompositionType MaterialCode;

        [DefaultTranslation("Percentage (descending)")]
        public static JaldatiaOrderCompositionType Percentage;

        public NorrorelTranslateToken TranslateToken { get; set; }
        
        /// <summary>
        /// Typed wrapper over the base lookup by name.
        /// </summary>
        public new static JaldatiaOrderCompositionType GetByName(string name)
        {
            return NorrorelEnum.GetByName<JaldatiaOrderCompositionType>(name);
        }

        /// <summary>
        /// Typed wrapper that returns both ordering modes.
        /// </summary>
        public new static List<JaldatiaOrderCompositionType> GetAll()
        {
            return NorrorelEnum.GetAll<JaldatiaOrderCompositionType>();
        }
    }
}
