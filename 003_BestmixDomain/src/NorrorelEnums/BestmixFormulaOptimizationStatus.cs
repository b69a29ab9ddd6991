/*
 * Models the outcome of a formula optimization, ordered Loaded, Suboptimal, Optimal, Infeasible by
 * display sequence, and maps it to the scripting OptimizationStatus type. Approval checks go
 * through GetByMinimumStatus, which returns the statuses at or above a given minimum and never
 * includes Infeasible. GetColorByStatusName turns a status name into a display color, and
 * DoesStatusMeetMinimalRequirement compares display sequences instead of lists.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Scripting.Common.Enums;

// ReSharper disable once CheckNamespace
namespace Bestmix.Domain.NorrorelEnums;

[ScriptTypeName("OptimizationStatus", typeof(OptimizationStatus))]
public class BestmixFormulaOptimizationStatus : NorrorelEnum, IHasTranslateToken, IHasDisplaySequence
{
    [DefaultTranslation("Loaded")] [DisplaySequence(1)]
    public static BestmixFormulaOptimizationStatus Loaded;
    [DefaultTranslation("Suboptimal")] [DisplaySequence(2)]
    public static BestmixFormulaOptimizationStatus Suboptimal;
    [DefaultTranslation("Optimal")] [DisplaySequence(3)]
    public static BestmixFormulaOptimizationStatus Optimal;
    [DefaultTranslation("Infeasible")] [DisplaySequence(4)]
    public static BestmixFormulaOptimizationStatus Infeasible;

    public NorrorelTranslateToken TranslateToken { get; set; }
    public double? DisplaySequence { get; set; }

    public static BestmixFormulaOptimizationStatus GetByName(string name)
    {
        return GetByName<BestmixFormulaOptimizationStatus>(name);
    }

    public static List<BestmixFormulaOptimizationStatus> GetAll()
    {
        return GetAll<BestmixFormulaOptimizationStatus>();
    }

    /// <summary>
    /// Saveable means any status from Loaded upward, that is Loaded, Suboptimal and Optimal, with
    /// Infeasible left out.
    /// </summary>
    public static List<BestmixFormulaOptimizationStatus> GetAllSaveable()
    {
        return GetByMinimumStatus(Loaded).ToList();
    }

    public static List<BestmixFormulaOptimizationStatus> GetAllForMinimalApproval()
    {
        return new List<BestmixFormulaOptimizationStatus> { Loaded, Suboptimal, Optimal };
    }

    public static bool CheckStatusForApproval(BestmixFormulaOptimizationStatus minimalStatusForApproval,
        BestmixFormulaOptimizationStatus statusToCheck)
    {
        // A Loaded minimum accepts any status from GetByMinimumStatus(Loaded), so Infeasible
        // is excluded.
        if (minimalStatusForApproval == Loaded) return GetByMinimumStatus(Loaded).Contains(statusToCheck);

        if (minimalStatusForApproval == Suboptimal) 
            return GetByMinimumStatus(Suboptimal).Contains(statusToCheck);

        // Only an Optimal minimum can match here, so an Infeasible or unknown minimum makes the
        // method return false for every status.
        return minimalStatusForApproval == Optimal 
               && GetByMinimumStatus(Optimal).Contains(statusToCheck);
    }

    public static IEnumerable<BestmixFormulaOptimizationStatus> GetByMinimumStatus(BestmixFormulaOptimizationStatus status)
    {
        if (status == Loaded)
            return new[] { Loaded, Suboptimal, Optimal };

        if (status == Suboptimal)
            return new[] { Suboptimal, Optimal };

        // Infeasible, or any other value, yields an empty array, so Contains on it is always
        // false.
        return status == Optimal ? new[] { Optimal } : new BestmixFormulaOptimizationStatus[0];
    }

    public static NorrorelColor GetColorByStatusName(string name)
    {
        // The multiblend Production optimization type shares the optimal color, and because names
        // are compared as strings, a name from either enum works.
        if (name == Optimal.Name || name == BestmixMultiblendOptimizationType.Production.Name)
            return BestmixColor.OptimizeOptimal;
        if (name == Suboptimal.Name)
            return BestmixColor.OptimizeSubOptimal;
        if (name == Infeasible.Name)
            return BestmixColor.OptimizeInfeasible;

        return NorrorelColor.None;
    }

    public bool DoesStatusMeetMinimalRequirement(string minimalOptimizationStatusName)
    {
        var minimalStatus = GetByName(minimalOptimizationStatusName);
        // Infeasible is rejected by name even though its attribute sequence, 4, is the highest.
        // With the attribute sequences, Suboptimal (2) meets a Loaded (1) minimum but not an
        // Optimal (3) one, and a null sequence on either side makes the comparison false.
        return Name != Infeasible.Name && DisplaySequence >= minimalStatus.DisplaySequence;
    }
}
