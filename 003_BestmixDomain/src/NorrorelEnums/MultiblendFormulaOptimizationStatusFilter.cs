/*
 * Lists the filters for formula versions on the Multiblend page by optimization status, with
 * AllVersions as the filter that selects no single status. Every field name ends in "Versions".
 * MultiblendFormulaVisualOptimizationStatus.GetByFilterName depends on this, because it cuts off
 * those eight characters to find a status, so "LoadedVersions" finds Loaded. AllVersions has no
 * matching status named All, and the status Suboptimal has no filter here. GetByName and GetAll
 * pass the work to the generic lookups of the base class, typed to this class.
 */
namespace Bestmix.Domain.NorrorelEnums
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.EnumFieldAttributes;
    using Norrorel.Framework.DomainObjectInterfaces;

    /// <summary>
    /// Makes this type visible to COM clients.
    /// </summary>
    [ComVisible(true)]
    public class MultiblendFormulaOptimizationStatusFilter : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("All")]
        public static MultiblendFormulaOptimizationStatusFilter AllVersions;

        [DefaultTranslation("Not loaded")]
        public static MultiblendFormulaOptimizationStatusFilter NotLoadedVersions;

        [DefaultTranslation("Loaded")]
        public static MultiblendFormulaOptimizationStatusFilter LoadedVersions;

        [DefaultTranslation("Modified")]
        public static MultiblendFormulaOptimizationStatusFilter ModifiedVersions;

        [DefaultTranslation("Optimal")]
        public static MultiblendFormulaOptimizationStatusFilter OptimalVersions;

        [DefaultTranslation("Production")]
        public static MultiblendFormulaOptimizationStatusFilter ProductionVersions;

        [DefaultTranslation("Manual")]
        public static MultiblendFormulaOptimizationStatusFilter ManualVersions;

        [DefaultTranslation("Infeasible")]
        public static MultiblendFormulaOptimizationStatusFilter InfeasibleVersions;

        /// <summary>
        /// Hidden from IntelliSense; the property is still public and usable.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary> Returns the MultiblendFormulaOptimizationStatusFilter which has the specified name as its name. </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new MultiblendFormulaOptimizationStatusFilter GetByName(string name)
        {
            // The new modifier hides a base member of the same name, so calls through this class
            // return this class's type without a cast.
            return GetByName<MultiblendFormulaOptimizationStatusFilter>(name);
        }

        /// <summary> Returns a full list of all MultiblendFormulaOptimizationStatusFilters. </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new List<MultiblendFormulaOptimizationStatusFilter> GetAll()
        {
            // Passes the work to the generic base lookup and returns a list of this class's type.
            return GetAll<MultiblendFormulaOptimizationStatusFilter>();
        }
    }
}
