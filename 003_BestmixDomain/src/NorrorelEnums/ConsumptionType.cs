/*
 * Lists the kinds of consumption, stock, contract stock, market and their total, each with a
 * default caption. No typed lookups are declared here.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class ConsumptionType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Stock")]
        public static ConsumptionType Stock;

        /// <summary>
        /// The field is named Contract but its caption reads "Contract stock"; lookups by name use
        /// the field name, not the caption.
        /// </summary>
        [DefaultTranslation("Contract stock")]
        public static ConsumptionType Contract;

        [DefaultTranslation("Market")]
        public static ConsumptionType Market;

        /// <summary>
        /// TotalConsumption is a member of its own, listed next to the parts it sums.
        /// </summary>
        [DefaultTranslation("Total consumption")]
        public static ConsumptionType TotalConsumption;

        public NorrorelTranslateToken TranslateToken
        {
            get; set;
        }
    }
}
