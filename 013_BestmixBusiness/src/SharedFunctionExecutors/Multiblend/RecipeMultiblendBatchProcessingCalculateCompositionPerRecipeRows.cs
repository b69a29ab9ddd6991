/*
 * Builds, for each selected main recipe, the batch-processing rows that show how its composition
 * changes when a given set of materials is added or adjusted. Execute reads the client-side shared
 * state and the JSON arguments, groups the incoming materials by customer, syncs the optimization
 * data and walks the selected recipes' formula data in selection order. For each recipe it drops
 * materials that refer to the recipe itself, creates constraints for materials not yet present and
 * clones those already used, copies limits from an optional source ingredient, scales the visual
 * values and asks the helper to build rows. The helper field is created and initialized inside
 * Execute before any per-recipe work, because UpdateVisualValuesOfComposition depends on it. The
 * per-recipe list of already-used materials is stored on Entity.JsonObject, and the rows are
 * returned as JSON.
 */
using System;
using Newtonsoft.Json;
using System.Linq;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Business.Helpers.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend
{
    [ExecutesSharedFunction("RecipeMultiblendBatchProcessingCalculateCompositionPerRecipeRows")]
    public class RecipeMultiblendBatchProcessingCalculateCompositionPerRecipeRows : BestmixSharedFunctionExecutor<Configuration>
    {
        /// <summary>
        /// Assigned and initialized inside Execute before the recipe loop;
        /// UpdateVisualValuesOfComposition reads it, so that method only works after Execute has
        /// set it up.
        /// </summary>
        private RecipeMultiblendBatchProcessingChangeCompositionHelper _batchProcessingHelper;

        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, $"SharedFunction RecipeMultiblendBatchProcessingCalculateCompositionPerRecipeRows requires RecipeMultiblendSharedState");

            var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
            var customArgs = args.Json.FromJson<CalculateBatchProcessingChangeCompositionPerRecipeRowArg>();
            // Chooses the mode: true recalculates only the constraints the recipe already has,
            // while false or null also adds constraints for materials that are not yet in the
            // recipe.
            var calculateForChangeMaterialConstraints = args.Bool ?? false;
            Ensure.That(customArgs != null, $"SharedFunction RecipeMultiblendBatchProcessingCalculateCompositionPerRecipeRows requires CalculateBatchProcessingChangeCompositionPerRecipeRowArg");

            // Selected recipe ids; the hash set removes duplicates, and its enumeration order
            // becomes the output order through indexMap below.
            var mainRecipeIds = Entity.Selections.ObjectCollection1.EntityIds.ToHashSet();

            var materialTypedIds = customArgs.MaterialTypedIds;
            // Null when no recipe list is supplied. When it is non-null, every recipe material
            // offered must be a key here, because the indexer used in the filter below throws on a
            // missing key. Duplicate typed ids make ToDictionary throw.
            var recipeTypedIdsWithFormulaMasterGuid = customArgs.RecipeTypedIdsWithFormulaMasterGuid?.ToDictionary(x => x.Item1, x => x.Item2);
            var useConstraintsOfIngredientId = customArgs.UseConstraintsOfIngredientId;
            var defaultAbsoluteConstraintTypeName = customArgs.DefaultAbsoluteConstraintTypeName;
            var defaultPercentualConstraintTypeName = customArgs.DefaultPercentualConstraintTypeName;

            var batchProcessingRows = new List<BatchProcessingChangeCompositionPerRecipeRow>();

            // Lookup from customer id to material typed ids; the -1 bucket is offered to every
            // recipe, and a missing key yields an empty sequence rather than an exception.
            var materialTypedIdsByCustomerId = DetermineCustomerIdsForMaterials(materialTypedIds, BusinessServices);

            await sharedState.SyncDataForOptimization();

            var dimensionData = await sharedState.Dimensions.GetDimensionData(sharedState.CurrentDimensionId);
            // Maps each selected id to its position. For example, the selection 12, 7, 30 gives
            // {12:0, 7:1, 30:2}, so the formulas below come out as 12, 7, 30 whatever the
            // dictionary's order.
            var indexMap = mainRecipeIds.Select((value, index) => new
                {
                    value,
                    index
                })
                .ToDictionary(x => x.value, x => x.index);

            // Keeps only recipe formulas that are in the selection; a selected id with no formula
            // in the current dimension produces no rows.
            var formulaDataList = dimensionData.Formulas.Values
                .Where(x => x.IsRecipe && mainRecipeIds.Contains(x.Id))
                .OrderBy(x => indexMap[x.Id])
                .ToList();

            var _applicationSettings = new ApplicationSettings(BusinessServices.Context);
            _batchProcessingHelper = new RecipeMultiblendBatchProcessingChangeCompositionHelper(BusinessServices);
            await _batchProcessingHelper.Initialize();

            var materialTypeIdUsedByRecipeId = new Dictionary<int, List<NorrorelTypedId>>();

            foreach (var formulaData in formulaDataList)
            {

                // The source ingredient's constraint inside this recipe, whose limits are copied
                // onto other constraints later. It is null when no ingredient id was given, and
                // Find also yields null when the recipe lacks that ingredient.
                var useConstraintsOfIngredient = useConstraintsOfIngredientId.HasValue ?
                    formulaData.MaterialConstraints.Find(NorrorelTypedId.Create(BestmixDomainType.Ingredient.Name, useConstraintsOfIngredientId)) :
                    null;

                // For a recipe of customer 5 this becomes the -1 materials plus customer 5's
                // materials; a recipe with customer -1 gets only the shared bucket.
                var materialsTypedIdsIncommingFromCustomer = materialTypedIdsByCustomerId[-1];
                if (formulaData.CustomerId != -1)
                    materialsTypedIdsIncommingFromCustomer = materialsTypedIdsIncommingFromCustomer.Concat(materialTypedIdsByCustomerId[formulaData.CustomerId]);

                var materialsTypedIdsPossibleToAdd = materialsTypedIdsIncommingFromCustomer
                    .Where(x =>
                    {
                        // A recipe must not be offered into itself, neither by its own id nor
                        // through another recipe with the same FormulaMasterGuid. The master-guid
                        // check is skipped when no map was supplied.
                        var isRecipeWithSameId = x.DomainTypeName == BestmixDomainType.Recipe.Name && x.Id == formulaData.Id;

                        var isRecipeWithSameMasterGuid =
                            x.DomainTypeName == BestmixDomainType.Recipe.Name &&
                            recipeTypedIdsWithFormulaMasterGuid != null &&
                            recipeTypedIdsWithFormulaMasterGuid[x] == ((ListRecipe)formulaData.Model.ListFormula).FormulaMasterGuid;

                        return !(isRecipeWithSameId || isRecipeWithSameMasterGuid);
                    })
                    .ToList();

                // Highest existing sequence, or 0 when the recipe has no constraints. With
                // existing sequences 1, 2 and 5, the new constraints get 6, 7 and so on.
                int sequence = formulaData.MaterialConstraints.Select(x => x.Sequence).DefaultIfEmpty().Max();
                var defaultConstraintTypeName = CheckDefaultConstraintTypeName(formulaData, defaultAbsoluteConstraintTypeName, defaultPercentualConstraintTypeName);

                #region Automatically Added

                // Only materials the recipe does not contain yet. The ++sequence inside Select
                // runs once per item, because ToList materializes the query a single time, so the
                // numbers stay fixed.
                var materialsToAddToCompositionOfNewRecipe = materialsTypedIdsPossibleToAdd
                      .Where(x => formulaData.MaterialConstraints.Find(x) is null)
                      .Select(x => new MaterialConstraint(x)
                      {
                          Use = true,
                          Sequence = ++sequence,
                          ConstraintTypeName = defaultConstraintTypeName,
                          IsActiveProduct = x.DomainTypeName == BestmixDomainType.Product.Name
                      }).ToList();

                #endregion Automatically Added

                #region Calculate for ChangeMaterialConstraints

                // Materials the recipe already uses that are also among the incoming ones. The
                // code works on clones so that later edits (Use, copied limits, visual values) go
                // to these copies rather than to the constraint objects held by formulaData.
                var materialsUsedInRecipe = formulaData.MaterialConstraints
                    .Where(x => materialsTypedIdsPossibleToAdd.Contains(x.MaterialTypedId))
                    .Select(x => x.Clone())
                    .ToList();

                materialsUsedInRecipe.ForEach(x => x.Use = true);

                // Records only the pre-existing materials per recipe. This list goes to the helper
                // and ends up on Entity.JsonObject.
                materialTypeIdUsedByRecipeId.Add(formulaData.Id, materialsUsedInRecipe.Select(x => x.MaterialTypedId).ToList());
                // In change mode only the existing constraints are processed; otherwise the new
                // constraints come first, followed by the existing ones.
                var materialConstraintsAll = calculateForChangeMaterialConstraints ? materialsUsedInRecipe : materialsToAddToCompositionOfNewRecipe.Union(materialsUsedInRecipe).ToList();

                #endregion Calculate for ChangeMaterialConstraints

                // Limits are copied only onto the set that matters in the current mode. In add
                // mode the existing constraints keep their own limits.
                if (calculateForChangeMaterialConstraints)
                    UpdateMaterialConstraintsFromUseConstraintsOfIngredient(useConstraintsOfIngredient, materialsUsedInRecipe);
                else
                    UpdateMaterialConstraintsFromUseConstraintsOfIngredient(useConstraintsOfIngredient, materialsToAddToCompositionOfNewRecipe);

                // Runs after the limits are copied, since the visual values are derived from
                // Minimum, Maximum and the other limit values.
                await UpdateVisualValuesOfComposition(formulaData, materialConstraintsAll);

                var batchProcessingRowsForFormula = await _batchProcessingHelper.CreateBatchProcessingChangeCompositionRow(formulaData,
                        materialConstraintsAll,
                        customArgs.TranslatedEnumKey,
                        false,
                        useConstraintsOfIngredient?.MaterialTypedId,
                        _applicationSettings.ReferenceExternalConstraintId,
                        materialTypeIdUsedByRecipeId[formulaData.Id]);

                batchProcessingRows.AddRange(batchProcessingRowsForFormula);
            }

            // Exposes which existing materials each recipe uses through the entity, separately
            // from the rows that are returned in the response.
            Entity.JsonObject = materialTypeIdUsedByRecipeId;

            return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(batchProcessingRows));
        }

        /// <summary>
        /// Fills the Visual* values of each constraint by scaling its limits with a factor that the
        /// helper derives from the recipe and the constraint type.
        /// </summary>
        private async Task UpdateVisualValuesOfComposition(FormulaData formulaData, IEnumerable<MaterialConstraint> materialsToAddToCompositionOfNewRecipe)
        {
            foreach (var materialToAddToComposition in materialsToAddToCompositionOfNewRecipe)
            {
                // UI purpose Base on 100% composition
                var recipeConstraintFactorApplied100 = await _batchProcessingHelper.MaterialConstraintFactorApplied100(formulaData, materialToAddToComposition.ConstraintType);

                // For example, a factor of 0.5 turns a Minimum of 10 into a VisualMinimum of 5.
                // The same factor is applied to all six values.
                materialToAddToComposition.VisualMinimum = materialToAddToComposition.Minimum * recipeConstraintFactorApplied100;
                materialToAddToComposition.VisualMaximum = materialToAddToComposition.Maximum * recipeConstraintFactorApplied100;
                materialToAddToComposition.VisualLowerLimit = materialToAddToComposition.LowerLimit * recipeConstraintFactorApplied100;
                materialToAddToComposition.VisualUpperLimit = materialToAddToComposition.UpperLimit * recipeConstraintFactorApplied100;
                materialToAddToComposition.VisualRootMinimum = materialToAddToComposition.RootMinimum * recipeConstraintFactorApplied100;
                materialToAddToComposition.VisualRootMaximum = materialToAddToComposition.RootMaximum * recipeConstraintFactorApplied100;
            }
        }

        /// <summary>
        /// Overwrites type, Use and the four limits of each target constraint with those of the
        /// source ingredient's constraint; it does nothing when that source is null.
        /// </summary>
        private void UpdateMaterialConstraintsFromUseConstraintsOfIngredient(MaterialConstraint useConstraintsOfIngredient, List<MaterialConstraint> materialsToAddToCompositionOfNewRecipe)
        {
            if (useConstraintsOfIngredient != null)
            {
                foreach (var materialToAddToComposition in materialsToAddToCompositionOfNewRecipe)
                {
                    materialToAddToComposition.ConstraintTypeName = useConstraintsOfIngredient.ConstraintTypeName;
                    materialToAddToComposition.Use = useConstraintsOfIngredient.Use;
                    materialToAddToComposition.Minimum = useConstraintsOfIngredient.Minimum;
                    materialToAddToComposition.Maximum = useConstraintsOfIngredient.Maximum;
                    materialToAddToComposition.LowerLimit = useConstraintsOfIngredient.LowerLimit;
                    materialToAddToComposition.UpperLimit = useConstraintsOfIngredient.UpperLimit;

                    // A constraint linked to a command gets flagged, so that the copied limits or
                    // min/max count as overriding the framework-provided values.
                    if (materialToAddToComposition.LimitsCommandId != null)
                        materialToAddToComposition.IsLimitsFrameworkValueOverwritten = true;
                    if (materialToAddToComposition.MinMaxCommandId != null)
                        materialToAddToComposition.IsMinMaxFrameworkValueOverwritten = true;
                }
            }

        }

        /// <summary>
        /// Loads each requested material from the list-object cache by domain type and pairs its
        /// typed id with its customer id. Only Ingredient, Recipe, Product and ProductMaster ids
        /// are looked up; ids of other types contribute nothing.
        /// </summary>
        private static ILookup<int, NorrorelTypedId> DetermineCustomerIdsForMaterials(List<NorrorelTypedId> materialTypedIds, BestmixSharedBusinessServices _services)
        {
            var materialTypedIdsWithCustomerIds = new List<(NorrorelTypedId, int)>();

            if (materialTypedIds.Any(x => x.DomainTypeName == BestmixDomainType.Ingredient.Name))
                _services.ListObjectCache.Get<ListIngredient>(materialTypedIds.Where(x => x.DomainTypeName == BestmixDomainType.Ingredient.Name).Select(x => x.Id))
                    .ForEach(x => materialTypedIdsWithCustomerIds.Add((NorrorelTypedId.Create(x.MaterialTypeName, x.Id), x.CustomerId)));

            if (materialTypedIds.Any(x => x.DomainTypeName == BestmixDomainType.Recipe.Name))
                _services.ListObjectCache.Get<ListRecipe>(materialTypedIds.Where(x => x.DomainTypeName == BestmixDomainType.Recipe.Name).Select(x => x.Id))
                    .ForEach(x => materialTypedIdsWithCustomerIds.Add((NorrorelTypedId.Create(x.MaterialTypeName, x.Id), x.CustomerId)));

            if (materialTypedIds.Any(x => x.DomainTypeName == BestmixDomainType.Product.Name))
                _services.ListObjectCache.Get<ListProduct>(materialTypedIds.Where(x => x.DomainTypeName == BestmixDomainType.Product.Name).Select(x => x.Id))
                    .ForEach(x => materialTypedIdsWithCustomerIds.Add((NorrorelTypedId.Create(x.MaterialTypeName, x.Id), x.CustomerId)));

            if (materialTypedIds.Any(x => x.DomainTypeName == BestmixDomainType.ProductMaster.Name))
                _services.ListObjectCache.Get<ListProductMaster>(materialTypedIds.Where(x => x.DomainTypeName == BestmixDomainType.ProductMaster.Name).Select(x => x.Id))
                    .ForEach(x => materialTypedIdsWithCustomerIds.Add((NorrorelTypedId.Create(BestmixDomainType.ProductMaster.Name, x.Id), x.CustomerId)));

            return materialTypedIdsWithCustomerIds.ToLookup(x => x.Item2, x => x.Item1);
        }

        /// <summary>
        /// Chooses the default constraint type for new constraints: the absolute default for
        /// absolute-composition recipes, otherwise the percentual default.
        /// </summary>
        private string CheckDefaultConstraintTypeName(FormulaData recipe, string defaultAbsoluteConstraintTypeName, string defaultPercentualConstraintTypeName)
        {
            var constraintTypeName = recipe.HasAbsoluteComposition ? defaultAbsoluteConstraintTypeName : defaultPercentualConstraintTypeName;

            // Reference-based types need a reference nutrient. Without one, an absolute recipe
            // falls back to Amount and a percentual recipe to Absolute; for example, AmountRef on
            // a percentual recipe with no ReferenceNutrientId becomes Absolute.
            if (constraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRef.Name ||
                constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRef.Name ||
                constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name)
            {
                if (!recipe.ReferenceNutrientId.HasValue)
                    constraintTypeName = recipe.HasAbsoluteComposition ? BestmixFormulaMaterialConstraintType.Amount.Name : BestmixFormulaMaterialConstraintType.Absolute.Name;
            }
            return constraintTypeName;
        }
    }
}
