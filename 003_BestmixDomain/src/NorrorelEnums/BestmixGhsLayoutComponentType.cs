/*
 * Defines three layout component values, each with a default translation, and typed GetByName and
 * GetAll wrappers around the generic base lookups.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixGhsLayoutComponentType : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence
    {
        [DefaultTranslation("Label statement")]
        public static BestmixGhsLayoutComponentType LabelStatement;

        [DefaultTranslation("Label statements per ingredient")]
        public static BestmixGhsLayoutComponentType LabelStatementsIngredient;

        [DefaultTranslation("Signal words")]
        public static BestmixGhsLayoutComponentType SignalWords;      

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Present for IHasDisplaySequence, yet no field here carries a DisplaySequence attribute,
        /// unlike BestmixGhsVersion.
        /// </summary>
        public double? DisplaySequence { get; set; }

        /// <summary>
        /// These wrappers carry no EditorBrowsable attribute, so unlike those in
        /// BestmixFormulaViewAvailability they stay visible in IntelliSense.
        /// </summary>
        public new static BestmixGhsLayoutComponentType GetByName(string name)
        {
            return GetByName<BestmixGhsLayoutComponentType>(name);
        }

        public new static List<BestmixGhsLayoutComponentType> GetAll()
        {
            return GetAll<BestmixGhsLayoutComponentType>();
        }
    }
}
