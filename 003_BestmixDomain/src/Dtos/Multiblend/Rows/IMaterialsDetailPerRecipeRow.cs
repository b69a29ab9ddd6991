/*
 * Read model for one material row of a multiblend recipe, generic over the framework enum type
 * used for the constraint kind. It carries identity and display data, constraint bounds, swing and
 * production settings, and consumption and amount figures compared with a linked product and with
 * the previous solution. It also has flags for which fields are read-only and where derived
 * settings came from. Most members are get-only.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.Multiblend.Rows;

public interface IMaterialsDetailPerRecipeRow<TEnum> : IMultiblendRecipeRow 
    where TEnum : NorrorelEnum, IHasTranslateToken, IHasFilterCharacters
{
    bool Use { get; }
    bool IsReadonly { get; }
    bool IsSwingActiveReadonly { get; }
    string Code { get; }
    NorrorelImage Image { get; }
    string Description { get; }
    string ExtendedDescription { get; }
    string Site { get; }
    int SiteId { get; }
    string Customer { get; }
    int? Version { get; }
    string Status { get; }
    string FormulaTypeName { get; }

    NorrorelTypedId MaterialTypedId { get; }
    string ConstraintTypeName { get; }
    string PreviousConstraintTypeName { get; }

    TEnum ConstraintType { get; }
    TEnum TranslatedConstraintType { get; }
    string AmountBaseName { get; }
    string TranslatedEnumKey { get; set; }
    string PossibleConstraintTypesFilterValue { get; }
    double? VisualMinimum { get; }
    double? VisualMaximum { get; }
    double? VisualLowerLimit { get; }
    double? VisualUpperLimit { get; }

    double? VisualRootMinimum { get; }
    double? VisualRootMaximum { get; }

    /// <summary>
    /// SwingActive can be set, but the swing bounds below are get-only.
    /// </summary>
    bool SwingActive { get; set; }
    double? VisualSwingMinimum { get; }
    double? VisualSwingMaximum { get; }

    double? VisualAmountOnType { get; }

    double? VisualProductionMinimum { get; }
    double? VisualStepValue { get; }

    double? Consumption { get; }
    double? LinkedProductConsumption { get; }
    double? LinkedProductConsumptionDiff { get; }
    /// <summary>
    /// Previous-solution consumption can be set, while current consumption and both diffs are
    /// get-only.
    /// </summary>
    double? PreviousSolutionConsumption { get; set; }
    double? ConsumptionDiff { get; }

    /// <summary>
    /// Each of these read-only flags pairs with one visual field above; capacity and step value
    /// have their own flags too.
    /// </summary>
    bool IsMinimumReadonly { get; }
    bool IsMaximumReadonly { get; }
    bool IsLowerLimitReadonly { get; }
    bool IsUpperLimitReadonly { get; }

    bool IsRootMinimumReadonly { get; }
    bool IsRootMaximumReadonly { get; }

    bool IsProductionMinimumReadonly { get; }
    bool IsCapacityReadonly { get; }

    bool IsStepValueReadonly { get; }

    double? VisualAmountAbsolute { get; }
    double? LinkedProductVisualAmountAbsolute { get; }
    double? LinkedProductVisualAmountAbsoluteDiff { get; }
    double? VisualAmountPercentage { get; }
    double? LinkedProductVisualAmountPercentage { get; }
    double? LinkedProductVisualAmountPercentageDiff { get; }
    /// <summary>
    /// Previous-solution absolute and percentage amounts can be set; the matching Diff members are
    /// get-only.
    /// </summary>
    double? VisualPreviousSolutionAmountAbsolute { get; set; }
    double? VisualAmountAbsoluteDiff { get; }
    double? VisualPreviousSolutionAmountPercentage { get; set; }
    double? VisualAmountPercentageDiff { get; }

    double? VisualRoundedWeight { get; }
    double? VisualCapacity { get; }

    /// <summary>
    /// These flags record whether production minimum, capacity and step value came from material
    /// info or production parameters. Step value can also come from the loading sheet.
    /// </summary>
    bool ProductionMinimumFromMaterialInfo { get; }
    bool CapacityFromMaterialInfo { get; }
    bool ProductionMinimumFromProductionParameters { get; }
    bool CapacityFromProductionParameters { get; }
    bool StepValueFromMaterialInfo { get; }
    bool StepValueFromProductionParameters { get; }
    bool StepValueFromLoadingSheet { get; }

    /// <summary>
    /// Cost, standard cost, from, till and forecast values are all settable.
    /// </summary>
    double? VisualCostPerUnit { get; set; }
    double? VisualStdCostPerUnit { get; set; }

    double? VisualFrom { get; set; }
    double? VisualTill { get; set; }
    double? VisualForecastValue { get; set; }
}
