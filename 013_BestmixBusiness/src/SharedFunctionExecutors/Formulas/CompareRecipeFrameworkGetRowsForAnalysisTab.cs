/*
 * Builds the rows of the analysis tab in the compare-recipe dialog: one row per nutrient and
 * constraint type of the original recipe, showing its analysis, supply and product values, its own
 * constraint, and the framework constraints that its push/pull commands point to. Execute checks
 * that it runs client side and receives the shared state as the pass-through object.
 * GetNutrientsWithConstraintTypes then picks the nutrient/type pairs, and BuildFormulaAnalysisRows
 * joins them to the recipe's analysis values and constraints. GetFrameworkData adds framework data
 * and may split a row in two. SetVisualValues fills the display fields of the source and framework
 * constraints through the analysis calculator.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.Formulas.PushPull;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Extensions;


namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("CompareRecipeFrameworkGetRowsForAnalysisTab")]
public class CompareRecipeFrameworkGetRowsForAnalysisTab : BestmixSharedFunctionExecutor<Formula>
{
    /// <summary>
    /// Both Ensure checks run before anything else, so a server-side call or a missing shared state
    /// fails early with a message. The cast below still requires the pass-through object to be a
    /// CompareRecipeSharedState. A working data set without a unit system gives unit system 0 for
    /// the placeholder analysis values. The calculator is built from Entity as IHasAnalysis, so an
    /// entity without that interface passes null to the factory.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(CompareRecipeSharedState)} needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(CompareRecipeFrameworkGetRowsForAnalysisTab)} requires {nameof(CompareRecipeSharedState)}");

        var sharedState = (CompareRecipeSharedState)args.PassThroughObject;
        var compareAnalysisRows = new CompareRecipeFrameworkAnalysisRowCollection();
        var workingDataSet = new WorkingDataSet(BusinessServices.Context);
        var unitSystemId = workingDataSet.UnitSystemId ?? 0;
        var pushPullCacheHelper = new FormulaPushPullFrameworkCacheHelper(BusinessServices);
        var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(Entity as IHasAnalysis, BusinessServices);
        var nutrientsWithConstraintTypes = GetNutrientsWithConstraintTypes(sharedState);
        await BuildFormulaAnalysisRows(compareAnalysisRows, sharedState, nutrientsWithConstraintTypes, unitSystemId, pushPullCacheHelper, analysisCalculator);

        return FunctionResponse.Ok(compareAnalysisRows);
    }

    /// <summary>
    /// Turns each selected nutrient/type pair into one or two rows, appended to compareAnalysisRows
    /// in the order of nutrientsWithConstraintTypes.
    /// </summary>
    private async Task BuildFormulaAnalysisRows(CompareRecipeFrameworkAnalysisRowCollection compareAnalysisRows, CompareRecipeSharedState sharedState, List<(int nutrientId, string constraintType)> nutrientsWithConstraintTypes, int unitSystemId, FormulaPushPullFrameworkCacheHelper pushPullCacheHelper, AnalysisCalculator analysisCalculator)
    {
        // Two left joins. Analysis values match on nutrient id alone, so a nutrient with two
        // analysis values yields two rows. Constraints match on the tuple (nutrient id, type name)
        // by value equality, so a constraint counts only when both parts match. A missing side
        // becomes a placeholder: an empty AnalysisValue carrying the nutrient id and unit system,
        // or an empty NutrientConstraint carrying the nutrient id and type name. The query is
        // deferred and runs when the foreach below enumerates it.
        var analysisRowQuery =
            from nutrientWithConstraintType in nutrientsWithConstraintTypes
            join analysisValue in sharedState.OriginalRecipe.Analysis
                on nutrientWithConstraintType.nutrientId equals analysisValue.NutrientId into leftJoined1
            from analysisValue in leftJoined1.DefaultIfEmpty()
            join nutrientConstraint in sharedState.OriginalRecipe.FormulaNutrientConstraints
                on nutrientWithConstraintType
                equals (nutrientConstraint.NutrientId, nutrientConstraint.ConstraintTypeName) into leftJoined2
            from nutrientConstraint in leftJoined2.DefaultIfEmpty()
            select
            (
                analysisValue ?? new AnalysisValue() {NutrientId = nutrientWithConstraintType.nutrientId, UnitSystemId = unitSystemId},
                nutrientConstraint ?? new NutrientConstraint() { NutrientId = nutrientWithConstraintType.nutrientId, ConstraintTypeName = nutrientWithConstraintType.constraintType },
                nutrientWithConstraintType
            );

        // Product analysis is indexed by nutrient id, so its nutrient ids must be unique or
        // ToDictionary throws. Missing product data or product analysis gives an empty dictionary
        // instead of null.
        var productAnalysisDic = sharedState.OriginalRecipe.FormulaRelatedData.ProductData?.ProductAnalysis?.ToDictionary(x => x.NutrientId) ?? new Dictionary<int, ProductAnalysisValue>();
        foreach (var (analysisValue, nutrientConstraint, _) in analysisRowQuery)
        {
            var analysisRow = new CompareRecipeFrameworkAnalysisRow(analysisValue.Nutrient, nutrientConstraint.ConstraintType);

            // Decimals and unit depend on the constraint type as well as the value, so the same
            // nutrient can show different units on different rows.
            var numberOfDecimals = AnalysisDisplayValueHelper.NumberOfDecimals(analysisValue, nutrientConstraint.ConstraintType);
            var unitDescription = AnalysisDisplayValueHelper.Unit(analysisValue, nutrientConstraint.ConstraintType).DescriptionOrNoDescription;
            analysisRow.SetSourceNutrientConstraint(nutrientConstraint, numberOfDecimals, unitDescription);

            var analysisDisplayValues = GetAnalysisDisplayValues(analysisValue, nutrientConstraint.ConstraintType, sharedState.OriginalRecipe, productAnalysisDic);
            analysisRow.SetSourceValues(analysisDisplayValues.DisplayValueOnType, analysisDisplayValues.DisplaySupplyValueOnType, analysisDisplayValues.ProductDisplayValue);

            // The constraint is the recipe's own object unless it is a placeholder. Its visual
            // fields are therefore overwritten on the original recipe in the shared state, not on
            // a copy.
            SetVisualValues(nutrientConstraint, analysisCalculator);
            var (nutrientConstraintDataRow, originalAnalysisDataRow) = await GetFrameworkData(analysisRow, nutrientConstraint, pushPullCacheHelper, analysisCalculator);
            compareAnalysisRows.Add(nutrientConstraintDataRow);
            // A second row comes back only when min/max and limits come from different framework
            // formulas. It is added directly after the first row.
            if (originalAnalysisDataRow != null)
            {
                compareAnalysisRows.Add(originalAnalysisDataRow);
            }
        }
    }

    /// <summary>
    /// Chooses how framework constraints attach to the row by comparing the framework formulas of
    /// the min/max and limits commands. Both framework constraints are fetched in every case, but a
    /// command is looked up only when its id has a value. Example: MinMaxCommandId 5 and
    /// LimitsCommandId 7 both pointing to framework formula 12 give one row carrying both. If they
    /// point to 12 and 15, two rows come back.
    /// </summary>
    private async Task<(CompareRecipeFrameworkAnalysisRow nutrientConstraintRow, CompareRecipeFrameworkAnalysisRow originalAnalysisRow)> GetFrameworkData(CompareRecipeFrameworkAnalysisRow analysisRow, NutrientConstraint nutrientConstraint, FormulaPushPullFrameworkCacheHelper pushPullCacheHelper, AnalysisCalculator analysisCalculator)
    {
        var useRecipeVersions = ApplicationSettings.UseRecipeVersions;
        var frameworkMinMaxNutrientConstraint = await pushPullCacheHelper.GetFrameworkNutrientConstraint(nutrientConstraint, FormulaPushPullRestoreMode.MinMax);
        var frameworkLimitsNutrientConstraint = await pushPullCacheHelper.GetFrameworkNutrientConstraint(nutrientConstraint, FormulaPushPullRestoreMode.Limits);

        var minMaxCommand = nutrientConstraint.MinMaxCommandId.HasValue ? await pushPullCacheHelper.GetPushPullCommand(nutrientConstraint.MinMaxCommandId.Value) : null;
        var limitsCommand = nutrientConstraint.LimitsCommandId.HasValue ? await pushPullCacheHelper.GetPushPullCommand(nutrientConstraint.LimitsCommandId.Value) : null;

        // originalAnalysisRow stays null in every branch except the split one; the caller checks
        // for that.
        var result = (nutrientConstraintRow: (CompareRecipeFrameworkAnalysisRow)null!, originalAnalysisRow: (CompareRecipeFrameworkAnalysisRow)null!);

        // Same framework formula for both commands: one row carries both modes under one
        // description.
        if (minMaxCommand != null && limitsCommand != null && minMaxCommand.FrameworkFormulaId == limitsCommand.FrameworkFormulaId)
        {
            SetVisualValues(frameworkMinMaxNutrientConstraint, analysisCalculator);
            SetVisualValues(frameworkLimitsNutrientConstraint, analysisCalculator);
            var frameworkFormula = BusinessServices.ListObjectCache.Get<ListRecipe>(minMaxCommand.FrameworkFormulaId);
            // UseRecipeVersions decides whether the framework recipe is described with or without
            // its version.
            var frameworkFormulaDescription = useRecipeVersions ? frameworkFormula.DisplayValue : frameworkFormula.DisplayValueWithoutVersion;
            analysisRow.SetFrameworkNutrientConstraint(frameworkMinMaxNutrientConstraint, FormulaPushPullRestoreMode.MinMax, frameworkFormulaDescription);
            analysisRow.SetFrameworkNutrientConstraint(frameworkLimitsNutrientConstraint, FormulaPushPullRestoreMode.Limits, frameworkFormulaDescription);
            result.nutrientConstraintRow = analysisRow;
            return result;
        }
        else if (minMaxCommand != null && limitsCommand != null && minMaxCommand.FrameworkFormulaId != limitsCommand.FrameworkFormulaId)
        {
            SetVisualValues(frameworkMinMaxNutrientConstraint, analysisCalculator);
            SetVisualValues(frameworkLimitsNutrientConstraint, analysisCalculator);
            var frameworkFormulaMinMax = BusinessServices.ListObjectCache.Get<ListRecipe>(minMaxCommand.FrameworkFormulaId);
            var frameworkFormulaLimits = BusinessServices.ListObjectCache.Get<ListRecipe>(limitsCommand.FrameworkFormulaId);
            var frameworkFormulaMinMaxDesc = useRecipeVersions ? frameworkFormulaMinMax.DisplayValue : frameworkFormulaMinMax.DisplayValueWithoutVersion;
            var frameworkFormulaLimitsDesc = useRecipeVersions ? frameworkFormulaLimits.DisplayValue : frameworkFormulaLimits.DisplayValueWithoutVersion;

            // Cloned before any framework constraint is set on analysisRow, so the limits row gets
            // the source data but not the min/max framework data.
            var limitsAnalysisRow = analysisRow.Clone();
            analysisRow.SetFrameworkNutrientConstraint(frameworkMinMaxNutrientConstraint, FormulaPushPullRestoreMode.MinMax, frameworkFormulaMinMaxDesc);
            result.nutrientConstraintRow = analysisRow;
            limitsAnalysisRow.SetFrameworkNutrientConstraint(frameworkLimitsNutrientConstraint, FormulaPushPullRestoreMode.Limits, frameworkFormulaLimitsDesc);
            result.originalAnalysisRow = limitsAnalysisRow;
            return result;
        }
        else if (minMaxCommand != null && limitsCommand == null)
        {
            SetVisualValues(frameworkMinMaxNutrientConstraint, analysisCalculator);
            var frameworkFormulaMinMax = BusinessServices.ListObjectCache.Get<ListRecipe>(minMaxCommand.FrameworkFormulaId);
            var frameworkFormulaMinMaxDesc = useRecipeVersions ? frameworkFormulaMinMax.DisplayValue : frameworkFormulaMinMax.DisplayValueWithoutVersion;
            analysisRow.SetFrameworkNutrientConstraint(frameworkMinMaxNutrientConstraint, FormulaPushPullRestoreMode.MinMax, frameworkFormulaMinMaxDesc);
            result.nutrientConstraintRow = analysisRow;
            return result;
        }
        else if (minMaxCommand == null && limitsCommand != null)
        {
            SetVisualValues(frameworkLimitsNutrientConstraint, analysisCalculator);
            var frameworkFormulaLimits = BusinessServices.ListObjectCache.Get<ListRecipe>(limitsCommand.FrameworkFormulaId);
            var frameworkFormulaLimitsDesc = useRecipeVersions ? frameworkFormulaLimits.DisplayValue : frameworkFormulaLimits.DisplayValueWithoutVersion;
            analysisRow.SetFrameworkNutrientConstraint(frameworkLimitsNutrientConstraint, FormulaPushPullRestoreMode.Limits, frameworkFormulaLimitsDesc);
            result.nutrientConstraintRow = analysisRow;
            return result;
        }

        // No command at all: the row keeps only its source data.
        result.nutrientConstraintRow = analysisRow;
        return result;
    }

    /// <summary>
    /// Returns the nutrient/type pairs to show. Pairs the recipe constrains
    /// (HasConstraintWithoutApplyUse) are always kept, even when the selection would drop them.
    /// </summary>
    private List<(int nutrientId, string constraintType)> GetNutrientsWithConstraintTypes(CompareRecipeSharedState sharedState)
    {
        var nutrientConstraints = new List<(int nutrientId, string constraintType)>();
        var allNutrients = BusinessServices.ListObjectCache.Get<ListNutrient>();
        var nutrientValueTypes = GetNutrientValueTypes(sharedState.OriginalRecipe);
        var requiredNutrientWithConstraints = sharedState.OriginalRecipe.NutrientConstraints.Where(x => x.HasConstraintWithoutApplyUse)
            .Select(x => (x.NutrientId, x.ConstraintTypeName)).ToHashSet();

        // With selection values, only selected nutrients count. Animal type -1 takes every
        // selection value; any other id keeps values whose AnimalTypeIds contain it.
        if (sharedState.NutrientSelectionValues.Any())
        {
            var animalTypeId = sharedState.OriginalRecipe.AnimalTypeId;
            var animalNutrients = (animalTypeId == -1 ? sharedState.NutrientSelectionValues : sharedState.NutrientSelectionValues.Where(x => x.AnimalTypeIds.Contains(animalTypeId)));
            // Joining on the constant key 1 is a cross join. Each selected nutrient, ordered by
            // Sequence, is paired with every value type, e.g. 3 nutrients and 4 types give 12
            // candidates. A pair stays when its selection shows that type or the pair is required.
            // Union then appends required pairs that are still absent and drops duplicates.
            nutrientConstraints = allNutrients.Join(animalNutrients, x => x.Id, y => y.NutrientId, (nutrient, selectionValue) => (nutrient, selectionValue)).OrderBy(a => a.selectionValue.Sequence)
                .Join(nutrientValueTypes, a => 1, constraintType => 1, (a, constraintType) => (a, constraintType))
                .Where(a => a.a.selectionValue.ShowForType(a.constraintType) || requiredNutrientWithConstraints.Contains((a.a.nutrient.Id, a.constraintType.Name)))
                .Select(a => (a.a.nutrient.Id, a.constraintType.Name))
                .Union(requiredNutrientWithConstraints)
                .ToList();
        }
        else
        {
            // Without selection values, every nutrient ordered by code is paired with every
            // allowed value type.
            nutrientConstraints = allNutrients.OrderBy(nutrient => nutrient.Code)
                .Join(nutrientValueTypes, nutrient => 1, constraintType => 1, (nutrient, constraintType) => (nutrient.Id, constraintType.Name))
                .ToList();
        }

        // The helper receives the required pairs together with the list, so filtering happens
        // after they have been added.
        CompareRecipeHelper.ApplyNutrientFilters(nutrientConstraints, requiredNutrientWithConstraints, sharedState, ApplicationSettings.SystemNutrientDryMatterId);
        return nutrientConstraints;
    }

    /// <summary>
    /// Keeps the value types from GetAll in their own order, but only those the formula allows.
    /// </summary>
    private List<BestmixFormulaNutrientValueType> GetNutrientValueTypes(Formula sourceFormula)
    {
        var nutrientValueTypes = new List<BestmixFormulaNutrientValueType>();
        var sourceFormulaNutrientValueTypeNames = GetNutrientValueTypeNamesForFormula(sourceFormula);
        var availableNutrientValueTypes = FormulaNutrientConstraintHelper.GetAll(sourceFormula.LiquidRecipe);
        foreach (var nutrientConstraint in availableNutrientValueTypes)
        {
            if (sourceFormulaNutrientValueTypeNames.Contains(nutrientConstraint.Name))
            {
                nutrientValueTypes.Add(nutrientConstraint);
            }
        }

        // An invalid reference nutrient removes OnRef, and a missing density removes OnVolume;
        // Remove does nothing when the type is not in the list.
        if (sourceFormula.HasInvalidReferenceNutrientAndValue)
        {
            nutrientValueTypes.Remove(BestmixFormulaNutrientValueType.OnRef);
        }

        if (!sourceFormula.Density.HasValue)
        {
            nutrientValueTypes.Remove(BestmixFormulaNutrientValueType.OnVolume);
        }

        return nutrientValueTypes;
    }

    /// <summary>
    /// Chooses among four sets. Without absolute composition and without feeding rate, concentrates
    /// get GetAllNonAbsolute and others GetNonAbsolute. Otherwise concentrates get GetAll and
    /// others GetAllNonConcentrate.
    /// </summary>
    private List<string> GetNutrientValueTypeNamesForFormula(Formula formula)
    {
        return (!formula.HasAbsoluteComposition && !formula.HasFeedingRate
            ? (formula.FormulateAsConcentrate ? FormulaNutrientConstraintHelper.GetAllNonAbsolute(formula.LiquidRecipe) : FormulaNutrientConstraintHelper.GetNonAbsolute(formula.LiquidRecipe))
            : (formula.FormulateAsConcentrate ? FormulaNutrientConstraintHelper.GetAll(formula.LiquidRecipe) : FormulaNutrientConstraintHelper.GetAllNonConcentrate(formula.LiquidRecipe))).Select(x => x.Name).ToList();
    }

    /// <summary>
    /// Overwrites all six visual fields (minimum, maximum, both limits, root minimum and root
    /// maximum). Each is converted for the constraint's own nutrient and type name.
    /// </summary>
    private void SetVisualValues(NutrientConstraint nutrientConstraint, AnalysisCalculator analysisCalculator)
    {
        nutrientConstraint.VisualMinimum = analysisCalculator.ConvertValueToDisplayValue(nutrientConstraint.Minimum, nutrientConstraint.NutrientId, nutrientConstraint.ConstraintTypeName);
        nutrientConstraint.VisualMaximum = analysisCalculator.ConvertValueToDisplayValue(nutrientConstraint.Maximum, nutrientConstraint.NutrientId, nutrientConstraint.ConstraintTypeName);
        nutrientConstraint.VisualLowerLimit = analysisCalculator.ConvertValueToDisplayValue(nutrientConstraint.LowerLimit, nutrientConstraint.NutrientId, nutrientConstraint.ConstraintTypeName);
        nutrientConstraint.VisualUpperLimit = analysisCalculator.ConvertValueToDisplayValue(nutrientConstraint.UpperLimit, nutrientConstraint.NutrientId, nutrientConstraint.ConstraintTypeName);
        nutrientConstraint.VisualRootMinimum = analysisCalculator.ConvertValueToDisplayValue(nutrientConstraint.RootMinimum, nutrientConstraint.NutrientId, nutrientConstraint.ConstraintTypeName);
        nutrientConstraint.VisualRootMaximum = analysisCalculator.ConvertValueToDisplayValue(nutrientConstraint.RootMaximum, nutrientConstraint.NutrientId, nutrientConstraint.ConstraintTypeName);
    }

    /// <summary>
    /// The product value is scaled only when the recipe implements IHasPremixOption, calculates
    /// analysis on the end product, and the nutrient is recalculated in the end product or is a
    /// sum. A null InclusionRate uses factor 1.
    /// </summary>
    private AnalysisDisplayValueCollection GetAnalysisDisplayValues(AnalysisValue analysisValue, BestmixFormulaNutrientValueType constraintType, Formula originalRecipe, Dictionary<int, ProductAnalysisValue> productAnalysisDic)
    {
        var nutrient = analysisValue.Nutrient;
        var productValueOnType = AnalysisDisplayValueHelper.DisplayProductValueOnType(productAnalysisDic.GetValueForKey(nutrient.Id), constraintType);
        if (originalRecipe is IHasPremixOption hasPremixOption && hasPremixOption.CalculateAnalysisOnEndProduct)
        {
            if (nutrient.RecalculateInEndProduct || nutrient.IsSum)
            {
                productValueOnType = AnalysisDisplayValueHelper.ApplyProductDisplayFactor(hasPremixOption.InclusionRate ?? 1, productValueOnType, nutrient.Id, constraintType, ApplicationSettings, originalRecipe.HasValidReferenceNutrientAndValue, originalRecipe.ReferenceNutrient?.RecalculateInEndProduct ?? false);
            }
        }

        // The recipe's display and supply values come straight from the analysis value. For a
        // placeholder analysis value they are whatever the helper returns for an empty value.
        return new AnalysisDisplayValueCollection()
        {
            DisplayValueOnType = AnalysisDisplayValueHelper.DisplayValueOnType(analysisValue, constraintType),
            DisplaySupplyValueOnType = AnalysisDisplayValueHelper.DisplaySupplyValueOnType(analysisValue, constraintType),
            ProductDisplayValue = productValueOnType
        };
    }
}
