/*
 * Builds the rows for the analysis tab of a recipe comparison: one row per nutrient and nutrient
 * value type, holding the source formula's analysis value, nutrient constraint and swing
 * constraint, plus one value per target dimension formula. Execute works on shared state handed
 * over in memory. It recalculates analysis and visual nutrient constraints for each target formula
 * and extracts swing constraints for the source and for each target, keyed by dimension id.
 * GetNutrientsWithConstraintTypes then picks which (nutrient, value type) pairs to show, using
 * GetNutrientValueTypes. BuildFormulaAnalysisRows left-joins each formula's data onto those pairs,
 * source first so that target values attach to existing rows.
 */
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

/// <summary>
/// Registered under the shared function name; the response carries a
/// CompareRecipeDimensionAnalysisRowCollection whose rows hold nutrient data not stored in the
/// client database list.
/// </summary>
[ExecutesSharedFunction("CompareRecipeDimensionGetRowsForAnalysisTab")]
public class CompareRecipeDimensionGetRowsForAnalysisTab : BestmixSharedFunctionExecutor<Formula>
{
    /// <summary>
    /// Recreated at the start of every Execute call, so it always uses the current
    /// BusinessServices.
    /// </summary>
    private CompareRecipeHelper _compareRecipeHelper;

    /// <summary>
    /// Order matters here: target formulas are recalculated before their swing constraints are
    /// extracted, and all swing constraints exist before nutrient pairs are chosen and rows are
    /// built.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state reaches this executor only through PassThroughObject, which is not sent
        // over the wire, so the call must run in a client context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext,
            $"CompareRecipeSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject,
            $"SharedFunction CompareRecipeDimensionGetRowsForAnalysisTab requires CompareRecipeSharedState");
        
        _compareRecipeHelper = new(BusinessServices);
        
        // The only thing this function is doing is getting information that is not available to the list in the client db and stored in memory at this point
        // This is why we don't convert the nutrient values etc here
        
        var sharedState = (CompareRecipeSharedState) args.PassThroughObject!;
        // Read once and passed to both the nutrient unit converter and the placeholder analysis
        // values created for missing nutrients.
        var workingDataSet = new WorkingDataSet(BusinessServices.Context);
        var unitSystemId = workingDataSet.UnitSystemId.GetValueOrDefault();

        // 1. build
        var compareAnalysisRows = new CompareRecipeDimensionAnalysisRowCollection();
        // Built once and reused for every target formula's AnalysisCalculator.
        var calculatorData = await AnalysisCalculatorFactory.BuildAnalysisCalculatorData(BusinessServices);
        var calculatorNutrient =
            new FormulaCalculateVisualNutrientConstraintsHelper(BusinessServices); // ensure NutrientMessages in analysis row are available
        var unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(BusinessServices, unitSystemId);

        // The source formula is not recalculated here; only its swing constraints are extracted
        // with the same unit converter as the targets.
        var sourceSwingConstraints = await _compareRecipeHelper
            .ExtractSwingNutrientConstraints(sharedState.SourceFormula, unitConverterNutrient);

        // Keyed by FormulaDimension.DimensionId, so later lookups by a target formula's dimension
        // find that formula's swing constraints.
        var targetSwingConstraintsByDimension = new Dictionary<int, List<SwingNutrientConstraint>>();

        foreach (var targetFormula in sharedState.TargetDimensionFormulas)
        {
            // Source formula creation can do this for us
            var analysisCalculator = new AnalysisCalculator(targetFormula, calculatorData,
                targetFormula.PerBaseForAnalysisUnit);
            // Base values are converted to on-product and on-dry-matter values before display
            // values are calculated from them.
            analysisCalculator.ConvertBaseValueToOnProductAndOnDMValues();
            analysisCalculator.CalculateAnalysisDisplayValues();
            // Runs before swing constraint extraction so the target formula's constraints are up
            // to date when they are read.
            await calculatorNutrient.CalculateVisualNutrientConstraints(targetFormula);
            var targetSwingConstraints = await _compareRecipeHelper
                .ExtractSwingNutrientConstraints(targetFormula, unitConverterNutrient);
            // Dictionary.Add throws if two target formulas share the same DimensionId.
            targetSwingConstraintsByDimension.Add(targetFormula.FormulaDimension.DimensionId, targetSwingConstraints);
        }

        // The returned list of (nutrient id, value type name) pairs decides which rows exist and
        // in what order.
        var nutrientsWithConstraintTypes = GetNutrientsWithConstraintTypes(sharedState, sourceSwingConstraints, targetSwingConstraintsByDimension);
        BuildFormulaAnalysisRows(compareAnalysisRows, sharedState, nutrientsWithConstraintTypes, unitSystemId, sourceSwingConstraints, targetSwingConstraintsByDimension);

        return FunctionResponse.Ok(compareAnalysisRows);
    }
    
    /// <summary>
    /// Returns the (nutrient id, value type name) pairs to show. The result is either the
    /// selection-list pairs plus all required pairs, or every readable nutrient crossed with every
    /// value type; ApplyNutrientFilters then adjusts it in place.
    /// </summary>
    private List<(int NutrientId, string NutrientValueTypeName)> GetNutrientsWithConstraintTypes(CompareRecipeSharedState sharedState,
        List<SwingNutrientConstraint> sourceSwingConstraints, 
        Dictionary<int, List<SwingNutrientConstraint>> targetSwingConstraintsByDimension)
    {
        var nutrientConstraintsWithConstraintType = new List<(int NutrientId, string NutrientValueTypeName)>();
        // Deferred query; only nutrients the user may read are considered in either branch.
        var listNutrientsWithReadPermission = BusinessServices.ListObjectCache.Get<ListNutrient>()
            .Where(x => x.HasReadPermission);

        // This lets us take a dim2 or dim3 constraint that are not present on the source and put it into this
        // grid so that the source will inherit the required constraints from the target
        var nutrientValueTypes = GetNutrientValueTypes(sharedState.SourceFormula, sharedState.TargetDimensionFormulas);
        
        // Placeholder value; it is replaced by the set built from used and swing nutrients further
        // down.
        var requiredNutrientWithConstraints = new HashSet<(int, string)>();

        // Active swing constraints are always paired with the OnProduct value type name, whatever
        // their own settings.
        var swingNutrientsWithConstraintType = sourceSwingConstraints.Where(x => x.Active)
            .Select(x => (x.NutrientId, BestmixFormulaNutrientValueType.OnProduct.Name));
        // Source constraints are filtered here, while target constraints are concatenated
        // unfiltered; the Where applied when the set is built filters both again.
        var usedNutrients =
            sharedState.SourceFormula.NutrientConstraints.Where(x =>
                x.HasConstraintWithoutApplyUse); // Used in recipe - must show
        foreach (var formula in sharedState.TargetDimensionFormulas)
        {
            // Every target formula was added to the dictionary in Execute, so this lookup returns
            // that dimension's extracted list.
            var targetSwingNutrientsWithConstraintType = targetSwingConstraintsByDimension
                .GetValueOrDefault(formula.FormulaDimension.DimensionId)
                .Where(x => x.Active)
                .Select(x => (x.NutrientId, BestmixFormulaNutrientValueType.OnProduct.Name));
            // Concat only chains deferred sequences; nothing is evaluated until the HashSet is
            // built.
            swingNutrientsWithConstraintType = swingNutrientsWithConstraintType.Concat(targetSwingNutrientsWithConstraintType);
            usedNutrients = usedNutrients.Concat(formula.NutrientConstraints);
        }

        // The set merges used constraints and active swing nutrients and drops duplicates. For
        // example, a source constraint on nutrient 5 with type name T and an active swing
        // constraint on nutrient 7 give {(5, T), (7, OnProduct name)}. If a target has the same
        // (5, T) constraint, it adds nothing new.
        requiredNutrientWithConstraints = usedNutrients.Where(x => x.HasConstraintWithoutApplyUse)
            .Select(x => (x.NutrientId, x.ConstraintType.Name)).Concat(swingNutrientsWithConstraintType).ToHashSet();

        // If we have a nutrient selection value list
        if (sharedState.NutrientSelectionValues.Any())
        {
            // Include only nutrients with applicable constraints in this list
            var nutrientSelectionValues = sharedState.SourceFormula.AnimalTypeId == -1
                ? sharedState.NutrientSelectionValues
                : sharedState.NutrientSelectionValues.Where(x => x.AnimalTypeIds.Contains(sharedState.SourceFormula.AnimalTypeId));

            // 2. process constrain types if applicable per sequence numbering
            nutrientConstraintsWithConstraintType = listNutrientsWithReadPermission
                .Join(nutrientSelectionValues, nutrient => nutrient.Id, selectionValue => selectionValue.NutrientId,
                    (nutrient, selectionValue) => new
                    {
                        nutrient, selectionValue
                    })
                .OrderBy(a => a.selectionValue.Sequence)
                .Join(
                    nutrientValueTypes, fms => 1, constraintType => 1,
                    (fms, constraintType) => new
                    {
                        fms,
                        constraintType
                    })
                .Where(a =>
                    a.fms.selectionValue.ShowForType(a.constraintType) ||
                    requiredNutrientWithConstraints.Contains((a.fms.nutrient.Id, a.constraintType.Name))) // Include nutrients not flagged but used
                .Select(a =>
                    (a.fms.nutrient.Id, a.constraintType.Name)) // .Name is required so we can find them on the source and target
                .Union(requiredNutrientWithConstraints)
                .ToList();
        }
        else // If not just apply 
        {
            // Without a selection list, every readable nutrient ordered by Code is cross-joined
            // with every value type through the constant key 1. For example, 3 nutrients and 2
            // value types give 6 pairs. Required pairs are not unioned here; they reach only
            // ApplyNutrientFilters.
            nutrientConstraintsWithConstraintType = listNutrientsWithReadPermission.OrderBy(x => x.Code)
                .Join(nutrientValueTypes, nutrient => 1, constraintType => 1,
                    (nutrient, constraintType) => (nutrient.Id, constraintType.Name)).ToList();
        }
        
        // Filters the list in place; the required set and the system dry matter nutrient id are
        // passed so the helper can treat those pairs specially.
        CompareRecipeHelper.ApplyNutrientFilters(nutrientConstraintsWithConstraintType, requiredNutrientWithConstraints, sharedState, ApplicationSettings.SystemNutrientDryMatterId);
        return nutrientConstraintsWithConstraintType;     
    }
    
      
    /// <summary>
    /// Creates one source row per joined result, then adds each target dimension's values to the
    /// row with the same nutrient id and value type name, creating rows that do not exist yet.
    /// </summary>
    private void BuildFormulaAnalysisRows(CompareRecipeDimensionAnalysisRowCollection compareAnalysisRows, 
        CompareRecipeSharedState sharedState, 
        List<(int NutrientId, string NutrientValueTypeName)> nutrientsWithConstraintTypes,
        int unitSystemId,
        List<SwingNutrientConstraint> sourceSwingConstraints,
        Dictionary<int, List<SwingNutrientConstraint>> targetSwingConstraintsByDimension)
    {
        // Triple left join of the pairs onto the source formula: analysis values by nutrient id,
        // nutrient constraints by (nutrient id, constraint type name), and swing constraints by
        // nutrient id. Unmatched sides become new empty objects carrying the nutrient id, so each
        // pair yields at least one result. Several matches for one pair yield one result per
        // combination.
        var sourceRows = nutrientsWithConstraintTypes
            .GroupJoin(sharedState.SourceFormula.Analysis, 
                nutrientWithConstraintType => nutrientWithConstraintType.NutrientId, 
                analysisValue => analysisValue.NutrientId, 
                (nutrientWithConstraintType, leftJoined1) => new { nutrientWithConstraintType, leftJoined1 })
            .SelectMany(a => a.leftJoined1.DefaultIfEmpty(), (a, analysisValue) => new { a, analysisValue })
            .GroupJoin(sharedState.SourceFormula.NutrientConstraints,
                a => a.a.nutrientWithConstraintType,
                nutrientConstraint => (nutrientConstraint.NutrientId, nutrientConstraint.ConstraintTypeName),
                (a, leftJoined2) => new { a, leftJoined2 })
            .SelectMany(a => a.leftJoined2.DefaultIfEmpty(), (a, nutrientConstraint) => new { a, nutrientConstraint })
            .GroupJoin(sourceSwingConstraints,
                a => a.a.a.a.nutrientWithConstraintType.NutrientId,
                swingConstraint => swingConstraint.NutrientId,
                (a, leftJoined3) => new { a, leftJoined3 })
            .SelectMany(a => a.leftJoined3.DefaultIfEmpty(), (a, swingConstraint) => new
            {
                analysisValue = a.a.a.a.analysisValue ?? new AnalysisValue
                {
                    NutrientId = a.a.a.a.a.nutrientWithConstraintType.NutrientId,
                    UnitSystemId = unitSystemId
                },
                nutrientConstraint = a.a.nutrientConstraint ?? new NutrientConstraint
                {
                    NutrientId = a.a.a.a.a.nutrientWithConstraintType.NutrientId,
                    ConstraintTypeName = a.a.a.a.a.nutrientWithConstraintType.NutrientValueTypeName
                },
                swingNutrientConstraint = swingConstraint ?? new SwingNutrientConstraint()
                {
                    NutrientId = a.a.a.a.a.nutrientWithConstraintType.NutrientId,
                },
                a.a.a.a.a.nutrientWithConstraintType
            });
        
        // Source rows are added first, in the order of the pair list.
        foreach (var analysisWithConstraint in sourceRows)
        {
            // The row is identified by the nutrient and constraint type, and the target loop below
            // matches on these values.
            var row = new CompareRecipeDimensionAnalysisRow(analysisWithConstraint.analysisValue.Nutrient, analysisWithConstraint.nutrientConstraint.ConstraintType);
            row.SourceAnalysisValue.SetAnalysisValues(analysisWithConstraint.analysisValue,
                analysisWithConstraint.nutrientConstraint, analysisWithConstraint.swingNutrientConstraint,
                isSource: true);
            compareAnalysisRows.Add(row);
        }

        // z4. Every target dim formula analysis value added to the Source Analysis Row
        foreach (var targetFormula in sharedState.TargetDimensionFormulas)
        {
            // Uses the swing constraints extracted for this dimension in Execute.
            var targetSwingConstraints = targetSwingConstraintsByDimension.GetValueOrDefault(targetFormula.FormulaDimension.DimensionId);

            // Same left join as for the source, but against this target formula's analysis,
            // constraints and swing constraints.
            var targetRows = nutrientsWithConstraintTypes
                .GroupJoin(targetFormula.Analysis,
                    nutrientWithConstraintType => nutrientWithConstraintType.NutrientId,
                    analysisValue => analysisValue.NutrientId,
                    (nutrientWithConstraintType, leftJoined1) => new
                        { nutrientWithConstraintType, leftJoined1 })
                .SelectMany(a => a.leftJoined1.DefaultIfEmpty(), (a, analysisValue) => new { a, analysisValue })
                .GroupJoin(targetFormula.NutrientConstraints,
                    a => a.a.nutrientWithConstraintType, nutrientConstraint => (nutrientConstraint.NutrientId, nutrientConstraint.ConstraintTypeName),
                    (a, leftJoined2) => new { a, leftJoined2 })
                .SelectMany(a => a.leftJoined2.DefaultIfEmpty(), (a, nutrientConstraint) => new { a, nutrientConstraint })
                .GroupJoin(targetSwingConstraints,
                    a => a.a.a.a.nutrientWithConstraintType.NutrientId,
                    swingConstraint => swingConstraint.NutrientId,
                    (a, leftJoined3) => new { a, leftJoined3 })
                .SelectMany(a => a.leftJoined3.DefaultIfEmpty(), (a, swingConstraint) => new
                {
                    analysisValue = a.a.a.a.analysisValue ?? new AnalysisValue
                    {
                        NutrientId = a.a.a.a.a.nutrientWithConstraintType.NutrientId,
                        UnitSystemId = unitSystemId
                    },
                    nutrientConstraint = a.a.nutrientConstraint ?? new NutrientConstraint
                    {
                        NutrientId = a.a.a.a.a.nutrientWithConstraintType.NutrientId,
                        ConstraintTypeName = a.a.a.a.a.nutrientWithConstraintType.NutrientValueTypeName
                    },
                    swingNutrientConstraint = swingConstraint ?? new SwingNutrientConstraint()
                    {
                        NutrientId = a.a.a.a.a.nutrientWithConstraintType.NutrientId,
                    },
                    a.a.a.a.a.nutrientWithConstraintType
                });
            
            foreach (var analysisWithConstraints in targetRows)
            {
                // Linear search over all rows built so far; a match needs both the nutrient id and
                // the value type name to agree.
                var matchingRow = compareAnalysisRows.FirstOrDefault(x => x.NutrientId == analysisWithConstraints.nutrientConstraint.NutrientId 
                                                                          && x.NutrientValueTypeName == analysisWithConstraints.nutrientConstraint.ConstraintTypeName);
                // A target-only pair that produced no source row gets a new row here.
                if (matchingRow == null)
                {
                    matchingRow = new CompareRecipeDimensionAnalysisRow(analysisWithConstraints.analysisValue.Nutrient,
                        analysisWithConstraints.nutrientConstraint.ConstraintType);
                    compareAnalysisRows.Add(matchingRow);
                }

                // Each target's value is stored on the row under its dimension id, next to the
                // source value.
                matchingRow.TargetAnalysisValues.Add(targetFormula.FormulaDimension.DimensionId,
                    new CompareRecipeDimensionAnalysisValue(matchingRow).SetAnalysisValues(analysisWithConstraints.analysisValue,
                        analysisWithConstraints.nutrientConstraint, analysisWithConstraints.swingNutrientConstraint,
                        isSource: false));
            }
        }
    }

    /// <summary>
    /// Keeps the value types used by the source or any target formula, in the order given by GetAll
    /// for the source formula's LiquidRecipe. OnRef is dropped if any formula has an invalid
    /// reference nutrient and value, and OnVolume is dropped if any formula has no density.
    /// </summary>
    private List<BestmixFormulaNutrientValueType> GetNutrientValueTypes(Formula sourceFormula,
        List<Formula> targetFormulas)
    {
        var nutrientValueTypes = new List<BestmixFormulaNutrientValueType>();

        var nutrientValueTypeNamesForSourceFormula = GetNutrientValueTypeNamesForFormula(sourceFormula);
        var nutrientValueTypeNamesForTargetFormulas = new List<string>();

        foreach (var targetFormula in targetFormulas)
        {
            // Union accumulates distinct names across all target formulas.
            nutrientValueTypeNamesForTargetFormulas = nutrientValueTypeNamesForTargetFormulas
                .Union(GetNutrientValueTypeNamesForFormula(targetFormula)).ToList();
        }

        // Only value types returned for the source formula's LiquidRecipe can be kept, even if a
        // target names others.
        foreach (var nutrientValueType in FormulaNutrientConstraintHelper.GetAll(sourceFormula.LiquidRecipe))
        {
            if (nutrientValueTypeNamesForSourceFormula.Contains(nutrientValueType.Name) ||
                nutrientValueTypeNamesForTargetFormulas.Contains(nutrientValueType.Name))
            {
                nutrientValueTypes.Add(nutrientValueType);
            }
        }

        // List.Remove removes the first matching entry and does nothing when the type is already
        // absent, so repeated removals in the loop below are harmless.
        if (sourceFormula.HasInvalidReferenceNutrientAndValue)
            nutrientValueTypes.Remove(BestmixFormulaNutrientValueType.OnRef);

        if (!sourceFormula.Density.HasValue)
            nutrientValueTypes.Remove(BestmixFormulaNutrientValueType.OnVolume);

        foreach (var formula in targetFormulas)
        {
            if (formula.HasInvalidReferenceNutrientAndValue)
                nutrientValueTypes.Remove(BestmixFormulaNutrientValueType.OnRef);

            if (!formula.Density.HasValue)
                nutrientValueTypes.Remove(BestmixFormulaNutrientValueType.OnVolume);
        }

        return nutrientValueTypes;
    }

    /// <summary>
    /// Chooses one of four helper lists and returns their names. Formulas with neither absolute
    /// composition nor a feeding rate get GetAllNonAbsolute if formulated as concentrate, else
    /// GetNonAbsolute. Formulas with either get GetAll if formulated as concentrate, else
    /// GetAllNonConcentrate.
    /// </summary>
    private List<string> GetNutrientValueTypeNamesForFormula(Formula formula)
    {
        return (!formula.HasAbsoluteComposition && !formula.HasFeedingRate
                ? formula.FormulateAsConcentrate
                    ? FormulaNutrientConstraintHelper.GetAllNonAbsolute(formula.LiquidRecipe)
                    : FormulaNutrientConstraintHelper.GetNonAbsolute(formula.LiquidRecipe)
                : formula.FormulateAsConcentrate
                    ? FormulaNutrientConstraintHelper.GetAll(formula.LiquidRecipe)
                    : FormulaNutrientConstraintHelper.GetAllNonConcentrate(formula.LiquidRecipe)).Select(x => x.Name)
            .ToList();
    }
}
