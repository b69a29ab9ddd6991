/*
 * Defines the two chart scaling choices, Auto and Qualitative, as static instances of a
 * translatable NorrorelEnum subtype. GetByName and GetAll pass this concrete type to the base
 * generic lookups, so callers get typed results without naming the type argument.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixChartScaleType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Auto scaling")]
        public static BestmixChartScaleType Auto;
        [DefaultTranslation("Qualitative scaling")]
        public static BestmixChartScaleType Qualitative;

        public NorrorelTranslateToken TranslateToken { get; set; }

        public BestmixChartScaleType()
        {
        }

        public static BestmixChartScaleType GetByName(string name)
        {
            return GetByName<BestmixChartScaleType>(name);
        }

        /// <summary>
        /// The result's contents and order are whatever the base GetAll yields for this type.
        /// </summary>
        public static System.Collections.Generic.List<BestmixChartScaleType> GetAll()
        {
            return GetAll<BestmixChartScaleType>();
        }
    }
}
