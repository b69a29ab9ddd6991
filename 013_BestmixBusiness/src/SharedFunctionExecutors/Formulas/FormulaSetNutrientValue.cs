/*
 * Sets one field of nutrient constraints on a formula, for a batch of nutrients, and carries each
 * change to related formulas. Execute builds one analysis calculator and hands each value argument
 * to the private Execute. That method walks the formula, its related formulas and, when requested,
 * its clones. For each related formula it converts the new display value to a stored value, finds
 * or creates the matching constraint in the chosen analysis set, writes the field or restores a
 * bound pair from a framework constraint, and marks the formula's optimization invalid.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Bestmix.Business.Calculation;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using System.Linq;
using Norrorel.Framework.Core;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("FormulaSetNutrientValue", false)]
public class FormulaSetNutrientValue : BestmixSharedFunctionExecutor<Formula>
{
    /// <summary>
    /// The calculator is built from Entity once and reused for every value argument and every
    /// related formula.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var calculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(Entity, BusinessServices);
        var paramIn = args.Json.FromJson<FormulaSetNutrientValueArg>();

        // Value arguments are applied in order, each across all related formulas, so a later
        // argument for the same nutrient overwrites an earlier one.
        foreach (var valueArg in paramIn.ValueArgs)
        {
            Execute(calculator, paramIn, valueArg);
        }

        return FunctionResponse.Ok();
    }

    /// <summary>
    /// Handles one nutrient value. The field name, analysis set and clone flag come from the shared
    /// argument, while nutrient, constraint type, new value and framework data come from the value
    /// argument. The local functions below capture this nutrient, constraint type and calculator.
    /// </summary>
    private void Execute(AnalysisCalculator calculator, FormulaSetNutrientValueArg formulaSetNutrientValueArg, 
        FormulaSetNutrientValueArg.ValueArg valueArg)
    {
        var bestmixAnalysisSetName = formulaSetNutrientValueArg.BestmixAnalysisSetName;
        var nutrientId = valueArg.NutrientId;
        var fieldName = formulaSetNutrientValueArg.FieldName;
        var processClones = formulaSetNutrientValueArg.UpdateClones;
        var modifyUsingParentDataId = Entity.GetTypedId();
        var constraintTypeName = valueArg.ConstraintTypeName;
        // These are declared outside the loop and recomputed for each related formula unless the
        // field is Use, where they stay null.
        double? visualValue = null, convertedValue = null;
        var newUse = false;
        var frameworkNutrientConstraint = valueArg.FrameworkNutrientConstraint;
        var isFrameworkValueOverwritten = valueArg.IsFrameworkValueOverwritten;
        // Clones are requested only when UpdateClones is set, and includeMySelf asks for the
        // formula itself as well.
        var relatedItems = CreateRelatedFormulasHelper.Create(BusinessServices).DetermineRelatedFormulas(Entity, modifyUsingParentDataId, isConcentrate: false, includeMySelf: true, includeClones: processClones);
        var formulaHelper = new FormulaHelper(this.BusinessServices);
        var calculateVisualNutrientConstraintsHelper = new FormulaCalculateVisualNutrientConstraintsHelper(BusinessServices);
        foreach (var relatedItem in relatedItems)
        {
            modifyUsingParentDataId = relatedItem.Item1;
            // The null-forgiving lookup assumes each related id resolves to Entity or one of its
            // sub-formulas.
            var relatedEntity = Entity.GetSelfOrSubFormula(modifyUsingParentDataId)!;

            if (fieldName == "Use")
            {
                // NewValue must be a boxed bool here; null or another type fails the cast.
                newUse = (bool)valueArg.NewValue!;
            }
            else
            {
                visualValue = valueArg.NewValue == null ? null : Convert.ToDouble(valueArg.NewValue);
                convertedValue = calculator.ConvertDisplayValueToValue(visualValue, nutrientId, constraintTypeName);
                // Whether the inclusion-rate factor applies depends on the formula's reference
                // nutrient and on this nutrient and constraint type.
                var shouldApplyHasPremixOptionOnRef = calculateVisualNutrientConstraintsHelper.ShouldApplyHasPremixOptionOnRef(relatedEntity.HasValidReferenceNutrientAndValue, relatedEntity.ReferenceNutrientId);
                var shouldApplyFactorOnPremixOrOnEndProduct = calculateVisualNutrientConstraintsHelper
                    .ShouldApplyFactorOnPremixOrOnEndProduct(nutrientId, constraintTypeName, shouldApplyHasPremixOptionOnRef);
                var relatedHasInclusionRate = relatedEntity as IHasPremixOption;
                // For a formula whose analysis is calculated on the end product, the stored value
                // is divided by its inclusion rate when the helper says the factor applies. For
                // example, 2 with an inclusion rate of 0.04 becomes 50, while the visual value
                // stays as entered.
                if (relatedHasInclusionRate?.CalculateAnalysisOnEndProduct == true && shouldApplyFactorOnPremixOrOnEndProduct)
                {
                    convertedValue = convertedValue / relatedHasInclusionRate.InclusionRate;
                }
            }

            // Any set name other than Basis or Concentrate selects NutrientConstraints.
            var nutrientConstraints =
                bestmixAnalysisSetName == BestmixAnalysisSet.Basis.Name ? relatedEntity.BasisNutrientConstraints :
                bestmixAnalysisSetName == BestmixAnalysisSet.Concentrate.Name ? relatedEntity.ConcentrateNutrientConstraints : relatedEntity.NutrientConstraints;
            var nutrientConstraint = nutrientConstraints.FirstOrDefault(x =>
                x.NutrientId == nutrientId && x.ConstraintTypeName == constraintTypeName);
            // A new constraint is added with Use set before the field is written, so it exists
            // even if the field name is then rejected by the default case.
            if (nutrientConstraint == null)
            {
                // A null value with no existing constraint creates nothing for this related
                // formula; the remaining related formulas are still handled.
                if(valueArg.NewValue is null) continue;
                var systemValues = BusinessServices.ApplicationSettings;
                var systemNutrientDryMatterId = systemValues.SystemNutrientDryMatterId;
                // SubOptimal is false only for the dry matter nutrient on a Ration whose settings
                // disallow suboptimal dry matter.
                var suboptimalDMForRation = relatedEntity is Ration ? systemValues.RationAllowSuboptimalDM : true;
                nutrientConstraint = new NutrientConstraint
                {
                    NutrientId = nutrientId,
                    ConstraintTypeName = constraintTypeName,
                    Use = true,
                    SubOptimal = (nutrientId != systemNutrientDryMatterId) || suboptimalDMForRation
                };
                nutrientConstraints.Add(nutrientConstraint);
            }
            switch (fieldName)
            {
                // With a framework constraint, the whole minimum/maximum pair is copied from it
                // and the sent value is not used. Otherwise the visual and stored minimum are set
                // and the equation-derived minimum is cleared. The overwritten flag is written in
                // both branches.
                case "VisualMinimum":
                    if (frameworkNutrientConstraint is not null)
                        RestoreFromFramework(frameworkNutrientConstraint, nutrientConstraint, FormulaPushPullRestoreMode.Minimum);
                    else
                    {
                        nutrientConstraint.VisualMinimum = visualValue;
                        nutrientConstraint.Minimum = convertedValue;
                        nutrientConstraint.MinimumFromEquation = null;
                    }
                    UpdateFrameworkOverwrittenFlag(nutrientConstraint, isFrameworkValueOverwritten, FormulaPushPullRestoreMode.Minimum);
                    break;
                // The maximum shares the Minimum mode, which restores both minimum and maximum and
                // sets the min/max overwritten flag.
                case "VisualMaximum":
                    if (frameworkNutrientConstraint is not null)
                        RestoreFromFramework(frameworkNutrientConstraint, nutrientConstraint, FormulaPushPullRestoreMode.Minimum);
                    else
                    {
                        nutrientConstraint.VisualMaximum = visualValue;
                        nutrientConstraint.Maximum = convertedValue;
                        nutrientConstraint.MaximumFromEquation = null;
                    }
                    UpdateFrameworkOverwrittenFlag(nutrientConstraint, isFrameworkValueOverwritten, FormulaPushPullRestoreMode.Minimum);
                    break;
                // Root bounds take the value directly, with no framework restore, equation field
                // or overwritten flag.
                case "VisualRootMinimum":
                    nutrientConstraint.VisualRootMinimum = visualValue;
                    nutrientConstraint.RootMinimum = convertedValue;
                    break;
                case "VisualRootMaximum":
                    nutrientConstraint.VisualRootMaximum = visualValue;
                    nutrientConstraint.RootMaximum = convertedValue;
                    break;
                // The target has no framework restore or overwritten flag, but its
                // equation-derived value is still cleared.
                case "VisualTarget":
                    nutrientConstraint.VisualTarget = visualValue;
                    nutrientConstraint.Target = convertedValue;
                    nutrientConstraint.TargetFromEquation = null;
                    break;
                // Lower and upper limits use the Bound mode, which restores both limits and sets
                // the limits overwritten flag.
                case "VisualLowerLimit":
                    if (frameworkNutrientConstraint is not null)
                        RestoreFromFramework(frameworkNutrientConstraint, nutrientConstraint, FormulaPushPullRestoreMode.Bound);
                    else
                    {
                        nutrientConstraint.VisualLowerLimit = visualValue;
                        nutrientConstraint.LowerLimit = convertedValue;
                        nutrientConstraint.LowerLimitFromEquation = null;
                    }
                    UpdateFrameworkOverwrittenFlag(nutrientConstraint, isFrameworkValueOverwritten, FormulaPushPullRestoreMode.Bound);
                    break;
                case "VisualUpperLimit":
                    if (frameworkNutrientConstraint is not null)
                        RestoreFromFramework(frameworkNutrientConstraint, nutrientConstraint, FormulaPushPullRestoreMode.Bound);
                    else
                    {
                        nutrientConstraint.VisualUpperLimit = visualValue;
                        nutrientConstraint.UpperLimit = convertedValue;
                        nutrientConstraint.UpperLimitFromEquation = null;
                    }
                    UpdateFrameworkOverwrittenFlag(nutrientConstraint, isFrameworkValueOverwritten, FormulaPushPullRestoreMode.Bound);
                    break;
                // Only the Use flag changes; stored bounds are kept.
                case "Use":
                    nutrientConstraint.Use = newUse;
                    break;
                // Guaranteed bounds follow the same pattern with the Guaranteed mode.
                case "VisualMinimumGuaranteed":
                    if (frameworkNutrientConstraint is not null)
                        RestoreFromFramework(frameworkNutrientConstraint, nutrientConstraint, FormulaPushPullRestoreMode.Guaranteed);
                    else
                    {
                        nutrientConstraint.VisualMinimumGuaranteed = visualValue;
                        nutrientConstraint.MinimumGuaranteed = convertedValue;
                        nutrientConstraint.MinimumGuaranteedFromEquation = null;
                    }
                    UpdateFrameworkOverwrittenFlag(nutrientConstraint, isFrameworkValueOverwritten, FormulaPushPullRestoreMode.Guaranteed);
                    break;
                case "VisualMaximumGuaranteed":
                    if (frameworkNutrientConstraint is not null)
                        RestoreFromFramework(frameworkNutrientConstraint, nutrientConstraint, FormulaPushPullRestoreMode.Guaranteed);
                    else
                    {
                        nutrientConstraint.VisualMaximumGuaranteed = visualValue;
                        nutrientConstraint.MaximumGuaranteed = convertedValue;
                        nutrientConstraint.MaximumGuaranteedFromEquation = null;
                    }
                    UpdateFrameworkOverwrittenFlag(nutrientConstraint, isFrameworkValueOverwritten, FormulaPushPullRestoreMode.Guaranteed);
                    break;
                default:
                    // Unknown field names are passed to RequireCondition as a false condition.
                    RequireCondition(false, "Unsupported fieldName");
                    break;
            }
            // This runs for every related formula that reaches the switch, including when only Use
            // changed.
            formulaHelper.SetOptimizationInvalid(relatedEntity, null);
        }

        // Copies both stored bounds of the chosen pair from the framework constraint and derives
        // their visual values through the calculator for the current nutrient and constraint type.
        // It also clears both equation fields. Unlike a typed value, no inclusion-rate division is
        // applied to the stored bounds.
        void RestoreFromFramework(NutrientConstraint frameworkNutrientConstraint, NutrientConstraint nutrientConstraint, FormulaPushPullRestoreMode restoreMode)
        {
            switch (restoreMode)
            {
                case FormulaPushPullRestoreMode.Minimum:
                    nutrientConstraint.VisualMinimum = calculator.ConvertValueToDisplayValue(frameworkNutrientConstraint.Minimum, nutrientId, constraintTypeName);
                    nutrientConstraint.Minimum = frameworkNutrientConstraint.Minimum;
                    nutrientConstraint.MinimumFromEquation = null;
                    nutrientConstraint.VisualMaximum = calculator.ConvertValueToDisplayValue(frameworkNutrientConstraint.Maximum, nutrientId, constraintTypeName);
                    nutrientConstraint.Maximum = frameworkNutrientConstraint.Maximum;
                    nutrientConstraint.MaximumFromEquation = null;
                    break;
                case FormulaPushPullRestoreMode.Bound:
                    nutrientConstraint.VisualLowerLimit = calculator.ConvertValueToDisplayValue(frameworkNutrientConstraint.LowerLimit, nutrientId, constraintTypeName);
                    nutrientConstraint.LowerLimit = frameworkNutrientConstraint.LowerLimit;
                    nutrientConstraint.LowerLimitFromEquation = null;
                    nutrientConstraint.VisualUpperLimit = calculator.ConvertValueToDisplayValue(frameworkNutrientConstraint.UpperLimit, nutrientId, constraintTypeName);
                    nutrientConstraint.UpperLimit = frameworkNutrientConstraint.UpperLimit;
                    nutrientConstraint.UpperLimitFromEquation = null;
                    break;
                case FormulaPushPullRestoreMode.Guaranteed:
                    nutrientConstraint.VisualMinimumGuaranteed = calculator.ConvertValueToDisplayValue(frameworkNutrientConstraint.MinimumGuaranteed, nutrientId, constraintTypeName);
                    nutrientConstraint.MinimumGuaranteed = frameworkNutrientConstraint.MinimumGuaranteed;
                    nutrientConstraint.MinimumGuaranteedFromEquation = null;       
                    nutrientConstraint.VisualMaximumGuaranteed = calculator.ConvertValueToDisplayValue(frameworkNutrientConstraint.MaximumGuaranteed, nutrientId, constraintTypeName);
                    nutrientConstraint.MaximumGuaranteed = frameworkNutrientConstraint.MaximumGuaranteed;
                    nutrientConstraint.MaximumGuaranteedFromEquation = null;
                    break;
            }
        }

        // Maps each restore mode to its own overwritten flag; any other mode throws
        // ArgumentOutOfRangeException.
        void UpdateFrameworkOverwrittenFlag(NutrientConstraint nutrientConstraint, bool isFrameworkValueOverwritten, FormulaPushPullRestoreMode restoreMode)
        {
            switch (restoreMode)
            {
                case FormulaPushPullRestoreMode.Bound:
                    nutrientConstraint.IsLimitsFrameworkValueOverwritten = isFrameworkValueOverwritten;
                    break;
                case FormulaPushPullRestoreMode.Minimum:
                    nutrientConstraint.IsMinMaxFrameworkValueOverwritten = isFrameworkValueOverwritten;
                    break;
                case FormulaPushPullRestoreMode.Guaranteed:
                    nutrientConstraint.IsMinMaxGuaranteedFrameworkValueOverwritten = isFrameworkValueOverwritten;
                    break;
                default: throw new ArgumentOutOfRangeException($"This {nameof(FormulaPushPullRestoreMode)} is not supported is this context");
            }
        }
    }
}
