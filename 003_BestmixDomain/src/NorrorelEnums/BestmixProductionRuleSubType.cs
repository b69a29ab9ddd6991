/*
 * Lists the lot-selection rules used in production as a NorrorelDomainSubType with nine translated
 * static fields, from FIFO and FEFO through storage bin outloading. Two private name sets and five
 * static predicates tell callers which extra detail a rule subtype has: definitions,
 * sub-definitions, FEFO or FIFO details, or showing blocked entities without permission. The
 * predicates that read subType.Name throw NullReferenceException on a null argument.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using System.Collections.Generic;
using System.ComponentModel;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Subtypes for Bestmix production rules
    /// </summary>
    public class BestmixProductionRuleSubType : NorrorelDomainSubType
    {
        [DefaultTranslation("FIFO")]
        public static BestmixProductionRuleSubType Fifo;

        [DefaultTranslation("FEFO")]
        public static BestmixProductionRuleSubType Fefo;

        [DefaultTranslation("A started lot has priority")]
        public static BestmixProductionRuleSubType PrioStart;

        [DefaultTranslation("Allowed statuses")]
        public static BestmixProductionRuleSubType Allowed;

        [DefaultTranslation("Use full packaging")]
        public static BestmixProductionRuleSubType FullPackaging;

        [DefaultTranslation("Prioritize status")]
        public static BestmixProductionRuleSubType PrioStatus;

        [DefaultTranslation("Use lots consecutively")]
        public static BestmixProductionRuleSubType UseLotsConsecutively;

        [DefaultTranslation("Use lots exhaustively")]
        public static BestmixProductionRuleSubType UseLotsExhaustively;

        [DefaultTranslation("Storage bin outloading")]
        public static BestmixProductionRuleSubType StorageBinOutloading;

        /// <summary>
        /// Keyed by Name using the default ordinal, case-sensitive comparer of
        /// HashSet&lt;string&gt;. The entries copy the field names above, so keep them in step when
        /// a field is renamed.
        /// </summary>
        private static readonly HashSet<string> RulesWithDefinitions = new HashSet<string> { "Allowed", "FullPackaging", "PrioStatus", "UseLotsConsecutively", "UseLotsExhaustively" };
        /// <summary>
        /// Both entries also appear in RulesWithDefinitions, so any subtype with sub-definitions
        /// also reports rule definitions.
        /// </summary>
        private static readonly HashSet<string> RulesWithSubDefinitions = new HashSet<string>{"UseLotsConsecutively", "UseLotsExhaustively"};

        /// <summary>
        /// Looks up subType.Name in the set. A subtype whose Name is "Allowed" yields true; one
        /// named "Fifo" yields false.
        /// </summary>
        public static bool HasRuleDefinitions(BestmixProductionRuleSubType subType)
        {
            return RulesWithDefinitions.Contains(subType.Name);
        }

        public static bool HasRuleSubDefinitions(BestmixProductionRuleSubType subType)
        {
            return RulesWithSubDefinitions.Contains(subType.Name);
        }

        /// <summary>
        /// Compares subType with Fefo using this type's == operator, not by Name as the set-based
        /// checks do.
        /// </summary>
        public static bool HasFefoDetails(BestmixProductionRuleSubType subType)
        {
            return subType == Fefo;
        }

        public static bool HasFifoDetails(BestmixProductionRuleSubType subType)
        {
            return subType == Fifo;
        }

        /// <summary>
        /// Tests Name equality with FullPackaging rather than comparing instances, so any instance
        /// carrying the same Name also yields true.
        /// </summary>
        public static bool ShouldShowBlockedEntitiesWhenNoPermission(BestmixProductionRuleSubType subType)
        {
            return subType.Name == FullPackaging.Name;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixProductionRuleSubType GetByName(string name)
        {
            return GetByName<BestmixProductionRuleSubType>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixProductionRuleSubType> GetAll()
        {
            return GetAll<BestmixProductionRuleSubType>();
        }
    }
}
