/*
 * Lists seven tabs that a deviation overview can be sourced from, each a framework-enum value
 * tagged with an English default translation. Each instance carries a settable translate token.
 * Callers turn a stored tab name back into its value through GetByName, which hands the lookup to
 * the generic base method with this type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class DeviationOverviewSourceTab : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Composition")]
        public static DeviationOverviewSourceTab Composition;
        [DefaultTranslation("Consolidated composition")]
        public static DeviationOverviewSourceTab ConsolidatedComposition;
        [DefaultTranslation("Analysis")]
        public static DeviationOverviewSourceTab Analysis;
        [DefaultTranslation("External sum")]
        public static DeviationOverviewSourceTab ExternalSum;
        [DefaultTranslation("External ratio")]
        public static DeviationOverviewSourceTab ExternalRatio;
        [DefaultTranslation("External combination")]
        public static DeviationOverviewSourceTab ExternalCombination;
        [DefaultTranslation("Declaration")]
        public static DeviationOverviewSourceTab Declaration;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Typed wrapper, so callers need not supply the generic argument themselves.
        /// </summary>
        public static DeviationOverviewSourceTab GetByName(string name)
        {
            return GetByName<DeviationOverviewSourceTab>(name);
        }
    }
}
