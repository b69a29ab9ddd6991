/*
 * Builds the rows for a batch "replace materials" action on multiblend recipes, one row per
 * old-to-new material swap per selected recipe. Execute reads the client-side
 * RecipeMultiblendSharedState and the JSON argument, then keeps only the selected recipes from the
 * current dimension. For each recipe it narrows the requested swaps to allowed ones.
 * GetConstraintListForReplaceMaterials then builds constraint objects, using UpdateVisualValues to
 * scale values and MapConstraints to copy them. CreateBatchProcessingReplaceMaterialsRow turns
 * those constraints into rows with a proposed result, and all rows are returned as one JSON list.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.BatchProcessing;
using Bestmix.Business.Helpers.BatchProcessing.RecipeChangeComposition;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendCalculateReplaceCompositionRows", false)]
public class RecipeMultiblendCalculateReplaceCompositionRows : BestmixSharedFunctionExecutor<Configuration>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(RecipeMultiblendCalculateReplaceCompositionRows)} requires RecipeMultiblendSharedState");
        // The direct cast throws if the pass-through object is of any other type.
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
        
        var replaceMaterialArg = args.Json.FromJson<CalculateBatchProcessingReplaceMaterialsRowArg>();
        Ensure.That(replaceMaterialArg != null, $"SharedFunction {nameof(RecipeMultiblendCalculateReplaceCompositionRows)} requires {nameof(CalculateBatchProcessingChangeCompositionPerRecipeRowArg)}");
        
        // Recipe ids selected in the first object collection; formulas outside this list are never
        // processed.
        var mainRecipeIds = Entity.Selections.ObjectCollection1.EntityIds.ToList();
        
        // Any action name other than TakeOverAmount counts as false here.
        var takeOverAmount = replaceMaterialArg.ActionName == BestmixBatchProcessingReplaceMaterialsActions.TakeOverAmount.Name;
        var materialsWithReplaceWithTypedIds = replaceMaterialArg.MaterialWithReplaceWithTypedIds.Select(x => (x.MaterialTypedId, x.NewMaterialTypedId)).ToList();
        // Stays null when the argument carries no replacement recipes. When it is not null, every
        // recipe-type new material must be a key in it, because the filter below indexes it
        // directly.
        var replacementRecipeTypedIdsWithFormulaMasterGuid = replaceMaterialArg.ReplacementRecipeTypedIdsWithFormulaMasterGuid?.ToDictionary(x => x.Item1, x => x.Item2); 
        
        // Syncs the shared state before the dimension data is read, so the formulas below reflect
        // its current contents.
        await sharedState.SyncDataForOptimization();
        // ReSharper disable once EntityStateThereShouldBeOnlyOneRequestMatchInQuery
        var formulaDataForRecipesToProcess = (await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId)).Formulas.Values
                                .Where(x => x.IsRecipe && mainRecipeIds.Contains(x.Id)).ToList();
        
        var batchProcessingRows = new List<BatchProcessingChangeCompositionPerRecipeRow>();
        
        // Groups the new materials by customer id so each recipe is offered only the materials
        // matching its customer.
        var newMaterialTypedIdsByCustomerId = BaseBatchProcessingRecipeChangeCompositionHelper.DetermineCustomerIdsForMaterials(materialsWithReplaceWithTypedIds.Select(x => x.Item2).ToList(), BusinessServices);
        
        foreach (var formulaData in formulaDataForRecipesToProcess)
        {
            // The -1 entry is used for every recipe. A recipe with CustomerId 7, for example, is
            // offered the -1 materials plus the materials under key 7.
            var materialTypedIdsFromNewMaterialCustomerId = newMaterialTypedIdsByCustomerId[-1];
            if(formulaData.CustomerId != -1) materialTypedIdsFromNewMaterialCustomerId = materialTypedIdsFromNewMaterialCustomerId.Concat(newMaterialTypedIdsByCustomerId[formulaData.CustomerId]);
            
            var newMaterialsTypedIdsPossibleToReplace = materialTypedIdsFromNewMaterialCustomerId.Where(x => 
                                                      {
                                                          // True when the new material is the very recipe
                                                          // being processed, which would make the recipe
                                                          // contain itself.
                                                          var isRecipeAndTheProcessRecipe = x.DomainTypeName == BestmixDomainType.Recipe.Name && x.Id == formulaData.Id;
                                                          var isRecipeAndFormulaMasterGuidIsInSubRecipes = x.DomainTypeName == BestmixDomainType.Recipe.Name && replacementRecipeTypedIdsWithFormulaMasterGuid != null &&
                                                                                                           replacementRecipeTypedIdsWithFormulaMasterGuid[x] == formulaData.Model.ListFormula.Cast<ListRecipe>().FormulaMasterGuid;
                                                          // A candidate is dropped if either recipe test
                                                          // matches. Non-recipe materials always pass.
                                                          return !(isRecipeAndTheProcessRecipe || isRecipeAndFormulaMasterGuidIsInSubRecipes);
                                                      }).ToList();
            
            // A requested pair that fails either test is silently skipped for this recipe only, so
            // a recipe can end up with no rows.
            var materialsToChangeInComposition = materialsWithReplaceWithTypedIds.Where(x => 
                        formulaData.Composition.Find(x.MaterialTypedId) != null /*Is existing in Old Recipe */
                        && newMaterialsTypedIdsPossibleToReplace.Contains(x.NewMaterialTypedId)/*Do not allow recipe swap between subrecipe formula master*/
                    ).ToList();
            
            var materialConstraints = await GetConstraintListForReplaceMaterials(formulaData, materialsToChangeInComposition);
            
            var batchProcessingRow = CreateBatchProcessingReplaceMaterialsRow(formulaData, materialConstraints, takeOverAmount);
            
            batchProcessingRows.AddRange(batchProcessingRow);
        }
        // Rows from all recipes are flattened into one list before serialization.
        return FunctionResponse.Ok((new FunctionArgument()).WithJsonObject(batchProcessingRows));
    }
    
    /// <summary>
    /// Each returned constraint carries the new material's type and id. Its values come from the
    /// recipe's existing constraint on the new material if there is one, otherwise from the old
    /// material's constraint.
    /// </summary>
    private async Task<List<BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint>> GetConstraintListForReplaceMaterials(FormulaData formulaData, List<(NorrorelTypedId MaterialTypedId, NorrorelTypedId newMaterialTypedId)> materialsToChangeInComposition)
    {
        var constraintList = new List<BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint>();
        
        foreach (var materialConstraintPair in materialsToChangeInComposition)
        {
            var newMaterialConstraint = formulaData.MaterialConstraints.Find(materialConstraintPair.newMaterialTypedId);
            var materialConstraint = formulaData.MaterialConstraints.Find(materialConstraintPair.MaterialTypedId);
                    
            // Created before the null check below and simply discarded when the pair is skipped.
            var changeCompositionConstraint = new BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint(materialConstraintPair.newMaterialTypedId.DomainTypeName, materialConstraintPair.newMaterialTypedId.Id);

            // A pair is skipped when the old material has no constraint, even if the new material
            // has one.
            if(materialConstraint == null) continue;

            if (newMaterialConstraint != null)
            {
                // Visual values are written onto the formula's own constraint object before being
                // copied.
                await UpdateVisualValues(newMaterialConstraint, formulaData);
                MapConstraints(changeCompositionConstraint, newMaterialConstraint);
            }
            else
            {
                await UpdateVisualValues(materialConstraint, formulaData);	
                MapConstraints(changeCompositionConstraint, materialConstraint);
            }
            
            constraintList.Add(changeCompositionConstraint);
        }
        
        return constraintList;
    }
    
    /// <summary>
    /// Public, with two optional parameters. materialsTypedIds limits rows to constraints whose
    /// MaterialTypedId it contains, and changeResult turns every NoAction result into Update.
    /// </summary>
    public List<BatchProcessingChangeCompositionPerRecipeRow> CreateBatchProcessingReplaceMaterialsRow(
        FormulaData formulaData, 
        List<BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint> materialConstraints, 
        bool takeOverAmount, 
        List<NorrorelTypedId> materialsTypedIds = null,
        bool changeResult = false)
    {
        var rows = new List<BatchProcessingChangeCompositionPerRecipeRow>();

        foreach (var materialConstraint in (materialsTypedIds == null ? materialConstraints : materialConstraints.Where(x => materialsTypedIds.Contains(x.MaterialTypedId))))
        {
            var use = materialConstraint.Use;
            // With Use false, both names are Replace. With Use true and takeOverAmount true, the
            // result is ReplaceAndAddTo and the alternate is NoAction. With Use true and
            // takeOverAmount false, those two swap.
            var changeCompositionResultName = !use ? BestmixChangeCompositionResult.Replace.Name :
                                                        takeOverAmount
                                                            ? BestmixChangeCompositionResult.ReplaceAndAddTo.Name
                                                            : BestmixChangeCompositionResult.NoAction.Name;
            
            var alternateChangeCompositionResultName = !use
                ? BestmixChangeCompositionResult.Replace.Name
                : takeOverAmount
                    ? BestmixChangeCompositionResult.NoAction.Name
                    : BestmixChangeCompositionResult.ReplaceAndAddTo.Name;
            
            // Depends only on formulaData, so every row of one recipe gets the same value.
            var possibleConstraintTypesFilterValue = BaseBatchProcessingRecipeChangeCompositionHelper.GetConstraintTypesFilterValue(formulaData, false, BusinessServices);
            
            // Example with Use true, takeOverAmount false and changeResult true: the result
            // NoAction becomes Update, and the alternate stays ReplaceAndAddTo.
            var row = new BatchProcessingChangeCompositionPerRecipeRow
            {
                AlternateChangeCompositionResultName = changeResult && alternateChangeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name ? BestmixChangeCompositionResult.Update.Name : alternateChangeCompositionResultName,
                ChangeCompositionResultName = changeResult && changeCompositionResultName == BestmixChangeCompositionResult.NoAction.Name ? BestmixChangeCompositionResult.Update.Name : changeCompositionResultName,
                
                RecipeId = formulaData.RecipeId,
                MaterialTypeName = materialConstraint.MaterialTypeName,
                MaterialId = materialConstraint.Id,
                PossibleConstraintTypesFilterValue = possibleConstraintTypesFilterValue,
                TakeOverAmount = takeOverAmount,
            };

            row.MaterialConstraint = materialConstraint;
            // False only when the final result is NoAction, which needs Use true, takeOverAmount
            // false and changeResult false.
            row.IsRowChanged = row.ChangeCompositionResultName != BestmixChangeCompositionResult.NoAction.Name;
            
            rows.Add(row);
        }

        return rows;
    }
    /// <summary>
    /// Scales all six stored bounds of the constraint by one factor derived from its constraint
    /// type and the formula.
    /// </summary>
    private async Task UpdateVisualValues(MaterialConstraint materialConstraint, FormulaData formula)
    {
        var visualValuesHelper = new FormulaDataVisualValuesHelper(BusinessServices);
        
        // Both converters are loaded again on every call, once per constraint.
        var unitConverterComposition = await visualValuesHelper.GetUnitConverterComposition();
        var unitConverterNutrient = await visualValuesHelper.GetUnitConverterNutrient();
        var multiblendCalculateHelper = new FormulaDataCalculateCompositionAmountsHelper(BusinessServices, visualValuesHelper);

        // The formula is passed for both formula arguments. The factor depends on the constraint
        // type and the two unit converters.
        var factor = multiblendCalculateHelper.MaterialConstraintFactor(formula,
                                                                        formula,
                                                                        materialConstraint.ConstraintType,
                                                                        unitConverterComposition,
                                                                        unitConverterNutrient);

        // A null result falls back to 1, which leaves the visual values equal to the raw ones.
        factor = visualValuesHelper.ApplyFactor100(formula, factor, materialConstraint.ConstraintType.IsAbsOrDmConstraint()) ?? 1;

        // For example, a Minimum of 2 with a factor of 10 gives a VisualMinimum of 20. A null
        // Minimum stays null if the property is nullable.
        materialConstraint.VisualMinimum = materialConstraint.Minimum * factor;
        materialConstraint.VisualMaximum = materialConstraint.Maximum * factor;
        materialConstraint.VisualLowerLimit = materialConstraint.LowerLimit * factor;
        materialConstraint.VisualUpperLimit = materialConstraint.UpperLimit * factor;
        materialConstraint.VisualRootMinimum = materialConstraint.RootMinimum * factor;
        materialConstraint.VisualRootMaximum = materialConstraint.RootMaximum * factor;
    }
    
    /// <summary>
    /// Copies the constraint type name, the use flag, the four raw bounds and their four visual
    /// counterparts. The visual root values are computed above but stay on the source object.
    /// </summary>
    private void MapConstraints(BatchProcessingChangeCompositionMaterialRow.ChangeCompositionMaterialConstraint changeCompositionConstraint, MaterialConstraint materialConstraint)
    {
        changeCompositionConstraint.ConstraintTypeName = materialConstraint.ConstraintTypeName;
        changeCompositionConstraint.Use = materialConstraint.Use;
        changeCompositionConstraint.Minimum = materialConstraint.Minimum;
        changeCompositionConstraint.Maximum = materialConstraint.Maximum;
        changeCompositionConstraint.LowerLimit = materialConstraint.LowerLimit;
        changeCompositionConstraint.UpperLimit = materialConstraint.UpperLimit;
        changeCompositionConstraint.VisualMinimum = materialConstraint.VisualMinimum;
        changeCompositionConstraint.VisualMaximum = materialConstraint.VisualMaximum;
        changeCompositionConstraint.VisualLowerLimit = materialConstraint.VisualLowerLimit;
        changeCompositionConstraint.VisualUpperLimit = materialConstraint.VisualUpperLimit;
    }
}
