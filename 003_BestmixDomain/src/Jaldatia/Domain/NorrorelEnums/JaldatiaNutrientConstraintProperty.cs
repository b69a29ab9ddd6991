using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Jaldatia.Domain.NorrorelEnums
{
    /// <summary>
    /// Properties a nutrient constraint can carry. The two filtered lists below each leave out one
    /// of them.
    /// </summary>
    public class JaldatiaNutrientConstraintProperty : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Target")]
        public static JaldatiaNutrientConstraintProperty Target;

        [DefaultTranslation("Minimum")]
        public static JaldatiaNutrientConstraintProperty Minimum;

        [DefaultTranslation("Maximum")]
        public static JaldatiaNutrientConstraintProperty Maximum;

        [DefaultTranslation("Value")]
        public static JaldatiaNutrientConstraintProperty Value;

        [DefaultTranslation("Product value")]
        public static JaldatiaNutrientConstraintProperty ProductValue;

        [DefaultTranslation("Lower limit")]
        public static JaldatiaNutrientConstraintProperty LowerLimit;

        [DefaultTranslation("Upper limit")]
        public static JaldatiaNutrientConstraintProperty UpperLimit;

        [DefaultTranslation("Use")]
        public static JaldatiaNutrientConstraintProperty Use;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Typed wrapper over the base lookup by name.
        /// </summary>
        public new static JaldatiaNutrientConstraintProperty GetByName(string name)
        {
            return NorrorelEnum.GetByName<JaldatiaNutrientConstraintProperty>(name);
        }

        public new static List<JaldatiaNutrientConstraintProperty> GetAll()
        {
            return NorrorelEnum.GetAll<JaldatiaNutrientConstraintProperty>();
        }

        /// <summary>
        /// Every property except ProductValue, in the order GetAll returns them. Except also drops
        /// duplicates from the result.
        /// </summary>
        public static List<JaldatiaNutrientConstraintProperty> GetAllExceptProductValue()
        {
            return NorrorelEnum.GetAll<JaldatiaNutrientConstraintProperty>().Except(new List<JaldatiaNutrientConstraintProperty> { ProductValue }).ToList();
        }

        /// <summary>
        /// Every property except Use. Unlike the list above, ProductValue stays in.
        /// </summary>
        public static List<JaldatiaNutrientConstraintProperty> GetAllForNutrientNutritionalInfo()
        {
            return NorrorelEnum.GetAll<JaldatiaNutrientConstraintProperty>().Except(new List<JaldatiaNutrientConstraintProperty> { Use }).ToList();
        }
    }
}
