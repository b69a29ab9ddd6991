/*
 * Builds an editable copy of one sub-formula that the main formula (Entity) includes, chosen by
 * args.TypedId, and hands it back as a pass-through object. The copy takes the main formula's lock
 * group and cloned copies of its included sub-recipes, sub-products and prices. Price-calculation
 * data is then filled in, and the copy goes through FormulaInitializeForClient, whose JSON is read
 * back as a Product or a Recipe. Sub-formula changes are copied over from the main formula. When
 * the main formula is not itself an opened include and the copy is a recipe, the used
 * main-material constraints are saved for every recipe reachable from it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Linq;
using Bestmix.Domain;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    [ExecutesSharedFunction("FormulaEditIncludedSubFormula", false)]
    public class FormulaEditIncludedSubFormula : BestmixSharedFunctionExecutor<Formula>
    {
        public override async System.Threading.Tasks.Task<FunctionResponse> Execute(FunctionArgument args)
        {
            // Without a typed id the sub-formula cannot be looked up, so the call fails here.
            RequireCondition(args.TypedId != null, "TypedId of included formula must be provided");

            var formulaTypedId = args.TypedId;
            // The caller edits a clone, not the sub-formula instance held inside Entity.
            var includedFormula = NorrorelCloner.Clone(Entity.GetSubFormula(formulaTypedId));
            includedFormula.EntityLockGroupId = Entity.EntityLockGroupId;
            includedFormula.IsOpenedAsIncludedSubFormula = true;
            includedFormula.IncludedSubRecipes = NorrorelCloner.Clone(Entity.IncludedSubRecipes);
            includedFormula.IncludedSubProducts = NorrorelCloner.Clone(Entity.IncludedSubProducts);
            includedFormula.Prices = NorrorelCloner.Clone(Entity.Prices);
            includedFormula.RemovedPrices = NorrorelCloner.Clone(Entity.RemovedPrices);
            // This must run after the included sub-recipe and sub-product lists are set above,
            // because its overwrite branch finds Entity's copy through
            // includedFormula.GetSelfOrSubFormula.
            UpdatePriceCalculationData(includedFormula);
            FormulaInitializeOnClientHelper.SetOriginalDescriptionHashCodes(new[] { includedFormula });
            includedFormula.OptimizationStatusName = null;

            //Compare changes on included sub formula, this will cause clone
            var result = await ExecuteFunction(ApiFunction.FormulaInitializeForClient, includedFormula,
                new FunctionArgument { Json = includedFormula.ToJsonWithoutRelatedData() }
            );

            // The typed id decides the concrete type the initialized JSON is read into, so
            // products and recipes keep their own members.
            if (formulaTypedId.IsProduct())
            {
                includedFormula = result.Result.Json.FromJson<Product>();
            }
            else
            {
                includedFormula = result.Result.Json.FromJson<Recipe>();
            }

            // The sub-formula takes on the main formula's optimization status, not one of its own.
            includedFormula.OptimizationStatus = Entity.OptimizationStatus;

            // init compares are not required for main formula
            SubFormulaChanges.CopySubFormulaChangesFromMainToSubFormula(Entity, includedFormula);

            //Get includedsubrecipes that are not ever been opened by client
            //Store jsonResult constraints
            if (!Entity.IsOpenedAsIncludedSubFormula)
            {
                // Only recipes have their reachable sub-recipes collected; products skip the
                // constraint save.
                if (includedFormula is Recipe includedRecipe)
                {
                    // The set both gathers the result and stops recursion from visiting a recipe
                    // twice.
                    var includedRecipes = new System.Collections.Generic.HashSet<Recipe>();
                    GetIncludedRecipes(Entity, includedRecipe, includedRecipes);
                    Helpers.Formulas.FormulaUsedMainMaterialConstraintsHelper.CreateInstance(BusinessServices.ApplicationSettings).SaveUsedMainMaterialConstraints(Entity.MainMaterialConstraints, includedRecipes.ToList());
                }
            }

            // The copy is returned as an object, not as JSON.
            return FunctionResponse.Ok(new FunctionArgument().WithPassThroughObject(includedFormula));
        }

        /// <summary>
        /// Depth-first walk that adds includedRecipe and every recipe ingredient under it, resolved
        /// through mainFormula. A branch stops at a null recipe, at a recipe with a nonzero
        /// CloneFromId, or at one already in the set. For example, with A including B and B
        /// including A, the walk adds A, then B, and the second Add of A returns false, which ends
        /// the walk.
        /// </summary>
        private void GetIncludedRecipes(Formula mainFormula, Recipe includedRecipe, System.Collections.Generic.HashSet<Recipe> includedRecipes)
        {
            if (includedRecipe != null && includedRecipe.CloneFromId == 0)
            { 
                if (includedRecipes.Add(includedRecipe)) //to prevent infinite loop. message IsCircularReference is already formulated
                {
                    // add child recipes
                    foreach (var subIngredient in includedRecipe.MaterialConstraints.Where(x => x.IsRecipe))
                    {
                        // A sub-formula that is not a Recipe becomes null and is dropped by the
                        // null check in the next call.
                        var subRecipe = mainFormula.GetSubFormula(subIngredient.MaterialTypedId) as Recipe;
                        GetIncludedRecipes(mainFormula, subRecipe, includedRecipes);
                    }
                }
            }
        }

        /// <summary>
        /// Sets TopLevelFormulaPriceListCalculationData on the copy, taking it from the main
        /// formula when Entity is itself an opened include and building it from Entity's price list
        /// otherwise.
        /// </summary>
        private void UpdatePriceCalculationData(RecipeBase includedFormula)
        {
            // When Entity is itself an opened include, its copy inside the new sub-formula is
            // refreshed from Entity so that nested edits see the latest changes.
            if (Entity.IsOpenedAsIncludedSubFormula)
            {
                //Existing included formula clones are overwritten by new data of changes (OverwritableObject.OverwriteFrom())
                ((OverwritableObject)includedFormula.GetSelfOrSubFormula(Entity.GetTypedId())).OverwriteFrom(Entity, false);
                //TopLevelFormulaPriceListCalculationData is not known in the client, so we must set it
                includedFormula.TopLevelFormulaPriceListCalculationData = NorrorelCloner.Clone((Entity as RecipeBase)?.TopLevelFormulaPriceListCalculationData);
            }
            else
            {
                // Without an ingredient price list id, the copy gets no price-calculation data.
                if (Entity.FormulaIngredientPricelistId.HasValue)
                {
                    // Union merges ingredient ids from material constraints and composition and
                    // drops duplicates.
                    var ingredientIds = Entity.MaterialConstraints.Where(x => x.IsIngredient).Select(x => x.Id).Union(Entity.Composition.Where(x => x.IsIngredient).Select(x => x.Id));

                    var priceListCalculationData = new Domain.Dtos.PriceListCalculationData
                    {
                        CustomerId = Entity.CustomerId,
                        SiteId = Entity.SiteId,
                        PriceListId = Entity.FormulaIngredientPricelistId.Value
                    };
                    priceListCalculationData.IngredientIds.AddRange(ingredientIds);

                    //only available as property of the pre created Clone (a [Transient] property)
                    includedFormula.TopLevelFormulaPriceListCalculationData = priceListCalculationData;
                }
            }
        }
    }

}
