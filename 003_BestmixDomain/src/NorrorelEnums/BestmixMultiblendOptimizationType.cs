/*
 * Defines the three multiblend optimization types with display texts and display sequences 1 to 3,
 * and narrows them by project type. GetForProjectType offers only Singleblend and Production when
 * BestmixFormulaProjectSpecificType.IsBatchProjectType accepts the given name, and every type
 * otherwise.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixMultiblendOptimizationType : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence
    {
        [DefaultTranslation("Multiblend")]
        [DisplaySequence(1)]
        public static BestmixMultiblendOptimizationType Multiblend;
        [DefaultTranslation("Production")]
        [DisplaySequence(2)]
        public static BestmixMultiblendOptimizationType Production;
        [DefaultTranslation("Singleblend")]
        [DisplaySequence(3)]
        public static BestmixMultiblendOptimizationType Singleblend;

        public NorrorelTranslateToken TranslateToken { get; set; }
        public double? DisplaySequence { get; set; }

        public static new BestmixMultiblendOptimizationType GetByName(string name)
        {
            return GetByName<BestmixMultiblendOptimizationType>(name);
        }
        public static new List<BestmixMultiblendOptimizationType> GetAll()
        {
            return GetAll<BestmixMultiblendOptimizationType>();
        }
        public static List<BestmixMultiblendOptimizationType> GetForProjectType(string projectTypeName)
        {
            // The batch list is built in the order Singleblend, Production, the reverse of their
            // display sequences 3 and 2, and is a new list on each call; the other branch defers
            // to GetAll.
            return BestmixFormulaProjectSpecificType.IsBatchProjectType(projectTypeName) ? new List<BestmixMultiblendOptimizationType>() { Singleblend, Production } : GetAll();
        }
    }
}
