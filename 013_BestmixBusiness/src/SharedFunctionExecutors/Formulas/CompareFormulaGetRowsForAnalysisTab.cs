/*
 * Builds the rows of the analysis tab for comparing a source formula with a target formula, both
 * taken from shared state passed through the function argument. Execute converts both formulas'
 * swing nutrient constraints into the working unit system. It then picks the (nutrient, value
 * type) pairs to show and turns each pair into one row, filled from the source formula and, where
 * the same pair is found, from the target. Pairs come from the user's nutrient selection values or
 * from every readable nutrient, crossed with the value types either formula supports. Row order
 * follows the pair list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("CompareFormulaGetRowsForAnalysisTab")]
public class CompareFormulaGetRowsForAnalysisTab : BestmixSharedFunctionExecutor<Formula>
{
    /// <summary>
    /// Set anew on each Execute call and used only during that call; Execute must assign it before
    /// any of the helper's methods run.
    /// </summary>
    private CompareRecipeHelper _compareRecipeHelper;
    
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state travels by reference in PassThroughObject, so this only works in a
        // client context. It must be non-null and is then cast without a type check.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "CompareRecipeSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction CompareFormulaGetRowsForAnalysisTab requires CompareRecipeSharedState");
        _compareRecipeHelper = new CompareRecipeHelper(BusinessServices);
        
        var sharedState = (CompareRecipeSharedState)args.PassThroughObject;
        
        var wds = new WorkingDataSet(BusinessServices.Context);

        // With no unit system on the working data set this becomes 0, and 0 is then passed to the
        // converter and stamped on placeholder analysis values.
        var unitSystemId = wds.UnitSystemId.GetValueOrDefault();

        var compareAnalysisRows = new CompareRecipeAnalysisRowCollection();

        var unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(BusinessServices, unitSystemId);

        // Swing constraints are converted before pairs are chosen, because active swing
        // constraints force OnProduct rows into the pair list.
        var sourceSwingConstraints = await _compareRecipeHelper.ExtractSwingNutrientConstraints(sharedState.SourceFormula, unitConverterNutrient);
        var targetSwingConstraints = await _compareRecipeHelper.ExtractSwingNutrientConstraints(sharedState.TargetFormula, unitConverterNutrient);
        
        var nutrientsWithConstraintTypes = GetNutrientsWithConstraintTypes(sharedState, sourceSwingConstraints, targetSwingConstraints);

        BuildFormulaAnalysisRows(compareAnalysisRows, sharedState, nutrientsWithConstraintTypes, unitSystemId, sourceSwingConstraints, targetSwingConstraints);
        
        return FunctionResponse.Ok(compareAnalysisRows);
    }

    /// <summary>
    /// Returns the ordered (nutrient id, value type name) pairs that become rows.
    /// </summary>
    private List<(int NutrientId, string ConstraintTypeName)> GetNutrientsWithConstraintTypes(CompareRecipeSharedState sharedState, List<SwingNutrientConstraint> sourceSwingConstraints, List<SwingNutrientConstraint> targetSwingConstraints)
    {
        var listWithConstraintTypesResult = new List<(int NutrientId, string ConstraintTypeName)>();
        
        var nutrients = BusinessServices.ListObjectCache.Get<ListNutrient>().Where(x => x.HasReadPermission);

        var nutrientValueTypes = GetNutrientValueTypes(sharedState.SourceFormula, sharedState.TargetFormula);
        
         // Pairs that must be shown: every constraint of either formula where
         // HasConstraintWithoutApplyUse is true, plus every active swing constraint as an
         // OnProduct pair. The HashSet keeps one copy when both formulas constrain the same pair.
         var requiredNutrientWithConstraints = 
            sharedState.SourceFormula.NutrientConstraints.Concat(sharedState.TargetFormula.NutrientConstraints)
                .Where(x => x.HasConstraintWithoutApplyUse)
                .Select(x => (x.NutrientId, x.ConstraintTypeName))
                .Concat(sourceSwingConstraints.Where(x => x.Active).Select(x => (x.NutrientId, BestmixFormulaNutrientValueType.OnProduct.Name)))
                .Concat(targetSwingConstraints.Where(x => x.Active).Select(x => (x.NutrientId, BestmixFormulaNutrientValueType.OnProduct.Name)))
                .ToHashSet();
         
         if (sharedState.NutrientSelectionValues.Any())
         {
             var animalTypeId = sharedState.SourceFormula.AnimalTypeId;
             // An animal type of -1 keeps every selection value. Otherwise only values whose
             // AnimalTypeIds list the source formula's animal type are kept, so type 5 keeps
             // values listing 5 and drops the rest.
             var relevantSelectionValues = animalTypeId == -1 ? sharedState.NutrientSelectionValues : sharedState.NutrientSelectionValues.Where(x => x.AnimalTypeIds.Contains(animalTypeId));
             
             // Readable nutrients are matched to selection values by id and ordered by Sequence.
             // The join on the constant key 1 is a cross product with the value types: 3 nutrients
             // and 2 types give 6 candidates. A candidate stays if its selection value shows that
             // type or the pair is required. Union then adds any required pairs that are not yet
             // present, after the selected ones, including pairs whose nutrient was not readable
             // or not selected.
             listWithConstraintTypesResult = nutrients
                 .Join(relevantSelectionValues, nutrient => nutrient.Id, selectionValue => selectionValue.NutrientId, (nutrient, selectionValue) => new { nutrient, selectionValue })
                 .OrderBy(a => a.selectionValue.Sequence)
                 .Join(nutrientValueTypes, a => 1, constraintType => 1, (a, constraintType) => new { a, constraintType })
                 .Where(a => a.a.selectionValue.ShowForType(a.constraintType) || requiredNutrientWithConstraints.Contains((a.a.nutrient.Id, a.constraintType.Name)))
                 .Select(a => (a.a.nutrient.Id, a.constraintType.Name))
                 .Union(requiredNutrientWithConstraints).ToList();
         }
         else
         {
             // Without selection values, every readable nutrient, ordered by Code, is crossed with
             // every supported value type. Required pairs are not added in this branch.
             listWithConstraintTypesResult = nutrients
                 .OrderBy(nutrient => nutrient.Code)
                 .Join(nutrientValueTypes, nutrient => 1, constraintType => 1, (nutrient, constraintType) => (nutrient.Id, constraintType.Name))
                 .ToList();
         }
         
         // The list object itself goes to the helper together with the required pairs and the dry
         // matter nutrient id, so any change the helper makes to it is what this method returns.
         CompareRecipeHelper.ApplyNutrientFilters(listWithConstraintTypesResult, requiredNutrientWithConstraints, sharedState, ApplicationSettings.SystemNutrientDryMatterId);
         return listWithConstraintTypesResult;
    }
    
    private void BuildFormulaAnalysisRows(CompareRecipeAnalysisRowCollection compareAnalysisRows, CompareRecipeSharedState sharedState, List<(int NutrientId, string ConstraintTypeName)> nutrientsWithConstraintTypes, int unitSystemId, List<SwingNutrientConstraint> sourceSwingConstraints, List<SwingNutrientConstraint> targetSwingConstraints)
    {
        // Three left joins: the analysis value by nutrient id, the formula constraint by nutrient
        // id and value type, and the swing constraint by nutrient id. A missing match becomes a
        // placeholder carrying the pair's ids, so the row setters never receive null.
        var sourceFull = from nutrientWithConstraintType in nutrientsWithConstraintTypes
                join analysisValue in sharedState.SourceFormula.Analysis 
                    on nutrientWithConstraintType.NutrientId equals analysisValue.NutrientId 
                    into leftJoined1
                from analysisValue in leftJoined1.DefaultIfEmpty()
                join nutrientConstraint in sharedState.SourceFormula.FormulaNutrientConstraints 
                    on (nutrientWithConstraintType.NutrientId, nutrientWithConstraintType.ConstraintTypeName) equals (nutrientConstraint.NutrientId, nutrientConstraint.ConstraintTypeName) 
                    into leftJoined2
                from nutrientConstraint in leftJoined2.DefaultIfEmpty()
                join swingConstraint in sourceSwingConstraints
                    on nutrientWithConstraintType.NutrientId equals swingConstraint.NutrientId 
                    into leftJoined3
                from swingConstraint in leftJoined3.DefaultIfEmpty()
                select new
                {
                    // The placeholder analysis value takes the working unit system, so an empty
                    // source value is still tied to the same unit system as the rows.
                    AnalysisValue = (analysisValue ?? new AnalysisValue { NutrientId = nutrientWithConstraintType.NutrientId, UnitSystemId = unitSystemId }),
                    NutrientConstraint = (nutrientConstraint ?? new NutrientConstraint { NutrientId = nutrientWithConstraintType.NutrientId, ConstraintTypeName = nutrientWithConstraintType.ConstraintTypeName }),
                    SwingNutrientConstraint = (swingConstraint ?? new SwingNutrientConstraint { NutrientId = nutrientWithConstraintType.NutrientId }),
                    RowKey = nutrientWithConstraintType,
                };
         
        // Built the same way as the source query, but from the target formula and the target swing
        // constraints. Both queries are deferred until they are enumerated.
        var fullTarget = from nutrientWithConstraintType in nutrientsWithConstraintTypes
                join analysisValue in sharedState.TargetFormula.Analysis 
                    on nutrientWithConstraintType.NutrientId equals analysisValue.NutrientId 
                    into leftJoined1
                from analysisValue in leftJoined1.DefaultIfEmpty()
                join nutrientConstraint in sharedState.TargetFormula.FormulaNutrientConstraints 
                    on (nutrientWithConstraintType.NutrientId, nutrientWithConstraintType.ConstraintTypeName) equals (nutrientConstraint.NutrientId, nutrientConstraint.ConstraintTypeName) 
                    into leftJoined2
                from nutrientConstraint in leftJoined2.DefaultIfEmpty()
                join swingConstraint in targetSwingConstraints
                    on nutrientWithConstraintType.NutrientId equals swingConstraint.NutrientId 
                    into leftJoined3
                from swingConstraint in leftJoined3.DefaultIfEmpty()
                select new
                {
                    AnalysisValue = (analysisValue ?? new AnalysisValue { NutrientId = nutrientWithConstraintType.NutrientId, UnitSystemId = unitSystemId }),
                    NutrientConstraint = (nutrientConstraint ?? new NutrientConstraint { NutrientId = nutrientWithConstraintType.NutrientId, ConstraintTypeName = nutrientWithConstraintType.ConstraintTypeName }),
                    SwingNutrientConstraint = (swingConstraint ?? new SwingNutrientConstraint { NutrientId = nutrientWithConstraintType.NutrientId }),
                    RowKey = nutrientWithConstraintType,
                };
        
        // ToDictionary needs each pair to appear only once in the target query. A repeated pair,
        // such as two target analysis values for one nutrient, makes it throw.
        var targetLookup = fullTarget.ToDictionary(x => x.RowKey, x => x);

        // Enumerating the source query here produces one row per source entry, in pair-list order,
        // so the source side decides which rows exist and in what order.
        foreach (var sourceRow in sourceFull)
        {
            var item = new CompareRecipeAnalysisRow(sourceRow.AnalysisValue.Nutrient, sourceRow.NutrientConstraint.ConstraintType).SetSourceAnalysisValues(sourceRow.AnalysisValue, sourceRow.NutrientConstraint, sourceRow.SwingNutrientConstraint);
            // Both queries start from the same pair list, so a target entry is normally found.
            // When it is not, the row keeps only its source values.
            if (targetLookup.TryGetValue(sourceRow.RowKey, out var targetRow))
            {
                item.SetTargetAnalysisValues(targetRow.AnalysisValue, targetRow.NutrientConstraint, targetRow.SwingNutrientConstraint);
            }

            compareAnalysisRows.Add(item);
        }
    }
    
    /// <summary>
    /// The candidate types come from the source formula's LiquidRecipe setting, in that helper's
    /// order. A type is kept when either formula supports it.
    /// </summary>
    private List<BestmixFormulaNutrientValueType> GetNutrientValueTypes(Formula sourceFormula, Formula targetFormula)
    {
        var nutrientValueTypes = new List<BestmixFormulaNutrientValueType>();
        
        var sourceNutrientValueTypeNames = this.GetNutrientValueTypeNamesForFormula(sourceFormula);
        var targetNutrientValueTypeNames = this.GetNutrientValueTypeNamesForFormula(targetFormula);

        foreach (var nutrientValueType in FormulaNutrientConstraintHelper.GetAll(sourceFormula.LiquidRecipe))
        {
            if (sourceNutrientValueTypeNames.Contains(nutrientValueType.Name) || targetNutrientValueTypeNames.Contains(nutrientValueType.Name))
            {
                nutrientValueTypes.Add(nutrientValueType);
            }
        }

        // OnRef is dropped if either formula has an invalid reference nutrient and value, so
        // neither side shows reference-based values.
        if (sourceFormula.HasInvalidReferenceNutrientAndValue || targetFormula.HasInvalidReferenceNutrientAndValue)
        {
            nutrientValueTypes.Remove(BestmixFormulaNutrientValueType.OnRef);
        }

        // OnVolume is dropped unless both formulas have a density.
        if (sourceFormula.Density == null || targetFormula.Density == null)
        {
            nutrientValueTypes.Remove(BestmixFormulaNutrientValueType.OnVolume);
        }

        return nutrientValueTypes;
    }

    /// <summary>
    /// A formula with absolute composition or a feeding rate gets all types if it is formulated as
    /// a concentrate, otherwise the non-concentrate types. Without either, it gets all non-absolute
    /// types for a concentrate, or the plain non-absolute set otherwise.
    /// </summary>
    private List<string> GetNutrientValueTypeNamesForFormula(Formula formula)
    {
        var nutrientValueTypes = (formula.HasAbsoluteComposition || formula.HasFeedingRate) 
            ? (formula.FormulateAsConcentrate ? FormulaNutrientConstraintHelper.GetAll(formula.LiquidRecipe) : FormulaNutrientConstraintHelper.GetAllNonConcentrate(formula.LiquidRecipe)) 
            : (formula.FormulateAsConcentrate ? FormulaNutrientConstraintHelper.GetAllNonAbsolute(formula.LiquidRecipe) : FormulaNutrientConstraintHelper.GetNonAbsolute(formula.LiquidRecipe));
        // Only names are returned, because the caller matches value types by Name rather than by
        // instance.
        return nutrientValueTypes.Select(x=> x.Name).ToList();
    }
}
