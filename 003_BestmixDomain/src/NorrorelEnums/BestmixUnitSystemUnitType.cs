/*
 * Defines the unit kinds of a unit system, Weight, Absolute and Volume, as static members of a
 * framework subtype, with typed lookups by name and for the whole set.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums {

    public class BestmixUnitSystemUnitType : NorrorelDomainSubType {

        /// <summary>
        /// DisplaySequence runs 1 to 3 across the three members, and all three share the image name
        /// Unit.
        /// </summary>
        [DefaultTranslation("Weight")]
        [DisplaySequence(1)]
        [ImageName("Unit")]
        public static BestmixUnitSystemUnitType Weight;

        [DefaultTranslation("Absolute")]
        [DisplaySequence(2)]
        [ImageName("Unit")]
        public static BestmixUnitSystemUnitType Absolute;

        [DefaultTranslation("Volume")]
        [DisplaySequence(3)]
        [ImageName("Unit")]
        public static BestmixUnitSystemUnitType Volume;

        /// <summary>
        /// Passes this class as the type argument, so callers get the typed result without naming
        /// it.
        /// </summary>
        public static BestmixUnitSystemUnitType GetByName(string name) {
            return GetByName<BestmixUnitSystemUnitType>(name);
        }

        public static List<BestmixUnitSystemUnitType> GetAll() {

            return GetAll<BestmixUnitSystemUnitType>();
        }

    }

}
