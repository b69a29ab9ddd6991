using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Jaldatia.Domain.NorrorelEnums
{
    /// <summary>
    /// Sealed, so no subclass can add further view types.
    /// </summary>
    public sealed class JaldatiaNutrientViewType: NorrorelEnum, IHasTranslateToken
    {
        /// <summary>
        /// Each field below is one nutrient view choice.
        /// </summary>
        [DefaultTranslation("All")]
        public static JaldatiaNutrientViewType All;

        [DefaultTranslation("With constraints")]
        public static JaldatiaNutrientViewType WithConstraints;

        [DefaultTranslation("With values")]
        public static JaldatiaNutrientViewType WithValues;

        [DefaultTranslation("Limited by swing")]
        public static JaldatiaNutrientViewType LimitedBySwing;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Typed wrapper over the base lookup by name.
        /// </summary>
        public new static JaldatiaNutrientViewType GetByName(string name)
        {
            return NorrorelEnum.GetByName<JaldatiaNutrientViewType>(name);
        }

        /// <summary>
        /// Typed wrapper that returns every view type.
        /// </summary>
        public new static List<JaldatiaNutrientViewType> GetAll()
        {
            return NorrorelEnum.GetAll<JaldatiaNutrientViewType>();
        }
    }
}
