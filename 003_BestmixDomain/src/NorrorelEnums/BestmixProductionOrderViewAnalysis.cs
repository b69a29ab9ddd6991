/*
 * Controls which nutritional analysis rows are shown: all rows, rows with constraints, or rows
 * with values. The three choices are translated static fields of a ComVisible NorrorelEnum.
 * TranslateToken, GetByName and GetAll are public but marked EditorBrowsable(Never), which affects
 * only IntelliSense. Both static methods forward to the base class's generic lookups using this
 * type.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Bestmix.Domain.NorrorelEnums
{
    /// <summary>
    /// Details for BestmixNutritionalAnalysisGrid
    /// </summary>
    [ComVisible(true)]
    public class BestmixProductionOrderViewAnalysis : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("All")]
        public static BestmixProductionOrderViewAnalysis All;

        [DefaultTranslation("With constraints")]
        public static BestmixProductionOrderViewAnalysis WithConstraints;

        /// <summary>
        /// None of the three values carries a DisplaySequence attribute.
        /// </summary>
        [DefaultTranslation("With values")]
        public static BestmixProductionOrderViewAnalysis WithValues;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static BestmixProductionOrderViewAnalysis GetByName(string name)
        {
            return GetByName<BestmixProductionOrderViewAnalysis>(name);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static List<BestmixProductionOrderViewAnalysis> GetAll()
        {
            return GetAll<BestmixProductionOrderViewAnalysis>();
        }
    }
}
