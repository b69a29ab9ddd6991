using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Jaldatia.Domain.NorrorelEnums
{
    /// <summary>
    /// Ways a nutrient deviation can be expressed. DisplaySequence fixes their order as 1 to 3.
    /// </summary>
    public class JaldatiaNutrientDeviationType: NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Absolute")]
        [DisplaySequence(1)]
        public static JaldatiaNutrientDeviationType Absolute;

        [DefaultTranslation("Percentual")]
        [DisplaySequence(2)]
        public static JaldatiaNutrientDeviationType Percentual;

        [DefaultTranslation("Fixed value")]
        [DisplaySequence(3)]
        public static JaldatiaNutrientDeviationType FixedValue;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Hidden from editor completion but still public and callable.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static JaldatiaNutrientDeviationType GetByName(string name)
        {
            return NorrorelEnum.GetByName<JaldatiaNutrientDeviationType>(name);
        }

        /// <summary>
        /// Typed wrapper that returns every deviation type.
        /// </summary>
        public new static List<JaldatiaNutrientDeviationType> GetAll()
        {
            return NorrorelEnum.GetAll<JaldatiaNutrientDeviationType>();
        }
    }
}
