/*
 * Handles the material settings of a multiblend recipe. UpdateLocalMaterialConstraint takes a
 * value typed in display ("visual") units for a named field and stores both that value and a base
 * value on the constraint. For bounds, the base value is the visual value divided by a factor from
 * MaterialConstraintFactor. For production settings, it goes through the composition unit
 * converter and a per-material MaterialInfo kept on the parent formula. GetTabUsages turns project
 * options into the set of material tabs to show. VisualizeAllData uses the instance's entity and
 * business services to fill display-unit consumption and sensitivity values on every constraint
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class RecipeMultiblendMaterialsHelper
{
    /// <summary>
    /// Properties that can be set via UpdateLocalMaterialConstraint.
    /// </summary>
    public static readonly HashSet<string> LocalMaterialConstraintSettableProperties = new()
    {
        "VisualMinimum", "VisualMaximum", "VisualRootMinimum", "VisualRootMaximum",
        "VisualLowerLimit", "VisualUpperLimit", "Use",
        "VisualProductionMinimum", "VisualCapacity", "VisualStepValue"
    };

    /// <summary>
    /// Properties that can be set via UpdateGlobalMaterialConstraint.
    /// </summary>
    public static readonly HashSet<string> GlobalMaterialConstraintSettableProperties = new()
    {
        "VisualMinimum", "VisualMaximum", "Use"
    };

    /// <summary>
    /// Splits on fieldName, which must be one of the names in
    /// LocalMaterialConstraintSettableProperties; any other name throws. Bound fields take the
    /// constraint factor, and a null value stays null through the lifted division, so clearing a
    /// bound clears its base value too. On a material flagged IsEnzymeOnInclusionRate, setting a
    /// minimum, a limit, the root minimum or a production field is refused, and only the maxima can
    /// be set. The materialInfo parameter is reassigned only locally, so a newly created instance
    /// reaches the caller only through parentFormula.MaterialInfos.
    /// </summary>
    public static void UpdateLocalMaterialConstraint(
        string fieldName,
        double? value,
        bool use,
        IHasMaterialConstraint constraint,
        MaterialConstraint materialConstraint,
        MaterialInfo? materialInfo,
        Norrorel.Framework.Core.NorrorelTypedId materialTypedId,
        Bestmix.Domain.Dtos.Multiblend.FormulaData parentFormula,
        bool isConcentrate,
        FormulaDataVisualValuesHelper visualValuesHelper,
        UnitConverterComposition unitConverterComposition,
        UnitConverterNutrient unitConverterNutrient,
        FormulaDataCalculateCompositionAmountsHelper compositionAmountsHelper)
    {
        // Kept as a local because the maximum cases need the factor twice: once to divide the
        // input and once to rebuild the visual value from the stored base.
        double factorConstraintAbs;
        double? rootMaximum;

        switch (fieldName)
        {
            case "VisualMinimum":
                if (materialConstraint.IsEnzymeOnInclusionRate)
                    throw new Exception("Not allowed to set a minimum when material is this type of enzyme");
                constraint.VisualMinimum = value;
                // Base = visual / factor; for example, a visual minimum of 5 with a factor of 100
                // stores a Minimum of 0.05.
                constraint.Minimum = value / MaterialConstraintFactor(constraint.ConstraintType, compositionAmountsHelper, parentFormula, unitConverterComposition, unitConverterNutrient, visualValuesHelper);
                break;

            case "VisualMaximum":
                // The factor is computed before the enzyme check because both branches need it to
                // convert back to visual units.
                factorConstraintAbs = MaterialConstraintFactor(constraint.ConstraintType, compositionAmountsHelper, parentFormula, unitConverterComposition, unitConverterNutrient, visualValuesHelper);
                rootMaximum = value / factorConstraintAbs;
                if (materialConstraint.IsEnzymeOnInclusionRate)
                {
                    // For these enzymes the maximum is snapped to an inclusion step and the
                    // minimum is set to the same value. This pins the inclusion to one point,
                    // which is why the minimum cannot be set by itself.
                    rootMaximum = FormulaHelper.NearestEnzymeInclusionStep(materialConstraint, rootMaximum);
                    constraint.Minimum = rootMaximum;
                    // The visual value is rebuilt from the snapped base value rather than from the
                    // user's input, so the display shows the value actually stored.
                    constraint.VisualMinimum = constraint.Minimum * factorConstraintAbs;
                }
                constraint.Maximum = rootMaximum;
                // Even without snapping, the visual maximum is recomputed as base × factor instead
                // of keeping the raw input.
                constraint.VisualMaximum = constraint.Maximum * factorConstraintAbs;
                break;

            case "VisualLowerLimit":
                if (materialConstraint.IsEnzymeOnInclusionRate)
                    throw new Exception("Not allowed to set a lower limit when material is this type of enzyme");
                constraint.VisualLowerLimit = value;
                constraint.LowerLimit = value / MaterialConstraintFactor(constraint.ConstraintType, compositionAmountsHelper, parentFormula, unitConverterComposition, unitConverterNutrient, visualValuesHelper);
                break;

            case "VisualUpperLimit":
                if (materialConstraint.IsEnzymeOnInclusionRate)
                    throw new Exception("Not allowed to set a upper limit when material is this type of enzyme");
                constraint.VisualUpperLimit = value;
                constraint.UpperLimit = value / MaterialConstraintFactor(constraint.ConstraintType, compositionAmountsHelper, parentFormula, unitConverterComposition, unitConverterNutrient, visualValuesHelper);
                break;

            case "VisualRootMinimum":
                if (materialConstraint.IsEnzymeOnInclusionRate)
                    throw new Exception("Not allowed to set a root minimum when material is this type of enzyme");
                constraint.VisualRootMinimum = value;
                constraint.RootMinimum = value / MaterialConstraintFactor(constraint.ConstraintType, compositionAmountsHelper, parentFormula, unitConverterComposition, unitConverterNutrient, visualValuesHelper);
                break;

            case "VisualRootMaximum":
                factorConstraintAbs = MaterialConstraintFactor(constraint.ConstraintType, compositionAmountsHelper, parentFormula, unitConverterComposition, unitConverterNutrient, visualValuesHelper);
                // Same conversion and enzyme snapping as VisualMaximum, applied to the root bounds
                // instead of the ordinary bounds.
                rootMaximum = value / factorConstraintAbs;
                if (materialConstraint.IsEnzymeOnInclusionRate)
                {
                    rootMaximum = FormulaHelper.NearestEnzymeInclusionStep(materialConstraint, rootMaximum);
                    constraint.RootMinimum = rootMaximum;
                    constraint.VisualRootMinimum = constraint.RootMinimum * factorConstraintAbs;
                }
                constraint.RootMaximum = rootMaximum;
                constraint.VisualRootMaximum = constraint.RootMaximum * factorConstraintAbs;
                break;

            case "Use":
                // Only the use flag changes here; value is ignored for this field.
                materialConstraint.Use = use;
                break;

            case "VisualProductionMinimum":
                if (materialConstraint.IsEnzymeOnInclusionRate)
                    throw new Exception("Not allowed to set a production minimum when material is this type of enzyme");
                // A null value means "fall back": the visual value is then shown from the
                // constraint's own base ProductionMinimum, converted into the unit system.
                materialConstraint.VisualProductionMinimum = value ?? unitConverterComposition.ConvertValueFromBaseToUnitSystem(materialConstraint.ProductionMinimum);
                // The flag records whether the material info now overrides the constraint's own
                // value (true only when a value was given).
                materialConstraint.ProductionMinimumFromMaterialInfo = value != null;
                if (materialInfo is null)
                {
                    // A missing MaterialInfo is created and registered on the parent formula, so
                    // the override is stored per material in the formula.
                    materialInfo = new MaterialInfo(materialTypedId, isConcentrate);
                    parentFormula.MaterialInfos.Add(materialInfo);
                }
                // The material info stores the override in base units, converted from the entered
                // unit-system value.
                materialInfo.ProductionMinimum = unitConverterComposition.ConvertValueFromUnitSystemToBase(value);
                break;

            case "VisualCapacity":
                if (materialConstraint.IsEnzymeOnInclusionRate)
                    throw new Exception("Not allowed to set a production maximum when material is this type of enzyme");
                // Same fallback, flag and MaterialInfo pattern as the production minimum, applied
                // to capacity.
                materialConstraint.VisualCapacity = value ?? unitConverterComposition.ConvertValueFromBaseToUnitSystem(materialConstraint.Capacity);
                materialConstraint.CapacityFromMaterialInfo = value != null;
                if (materialInfo is null)
                {
                    materialInfo = new MaterialInfo(materialTypedId, isConcentrate);
                    parentFormula.MaterialInfos.Add(materialInfo);
                }
                materialInfo.Capacity = unitConverterComposition.ConvertValueFromUnitSystemToBase(value);
                break;

            case "VisualStepValue":
                if (materialConstraint.IsEnzymeOnInclusionRate)
                    throw new Exception("Not allowed to set a step value when material is this type of enzyme");
                // Same fallback, flag and MaterialInfo pattern, applied to the step value.
                materialConstraint.VisualStepValue = value ?? unitConverterComposition.ConvertValueFromBaseToUnitSystem(materialConstraint.StepValue);
                materialConstraint.StepValueFromMaterialInfo = value != null;
                if (materialInfo is null)
                {
                    materialInfo = new MaterialInfo(materialTypedId, isConcentrate);
                    parentFormula.MaterialInfos.Add(materialInfo);
                }
                materialInfo.StepValue = unitConverterComposition.ConvertValueFromUnitSystemToBase(value);
                break;

            default:
                throw new Exception("Unsupported fieldName");
        }
    }

    /// <summary>
    /// Returns the number that base values are multiplied by to get visual values. The composition
    /// helper supplies a raw factor for the constraint type, with the formula passed as both of its
    /// formula arguments. When applyFactor100 is true, as at every call in this file,
    /// ApplyFactor100 adjusts it according to whether the type is an absolute or dry-matter
    /// constraint. A null from ApplyFactor100 becomes 1, so the conversion then leaves values
    /// unchanged.
    /// </summary>
    private static double MaterialConstraintFactor(
        BestmixFormulaMaterialConstraintType constraintType,
        FormulaDataCalculateCompositionAmountsHelper formulaDataCalculateCompositionAmountsHelper,
        Bestmix.Domain.Dtos.Multiblend.FormulaData formula,
        UnitConverterComposition unitConverterComposition,
        UnitConverterNutrient unitConverterNutrient,
        FormulaDataVisualValuesHelper visualValuesHelper,
        bool applyFactor100 = true)
    {
        var factorConstraint = formulaDataCalculateCompositionAmountsHelper.MaterialConstraintFactor(formula, formula, constraintType, unitConverterComposition, unitConverterNutrient);
        if (applyFactor100)
            factorConstraint = visualValuesHelper.ApplyFactor100(formula, factorConstraint, constraintType.IsAbsOrDmConstraint()).GetValueOrDefault(1);
        return factorConstraint;
    }

    /// <summary>
    /// Works out which tab each material view shows, plus whether the position monitor applies
    /// (usePo). Batch projects show only Market in the consumption slot. Other projects take the
    /// first matching case in this order: stock, contract stock, contract, bin allocation, default.
    /// Transfer then overrides the consumption and market slots.
    /// </summary>
    public static TabUsages GetTabUsages(TabUsageOptions options)
    {
        bool usePo;
        // The contract tab depends only on these three options; it is never shown for batch or
        // multi-dimension projects, whatever the cascade below picks.
        var isContract = !options.IsBatchProject && !options.IsMultiDimension && options.ApplyContract;
        var tabUsageContract = isContract ? RecipeMultiblendMaterialTabUsage.Contract : RecipeMultiblendMaterialTabUsage.NotShown;

        // The bin allocation tab is likewise decided up front and independently of the cascade; it
        // requires a non-batch project with ApplyBinAllocation.
        var tabUsageBinAllocation = !options.IsBatchProject && options.ApplyBinAllocation ? RecipeMultiblendMaterialTabUsage.BinAllocation : RecipeMultiblendMaterialTabUsage.NotShown;
        RecipeMultiblendMaterialTabUsage tabUsageConsumption;
        RecipeMultiblendMaterialTabUsage tabUsageMarket;
        RecipeMultiblendMaterialTabUsage tabUsageStock;
        RecipeMultiblendMaterialTabUsage tabUsageContractStock;
        RecipeMultiblendMaterialTabUsage tabUsageOverview;
        RecipeMultiblendMaterialTabUsage tabUsagePositionMonitor;

        if (options.IsBatchProject)
        {
            tabUsageConsumption = RecipeMultiblendMaterialTabUsage.Market;
            tabUsageMarket = RecipeMultiblendMaterialTabUsage.NotShown;
            tabUsageStock = RecipeMultiblendMaterialTabUsage.NotShown;
            tabUsageContractStock = RecipeMultiblendMaterialTabUsage.NotShown;
            tabUsageOverview = RecipeMultiblendMaterialTabUsage.NotShown;
            tabUsagePositionMonitor = RecipeMultiblendMaterialTabUsage.NotShown;
            usePo = false;
        }
        else
        {
            // With stock, every tab is shown, and the contract stock tab still depends on its own
            // option.
            if (options.ApplyStock)
            {
                tabUsageConsumption = RecipeMultiblendMaterialTabUsage.Consumption;
                tabUsageMarket = RecipeMultiblendMaterialTabUsage.Market;
                tabUsageStock = RecipeMultiblendMaterialTabUsage.Stock;

                tabUsageContractStock = options.ApplyContractStock ? RecipeMultiblendMaterialTabUsage.ContractStock : RecipeMultiblendMaterialTabUsage.NotShown;

                tabUsageOverview = RecipeMultiblendMaterialTabUsage.Overview;
                tabUsagePositionMonitor = RecipeMultiblendMaterialTabUsage.PositionMonitor;
                usePo = true;
            }
            else if (options.ApplyContractStock)
            {
                tabUsageConsumption = RecipeMultiblendMaterialTabUsage.Consumption;
                tabUsageMarket = RecipeMultiblendMaterialTabUsage.Market;

                tabUsageStock = options.ApplyStock ? RecipeMultiblendMaterialTabUsage.Stock : RecipeMultiblendMaterialTabUsage.NotShown;
                tabUsageContractStock = RecipeMultiblendMaterialTabUsage.ContractStock;

                tabUsageOverview = RecipeMultiblendMaterialTabUsage.Overview;
                tabUsagePositionMonitor = RecipeMultiblendMaterialTabUsage.PositionMonitor;
                usePo = true;
            }
            else if (isContract)
            {
                tabUsageConsumption = RecipeMultiblendMaterialTabUsage.Consumption;
                tabUsageMarket = RecipeMultiblendMaterialTabUsage.Market;
                tabUsageStock = RecipeMultiblendMaterialTabUsage.NotShown;
                tabUsageContractStock = RecipeMultiblendMaterialTabUsage.NotShown;

                tabUsageOverview = RecipeMultiblendMaterialTabUsage.Overview;
                tabUsagePositionMonitor = RecipeMultiblendMaterialTabUsage.PositionMonitor;
                usePo = true;
            }
            else if (options.ApplyBinAllocation)
            {
                // Bin allocation shows the market view in the consumption slot and no position
                // monitor, but still sets usePo to true, unlike the default branch below.
                tabUsageConsumption = RecipeMultiblendMaterialTabUsage.Market;
                tabUsageMarket = RecipeMultiblendMaterialTabUsage.NotShown;
                tabUsageStock = RecipeMultiblendMaterialTabUsage.NotShown;
                tabUsageContractStock = RecipeMultiblendMaterialTabUsage.NotShown;

                tabUsageOverview = RecipeMultiblendMaterialTabUsage.Overview;
                tabUsagePositionMonitor = RecipeMultiblendMaterialTabUsage.NotShown;
                usePo = true;
            }
            else
            {
                tabUsageConsumption = RecipeMultiblendMaterialTabUsage.Market;
                tabUsageMarket = RecipeMultiblendMaterialTabUsage.NotShown;
                tabUsageStock = RecipeMultiblendMaterialTabUsage.NotShown;
                tabUsageContractStock = RecipeMultiblendMaterialTabUsage.NotShown;

                tabUsageOverview = RecipeMultiblendMaterialTabUsage.Overview;
                tabUsagePositionMonitor = RecipeMultiblendMaterialTabUsage.NotShown;
                usePo = false;
            }

            // Transfer is applied after the cascade, so it restores separate Consumption and
            // Market tabs even in the bin allocation and default cases.
            if (options.ApplyTransfer)
            {
                tabUsageConsumption = RecipeMultiblendMaterialTabUsage.Consumption;
                tabUsageMarket = RecipeMultiblendMaterialTabUsage.Market;
            }
        }

        return new TabUsages(tabUsageConsumption, tabUsageMarket, tabUsageStock, tabUsageContractStock, tabUsageContract, tabUsageBinAllocation, tabUsageOverview, tabUsagePositionMonitor, usePo);
    }

    /// <summary>
    /// Runs the same conversion over all six constraint collections of the entity. The factor is
    /// the display value of one base unit, so each base quantity only needs to be multiplied by it.
    /// </summary>
    public async Task VisualizeAllData()
    {
        var unitConsumptionConverter = await UnitConverterFactory.BuildUnitConsumptionConverter(_businessServices);
        // Converting 1 yields the scale factor; for example, if one base unit shows as 1000, a
        // base consumption of 2 displays as 2000.
        var factorConsumption = unitConsumptionConverter.ConvertValueFromBaseToUnitSystem(1);

        VisualizeConsumptionAndSensitivity(_entity.CalculateSensitivity, factorConsumption, _entity.MaterialMarketConstraints);
        VisualizeConsumptionAndSensitivity(_entity.CalculateSensitivity, factorConsumption, _entity.MaterialMarketTransferConstraints);
        VisualizeConsumptionAndSensitivity(_entity.CalculateSensitivity, factorConsumption, _entity.MaterialStockConstraints);
        VisualizeConsumptionAndSensitivity(_entity.CalculateSensitivity, factorConsumption, _entity.MaterialStockTransferConstraints);
        VisualizeConsumptionAndSensitivity(_entity.CalculateSensitivity, factorConsumption, _entity.ContractMaterialConstraints);
        VisualizeConsumptionAndSensitivity(_entity.CalculateSensitivity, factorConsumption, _entity.MaterialConstraints);
    }

    /// <summary>
    /// Consumption and the cost range are multiplied by the factor, but CostUnit is divided by it
    /// because it is a cost per unit. With a factor of 1000, a CostUnit of 5 becomes 0.005. When
    /// sensitivity is off, all visual cost values are set to null instead of being scaled.
    /// </summary>
    private static void VisualizeConsumptionAndSensitivity<T>(bool calculateSensitivity, double? factorConsumption, IEnumerable<T> materialConstraints) where T : IHasRestrictionSensitivity, IHasConsumption
    {
        foreach (var materialConstraint in materialConstraints)
        {
            materialConstraint.VisualConsumption = materialConstraint.Consumption * factorConsumption;
            materialConstraint.VisualCostFrom = calculateSensitivity ? materialConstraint.CostFrom * factorConsumption : null;
            materialConstraint.VisualCostTill = calculateSensitivity ? materialConstraint.CostTill * factorConsumption : null;
            materialConstraint.VisualCostUnit = calculateSensitivity ? materialConstraint.CostUnit / factorConsumption : null;
            // Doing some magic here: apperently not all derived classes support pricing, so first check if we can
            var lowerUpperPrice = materialConstraint as IHasLowerUpperPrice;
            // Lower and upper prices are set without applying the consumption factor, and they are
            // cleared to null when sensitivity is off.
            if (lowerUpperPrice is not null)
            {
                lowerUpperPrice.VisualLowerPrice = calculateSensitivity ? lowerUpperPrice.LowerPrice : null;
                lowerUpperPrice.VisualUpperPrice = calculateSensitivity ? lowerUpperPrice.UpperPrice : null;
            }
        }
    }

    /// <summary>
    /// Only "Agreement" and "Option" are mapped; any other name, null included, throws
    /// NotImplementedException with the name in its message.
    /// </summary>
    public static MultiblendGlobalConstraintType GetGlobalConstraintTypeForContractSubTypeName(string subTypeName)
    {
        return subTypeName switch
        {
            "Agreement" => MultiblendGlobalConstraintType.ContractAgreement,
            "Option" => MultiblendGlobalConstraintType.ContractOption,
            _ => throw new NotImplementedException(string.Concat("BestmixContractSubType ", subTypeName))
        };
    }
}
