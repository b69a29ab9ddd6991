/*
 * Applies one edited visual constraint value (minimum, maximum, target, lower or upper limit) to
 * the nutrient constraints of several recipes in a multiblend batch, and returns the touched
 * constraints as update rows. The argument's JSON gives the per-recipe/nutrient overrides and, per
 * recipe, the formula data whose constraint objects are changed in place. For each one the visual
 * value is stored as given and turned into a base-unit value through a unit factor and an
 * end-product divisor. A framework constraint can then restore min/max or limits. Change flags are
 * set by restore mode before the rows are serialized back as JSON.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Nutrients;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

/// <summary>
/// The attribute binds this executor to the shared function of the same name; all work happens in
/// Execute.
/// </summary>
[ExecutesSharedFunction(nameof(SharedFunction.RecipeMultiblendBatchProcessingSetNutrientConstraintRows))]
public class RecipeMultiblendBatchProcessingSetNutrientConstraintRows : BestmixSharedFunctionExecutor<Configuration>
{
    /// <summary>
    /// Walks distinct recipes in the outer loop and every nutrient typed id from the whole override
    /// list in the inner loop, so a nutrient listed for one recipe is also tried on the others and
    /// skipped where that recipe has no formula data for it.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");

        var passedInArg = args.Json.FromJson<MultiblendSetConstraintValueChangeNutrientConstraintBatchProcessingArg>();
        Ensure.That(passedInArg != null, $"SharedFunction {SharedFunction.RecipeMultiblendBatchProcessingSetNutrientConstraintRows} requires MultiblendSetConstraintValueChangeNutrientConstraintBatchProcessingArg");

        var recipeNutrientsWithFrameworkValueOverwritten = passedInArg.RecipeNutrientsWithFrameworkValueOverwritten;
        // The HashSet drops repeated nutrient typed ids across recipes, and Distinct keeps each
        // recipe once, so no constraint is processed twice per recipe.
        var nutrientTypedIds = recipeNutrientsWithFrameworkValueOverwritten.Select(x => x.NutrientTypedId).ToHashSet();
        var currentRecipeIds = recipeNutrientsWithFrameworkValueOverwritten.Select(x => x.RecipeId).Distinct().ToList();

        var fieldName = passedInArg.FieldName;
        var showValuesOnEndProduct = passedInArg.ShowValuesOnEndProduct;
        var formulaDataFieldsPerRecipe = passedInArg.FormulaDataFieldsByRecipeId;

        var applSettings = new ApplicationSettings(BusinessServices.Context);
        var editedConstraints = new FormulaCalculateVisualNutrientConstraintsHelper(new BestmixSharedBusinessServices(BusinessServices));
        var resultBatchProcessingChangeNutrientConstraintsRows = new List<BatchProcessingChangeNutrientConstraintsRow>();
        // The restore mode comes from the edited field name and decides both the framework restore
        // block and which overwritten flag is set further down.
        var restoreMode = fieldName.DetermineRestoreMode();
        // Converters are built once, awaited, and reused for every recipe and nutrient.
        var unitConverters = await UnitConverterFactory.BuildUnitNutrientConverter(BusinessServices);

        foreach (var recipeId in currentRecipeIds)
        {
            // Each recipe id must have an entry in the per-recipe formula data;
            // recipeIdForCalculations taken from that entry, not recipeId, is what goes into the
            // output rows.
            var (recipeIdForCalculations,
                 hasPremix,
                 hasPremixInUseId,
                 keepFormulaValueForRecipe,
                 hasTestMaterial,
                 formulaValuesPerNutrientCollection) = formulaDataFieldsPerRecipe[recipeId];

            foreach (var nutrientTypedId in nutrientTypedIds)
            {
                var formulaValuesForNutrient = formulaValuesPerNutrientCollection.FirstOrDefault(x => x.NutrientTypedId == nutrientTypedId);
                if (formulaValuesForNutrient != null)
                {
                    // A matching per-recipe/nutrient entry supplies the value and framework
                    // constraint. When there is no entry, or its field is null, the batch-wide
                    // NewValue or FrameworkNutrientConstraint from the argument is used instead.
                    var overwrittenConstraintSystemValue = recipeNutrientsWithFrameworkValueOverwritten.FirstOrDefault(x => x.RecipeId == recipeId && x.NutrientTypedId == nutrientTypedId)?.NewValue ?? passedInArg.NewValue;
                    var frameworkConstraint = recipeNutrientsWithFrameworkValueOverwritten.FirstOrDefault(x => x.RecipeId == recipeId && x.NutrientTypedId == nutrientTypedId)?.FrameworkNutrientConstraint ?? passedInArg.FrameworkNutrientConstraint;

                    // Convert to base unit
                    var constraintType = nutrientTypedId.ConstraintTypeName;
                    // Converting the value 1 gives the base-unit size of one display unit, which
                    // serves as a multiplier. If the converter returns 10, a visual value of 2.5
                    // is stored as 25 before the end-product divisor.
                    double? frameworkValueInBaseUnit = null;

                    // The type name is matched against both the enum name and a literal string.
                    // Only the absolute branch and the fallback weight branch pass
                    // hasTestMaterial; on-reference and on-volume pass false.
                    if (constraintType == Bestmix.Domain.NorrorelEnums.BestmixFormulaNutrientValueType.Absolute.Name || constraintType == "ValueAbsolute")
                    {
                        frameworkValueInBaseUnit = unitConverters.ConvertValueFromUnitSystemAbsoluteToBase(1, nutrientTypedId.NutrientId, hasTestMaterial);
                    }
                    else if (constraintType == Bestmix.Domain.NorrorelEnums.BestmixFormulaNutrientValueType.OnRef.Name || constraintType == "ValueOnReferenceNutrient")
                    {
                        frameworkValueInBaseUnit = unitConverters.ConvertValueFromUnitSystemWeightBaseToBase(1, nutrientTypedId.NutrientId, false);
                    }
                    else if (constraintType == Bestmix.Domain.NorrorelEnums.BestmixFormulaNutrientValueType.OnVolume.Name || constraintType == "ValueOnVolume")
                    {
                        frameworkValueInBaseUnit = unitConverters.ConvertValueFromUnitSystemVolumeBaseToBase(1, nutrientTypedId.NutrientId, false);
                    }
                    else
                    {
                        frameworkValueInBaseUnit = unitConverters.ConvertValueFromUnitSystemWeightBaseToBase(1, nutrientTypedId.NutrientId, hasTestMaterial);
                    }

                    var shouldApplyOnRefOptions = editedConstraints.ShouldApplyHasPremixOptionOnRef(hasPremix, hasPremixInUseId);
                    var shouldApplyFactorOnPremixOrOnEndProduct = editedConstraints.ShouldApplyFactorOnPremixOrOnEndProduct(formulaValuesForNutrient.NutrientId, formulaValuesForNutrient.ConstraintTypeName, shouldApplyOnRefOptions);
                    // The divisor stays 1 unless end-product display is on and the helper says the
                    // factor applies. Then keepFormulaValueForRecipe is used, with 1 if it is
                    // null. For example, visual 5, factor 10 and divisor 2 store a base value of
                    // 25.
                    var applyOnProduct = showValuesOnEndProduct && shouldApplyFactorOnPremixOrOnEndProduct ? keepFormulaValueForRecipe.GetValueOrDefault(1) : 1;

                    // The field name picks which visual/base pair is written; any other name goes
                    // to RequireCondition(false, ...).
                    switch (fieldName)
                    {
                        case nameof(Bestmix.Domain.Blobs.NutrientConstraint.VisualMinimum):
                            formulaValuesForNutrient.VisualMinimum = overwrittenConstraintSystemValue;
                            formulaValuesForNutrient.Minimum = (overwrittenConstraintSystemValue * frameworkValueInBaseUnit) / applyOnProduct;
                            break;

                        case nameof(Bestmix.Domain.Blobs.NutrientConstraint.VisualMaximum):
                            formulaValuesForNutrient.VisualMaximum = overwrittenConstraintSystemValue;
                            formulaValuesForNutrient.Maximum = (frameworkValueInBaseUnit * overwrittenConstraintSystemValue) / applyOnProduct;

                            break;

                        case nameof(Bestmix.Domain.Blobs.NutrientConstraint.VisualTarget):
                            formulaValuesForNutrient.VisualTarget = overwrittenConstraintSystemValue;
                            formulaValuesForNutrient.Target = (overwrittenConstraintSystemValue * frameworkValueInBaseUnit) / applyOnProduct;
                            break;

                        case nameof(Bestmix.Domain.Blobs.NutrientConstraint.VisualLowerLimit):
                            formulaValuesForNutrient.VisualLowerLimit = overwrittenConstraintSystemValue;
                            formulaValuesForNutrient.LowerLimit = (frameworkValueInBaseUnit * overwrittenConstraintSystemValue) / applyOnProduct;

                            break;

                        case nameof(Bestmix.Domain.Blobs.NutrientConstraint.VisualUpperLimit):
                            formulaValuesForNutrient.VisualUpperLimit = overwrittenConstraintSystemValue;
                            formulaValuesForNutrient.UpperLimit = (overwrittenConstraintSystemValue * frameworkValueInBaseUnit) / applyOnProduct;

                            break;

                        default:
                            RequireCondition(false, "Unsupported fieldName");
                            break;
                    }

                    // With a framework constraint, the base values of the restore-mode group are
                    // replaced by the framework's, even if the switch above just set them. The
                    // visual values are then recomputed backwards as base / factor * divisor. For
                    // example, framework minimum 25, factor 10 and divisor 2 give a visual minimum
                    // of 5.
                    if (frameworkConstraint != null)
                    {
                        if (restoreMode == FormulaPushPullRestoreMode.MinMax)
                        {
                            formulaValuesForNutrient.Minimum = frameworkConstraint.Minimum;
                            formulaValuesForNutrient.Maximum = frameworkConstraint.Maximum;
                            // Get VisualValue from framework
                            // OPTIMHUB-5495
                            formulaValuesForNutrient.VisualMinimum = (frameworkConstraint.Minimum / frameworkValueInBaseUnit) * applyOnProduct;
                            formulaValuesForNutrient.VisualMaximum = (frameworkConstraint.Maximum / frameworkValueInBaseUnit) * applyOnProduct;
                        }
                        else if (restoreMode == FormulaPushPullRestoreMode.Limits)
                        {
                            // this option "limits" is always overwritted when denormalize on buildlist
                            formulaValuesForNutrient.LowerLimit = frameworkConstraint.LowerLimit;
                            formulaValuesForNutrient.UpperLimit = frameworkConstraint.UpperLimit;

                            // Get VisualValue from framework
                            // OPTIMHUB-5495
                            formulaValuesForNutrient.VisualLowerLimit = (frameworkConstraint.LowerLimit / frameworkValueInBaseUnit) * applyOnProduct;
                            formulaValuesForNutrient.VisualUpperLimit = (frameworkConstraint.UpperLimit / frameworkValueInBaseUnit) * applyOnProduct;
                        }
                    }

                    // SingleOrDefault throws if the list holds more than one entry for the same
                    // recipe and nutrient, while the lookups above simply take the first one. A
                    // missing entry or a null flag counts as false.
                    var isFrameworkValueOverwritten = recipeNutrientsWithFrameworkValueOverwritten.SingleOrDefault(x => x.RecipeId == recipeId && x.NutrientTypedId == nutrientTypedId)?.IsFrameworkValueOverwritten == true;
                    // The flag goes only on the side matching the restore mode; a mode outside the
                    // three handled ones throws.
                    switch (restoreMode)
                    {
                        case FormulaPushPullRestoreMode.None:
                            // there is no framework value overwritten for this case
                            break;
                        case FormulaPushPullRestoreMode.Limits:
                            formulaValuesForNutrient.IsLimitsFrameworkValueOverwritten = isFrameworkValueOverwritten;
                            break;
                        case FormulaPushPullRestoreMode.MinMax:
                            formulaValuesForNutrient.IsMinMaxFrameworkValueOverwritten = isFrameworkValueOverwritten;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("This FormulaPushPullRestoreMode is not supported is this context");
                    }
                }
            }

            // One row is emitted for each constraint of this recipe whose typed id is in the set,
            // carrying the constraint object that was just changed in place.
            foreach (var dr in formulaValuesPerNutrientCollection.Where(x => nutrientTypedIds.Contains(x.NutrientTypedId)))
            {
                var batchProcessingChangeNutrientConstraintsRow = new BatchProcessingChangeNutrientConstraintsRow
                {
                    ChangeNutrientConstraintResultName = BestmixChangeCompositionResult.Update.Name,
                    RecipeId = recipeIdForCalculations,
                    NutrientId = dr.NutrientId,
                    UnitSystemId = WorkingDataSet.UnitSystemId,
                    ConstraintTypeName = dr.ConstraintTypeName,
                    UseVersions = applSettings.UseRecipeVersions,
                    NutrientConstraint = dr
                };
                // The result name was just set to Update, so this comparison always marks the row
                // as changed.
                batchProcessingChangeNutrientConstraintsRow.IsRowChanged = batchProcessingChangeNutrientConstraintsRow.ChangeNutrientConstraintResultName == BestmixChangeCompositionResult.Update.Name;

                resultBatchProcessingChangeNutrientConstraintsRows.Add(batchProcessingChangeNutrientConstraintsRow);
            }
        }

        // All rows from all recipes are returned in one list, serialized into the response
        // argument.
        return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(resultBatchProcessingChangeNutrientConstraintsRows));
    }
}
