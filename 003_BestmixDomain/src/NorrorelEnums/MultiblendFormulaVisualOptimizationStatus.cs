/*
 * Lists the optimization statuses of a Multiblend formula version that can be shown, from not
 * loaded through infeasible. GetByName and GetAll pass the work to the generic lookups of the base
 * class. GetByFilterName turns a field name of MultiblendFormulaOptimizationStatusFilter into a
 * status by cutting off its "Versions" suffix and then looking up the name that is left.
 * Suboptimal has no matching filter, and the filter AllVersions has no matching status.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    public class MultiblendFormulaVisualOptimizationStatus : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Not loaded")]
        public static MultiblendFormulaVisualOptimizationStatus NotLoaded;

        [DefaultTranslation("Loaded")]
        public static MultiblendFormulaVisualOptimizationStatus Loaded;

        [DefaultTranslation("Modified")]
        public static MultiblendFormulaVisualOptimizationStatus Modified;

        [DefaultTranslation("Suboptimal")]
        public static MultiblendFormulaVisualOptimizationStatus Suboptimal;

        [DefaultTranslation("Optimal")]
        public static MultiblendFormulaVisualOptimizationStatus Optimal;

        [DefaultTranslation("Production")]
        public static MultiblendFormulaVisualOptimizationStatus Production;

        [DefaultTranslation("Manual")]
        public static MultiblendFormulaVisualOptimizationStatus Manual;

        [DefaultTranslation("Infeasible")]
        public static MultiblendFormulaVisualOptimizationStatus Infeasible;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary> Returns the MultiblendFormulaVisualOptimizationStatus which has the specified name as its name. </summary>
        public static new MultiblendFormulaVisualOptimizationStatus GetByName(string name)
        {
            // The new modifier hides the base member of the same name so that the result has this
            // class's type.
            return GetByName<MultiblendFormulaVisualOptimizationStatus>(name);
        }

        /// <summary> Returns the MultiblendFormulaVisualOptimizationStatus which has the specified filter name as its name. </summary>
        public static MultiblendFormulaVisualOptimizationStatus GetByFilterName(string filterName)
        {
            // Cuts off the last eight characters, the length of "Versions", without checking that
            // they really are "Versions": "ModifiedVersions" (16 characters) gives Substring(0,
            // 8), which is "Modified". A name shorter than eight characters makes Substring throw
            // ArgumentOutOfRangeException, and a null name throws NullReferenceException.
            return GetByName<MultiblendFormulaVisualOptimizationStatus>(filterName.Substring(0, filterName.Length - "Versions".Length));
        }

        /// <summary> Returns a full list of all MultiblendFormulaVisualOptimizationStatuss. </summary>
        public static new List<MultiblendFormulaVisualOptimizationStatus> GetAll()
        {
            // Passes the work to the generic base lookup and returns a list of this class's type.
            return GetAll<MultiblendFormulaVisualOptimizationStatus>();
        }
    }
}
