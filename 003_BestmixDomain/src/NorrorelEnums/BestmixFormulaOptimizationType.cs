/*
 * Enumerates the optimization goals a formula can use and offers filtered lists for production
 * orders. Each filter starts from the full GetAll list and removes entries with Except, which
 * keeps the remaining ones in GetAll order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

// ReSharper disable once CheckNamespace
namespace Bestmix.Domain.NorrorelEnums;

public class BestmixFormulaOptimizationType : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Least cost")]
    public static BestmixFormulaOptimizationType LeastCost;
    [DefaultTranslation("Min price/ref nutrient")]
    public static BestmixFormulaOptimizationType LeastCostPerRefNutr;
    [DefaultTranslation("Target")]
    public static BestmixFormulaOptimizationType Target;
    [DefaultTranslation("Production schedule")]
    public static BestmixFormulaOptimizationType ProductionSchedule;

    public NorrorelTranslateToken TranslateToken { get; set; }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static BestmixFormulaOptimizationType GetByName(string name)
    {
        return GetByName<BestmixFormulaOptimizationType>(name);
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static List<BestmixFormulaOptimizationType> GetAll()
    {
        return GetAll<BestmixFormulaOptimizationType>();
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static List<BestmixFormulaOptimizationType> GetForProductionOrder()
    {
        // Production orders get every type except ProductionSchedule.
        return GetAll<BestmixFormulaOptimizationType>().Except(new[] { ProductionSchedule }).ToList();
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public static List<BestmixFormulaOptimizationType> GetForProductionOrderProject(bool allowProductionScheduleOptimization)
    {
        // Order projects never offer LeastCostPerRefNutr, and ProductionSchedule stays only when
        // the flag is true, so passing false drops both of them.
        var optimizationTypes = GetAll<BestmixFormulaOptimizationType>().Except(new[] { LeastCostPerRefNutr });

        if (!allowProductionScheduleOptimization)
            optimizationTypes = optimizationTypes.Except(new[] { ProductionSchedule });

        // ToList runs the deferred Except chain once, so the returned list does not change
        // afterwards.
        return optimizationTypes.ToList();
    }
}
