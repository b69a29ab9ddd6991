/*
 * Defines three deviation kinds, Absolute, Percentual and FixedValue, with default display texts
 * and DisplaySequence values 1 to 3. It is a NorrorelEnum-derived class with typed GetByName and
 * GetAll wrappers over the generic lookups.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixNutrientDeviationType: NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Absolute")]
        [DisplaySequence(1)]
        public static BestmixNutrientDeviationType Absolute;

        [DefaultTranslation("Percentual")]
        [DisplaySequence(2)]
        public static BestmixNutrientDeviationType Percentual;

        [DefaultTranslation("Fixed value")]
        [DisplaySequence(3)]
        public static BestmixNutrientDeviationType FixedValue;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// EditorBrowsable Never only hides GetByName from IntelliSense listings. It stays
        /// callable, and GetAll below carries no such attribute.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static BestmixNutrientDeviationType GetByName(string name)
        {
            return NorrorelEnum.GetByName<BestmixNutrientDeviationType>(name);
        }

        public new static List<BestmixNutrientDeviationType> GetAll()
        {
            return NorrorelEnum.GetAll<BestmixNutrientDeviationType>();
        }
    }
}
