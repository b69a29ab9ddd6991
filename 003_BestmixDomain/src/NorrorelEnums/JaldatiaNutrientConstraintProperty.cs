/*
 * Enumerates eight properties a nutrient constraint can carry, from Target to Use, each with a
 * default display text. Besides the typed GetByName and GetAll that forward to the generic
 * NorrorelEnum lookups, two helpers each return the full list minus one member.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixNutrientConstraintProperty : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Target")]
        public static BestmixNutrientConstraintProperty Target;

        [DefaultTranslation("Minimum")]
        public static BestmixNutrientConstraintProperty Minimum;

        [DefaultTranslation("Maximum")]
        public static BestmixNutrientConstraintProperty Maximum;

        [DefaultTranslation("Value")]
        public static BestmixNutrientConstraintProperty Value;

        [DefaultTranslation("Product value")]
        public static BestmixNutrientConstraintProperty ProductValue;

        [DefaultTranslation("Lower limit")]
        public static BestmixNutrientConstraintProperty LowerLimit;

        [DefaultTranslation("Upper limit")]
        public static BestmixNutrientConstraintProperty UpperLimit;

        [DefaultTranslation("Use")]
        public static BestmixNutrientConstraintProperty Use;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public new static BestmixNutrientConstraintProperty GetByName(string name)
        {
            return NorrorelEnum.GetByName<BestmixNutrientConstraintProperty>(name);
        }

        public new static List<BestmixNutrientConstraintProperty> GetAll()
        {
            return NorrorelEnum.GetAll<BestmixNutrientConstraintProperty>();
        }

        /// <summary>
        /// Removes ProductValue with LINQ Except, which keeps the order of GetAll, drops duplicates
        /// and compares with the type's default equality comparer; if GetAll yields the eight
        /// values declared here, seven come back.
        /// </summary>
        public static List<BestmixNutrientConstraintProperty> GetAllExceptProductValue()
        {
            return NorrorelEnum.GetAll<BestmixNutrientConstraintProperty>().Except(new List<BestmixNutrientConstraintProperty> { ProductValue }).ToList();
        }

        /// <summary>
        /// Uses the same approach but removes Use instead, so ProductValue stays in this list while
        /// Use is left out.
        /// </summary>
        public static List<BestmixNutrientConstraintProperty> GetAllForNutrientNutritionalInfo()
        {
            return NorrorelEnum.GetAll<BestmixNutrientConstraintProperty>().Except(new List<BestmixNutrientConstraintProperty> { Use }).ToList();
        }
    }
}
