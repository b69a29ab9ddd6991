/*
 * Defines the kinds of unit, Weight, Other, Volume and Currency, as static members of a framework
 * subtype, each tagged with a translation, display position and image name, with typed lookups by
 * name and for the whole set.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums {

    public class BestmixUnitType : NorrorelDomainSubType {

        [DefaultTranslation("Weight")]
        [DisplaySequence(1)]
        [ImageName("Unit")]
        public static BestmixUnitType WeightUnit;

        [DefaultTranslation("Other")]
        [DisplaySequence(2)]
        [ImageName("Unit")]
        public static BestmixUnitType OtherUnit;

        [DefaultTranslation("Volume")]
        [DisplaySequence(3)]
        [ImageName("Unit")]
        public static BestmixUnitType VolumeUnit;

        /// <summary>
        /// Currency is the fourth member, so DisplaySequence runs 1 to 4 without gaps.
        /// </summary>
        [DefaultTranslation("Currency")]
        [DisplaySequence(4)]
        [ImageName("Unit")]
        public static BestmixUnitType CurrencyUnit;

        /// <summary>
        /// Wraps the generic base lookup with this class as type argument, so callers get a
        /// BestmixUnitType.
        /// </summary>
        public static BestmixUnitType GetByName(string name) {
            return GetByName<BestmixUnitType>(name);
        }

        public static List<BestmixUnitType> GetAll() {

            return GetAll<BestmixUnitType>();
        }

    }

}
