/*
 * Attaches enzyme models to the ingredient constraints of the requested recipes and products, and
 * loads stocklist site values into a stock cache. LoadEnzymeModelData gathers each ingredient
 * constraint whose ingredient has an enzyme type and resolves a model id for it from the formula's
 * animal type, with 0 marking cocktail enzymes. It then fetches the non-zero models through an API
 * function and builds a one-step model for cocktails from the ingredient's own inclusion rate.
 * ParallelSetEnzymeModels writes a separate copy of the model onto each constraint.
 * GetStocklistSiteValues hydrates only sites the stocklist has persisted, and both loaders throw
 * NorrorelException when the called function reports failure.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Stocklists;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace Bestmix.Business.Helpers.Multiblend
{
  public partial class RecipeMultiblendDataHelper
  {
    private async Task LoadEnzymeModelData(List<int> recipeIds, List<int> productIds)
    {
      var ingredientsById = this._formulaCache.IngredientsById;
      // Recipe and product ids are turned into typed ids so both go through the same formula
      // lookup, and ids with no formula in the dimension data are dropped.
      List<(FormulaData, Ingredient, MaterialConstraint, int?)> list = recipeIds.Select(recipeId => NorrorelTypedId.Create(BestmixDomainType.Recipe, recipeId))
        .Union(productIds.Select(productId => NorrorelTypedId.Create(BestmixDomainType.Product, productId)))
        .Select(formulaTypedId => this._dimensionData.Formulas.GetValueForKey<NorrorelTypedId, FormulaData>(formulaTypedId))
        .Where(formulaData => formulaData != null)
        .SelectMany(formulaData => formulaData.MaterialConstraints
            .Where(x => x.IsIngredient)
            .Select(materialConstraint =>
            {
              Ingredient ingredient = ingredientsById.GetValueForKey<int, Ingredient>(materialConstraint.Id);
              // An ingredient without an enzyme type name is replaced by null so that the next
              // Where discards its constraint.
              return (materialConstraint, ingredient.EnzymeTypeName == null ? null : ingredient);
            })
            .Where(x => x.Item2 != null),
          (formulaData, materialConstraintWithIngredient) =>
          {
            // For a non-cocktail ingredient whose models are keyed by animal type, a formula with
            // AnimalTypeId 3 takes the model stored under "3", and a missing entry gives null.
            // Cocktail ingredients always get 0, which later stands for a locally built model
            // instead of a fetched one.
            int? enzymeModelId = materialConstraintWithIngredient.Item2.EnzymeTypeName != BestmixEnzymeType.Cocktail.Name
              ? materialConstraintWithIngredient.Item2.EnzymeModels?.GetByDomainKey(formulaData.AnimalTypeId.ToString())?.EnzymeModelId
              : 0;
            EnzymeType enzymeType = EnzymeType.EnzymeTypeFromBestmixEnzymeType(materialConstraintWithIngredient.Item2.EnzymeTypeName);
            // Without a model id the enzyme type falls back to None, and the next line writes that
            // name onto the constraint even though the tuple is filtered out afterwards.
            if (!enzymeModelId.HasValue)
              enzymeType = EnzymeType.None;
            materialConstraintWithIngredient.Item1.EnzymeTypeName = enzymeType?.Name;
            return (formulaData, materialConstraintWithIngredient.Item2, materialConstraintWithIngredient.Item1, enzymeModelId);
          })
        .Where(x => x.Item4.HasValue)
        .ToList();
      if (list.Any())
      {
        // Each group holds every constraint that shares one model id, so each model is fetched and
        // applied once per id.
        var addedEnzymesWithEnzymeModelByEnzymeModelId = list.GroupBy(x => x.Item4.Value).ToList();
        if (addedEnzymesWithEnzymeModelByEnzymeModelId.Any())
        {
          // Keys {0} alone need no call, while keys {5} or {0, 5} lead to fetching model 5, since
          // key 0 is excluded from the requested ids.
          if (addedEnzymesWithEnzymeModelByEnzymeModelId.Count > 1 || addedEnzymesWithEnzymeModelByEnzymeModelId.First().Key != 0)
          {
            var functionResponse = await ((ICanExecuteApiFunction)this._businessServices).ExecuteFunction(
              ApiFunction.RecipeMultiblendGetEnzymeModelsForOptimize, (IDomainObject)this._entity, new FunctionArgument().WithIntList(addedEnzymesWithEnzymeModelByEnzymeModelId.Where(x => x.Key != 0).Select(x => x.Key)), (IProgressNotificationHandler)null);
            if (!functionResponse.Success)
              throw new NorrorelException(NorrorelExceptionCode.Enums, functionResponse.ReasonFailure, (TokenWithParameters)null, (Exception)null, (string)null);
            List<EnzymeModel> list1 = JsonExtensions.FromJson<List<EnzymeModel>>(functionResponse.Result.Json, (JsonSerializerSettings)null);
            // ToDictionary throws if the response lists the same model id twice.
            Dictionary<int, EnzymeModel> enzymeModelsById = list1.ToDictionary(x => x.Id);
            // The cocktail group with key 0 goes through this loop too. If the lookup gives it no
            // model, the null check in ParallelSetEnzymeModels leaves those constraints for the
            // cocktail step below.
            Parallel.ForEach(addedEnzymesWithEnzymeModelByEnzymeModelId, new ParallelOptions(), x => RecipeMultiblendDataHelper.ParallelSetEnzymeModels(enzymeModelsById.GetValueForKey<int, EnzymeModel>(x.Key), x));
          }
          var cocktailEnzymes = addedEnzymesWithEnzymeModelByEnzymeModelId.FirstOrDefault(x => x.Key == 0);
          if (cocktailEnzymes != null)
          {
            // One synthetic model is built per distinct ingredient, because its single inclusion
            // rate comes from that ingredient's own fields.
            EnumerableExtensions.ForEach(cocktailEnzymes.GroupBy(x => x.Item2), x =>
            {
              EnzymeModel enzymeModel = new EnzymeModel()
              {
                Id = 0,
                DomainSubTypeName = BestmixEnzymeModelType.NSPProteaseIngredientEnzymeModel.Name,
                ActivityNutrientId = null
              };
              EnzymeContent enzymeContent = new EnzymeContent();
              enzymeContent.EnzymeInclusionRates = new EnzymeInclusionRateCollection()
              {
                new EnzymeInclusionRate()
                {
                  // The cocktail model has exactly one step, numbered 1, whose amount and
                  // nutritional raises are the ingredient's configured inclusion rate values.
                  StepId = 1,
                  Amount = x.Key.EnzymeInclusionRate,
                  NutritionalRaises = x.Key.EnzymeInclusionRateNutritionalRaises
                }
              };
              enzymeModel.Content = enzymeContent;
              Parallel.ForEach(x, new ParallelOptions(), y => RecipeMultiblendDataHelper.ParallelSetEnzymeModels(enzymeModel, y));
            });
          }
        }
      }
    }

    private static void ParallelSetEnzymeModels(
      EnzymeModel enzymeModel,
      (FormulaData, Ingredient, MaterialConstraint, int?) item)
    {
      if (enzymeModel == null)
        return;
      // A new model and new inclusion-rate objects are created for each constraint, so constraints
      // that share a source model never share instances and can be written from parallel loops.
      item.Item3.EnzymeModel = new EnzymeModel()
      {
        Id = enzymeModel.Id,
        ActivityNutrientId = enzymeModel.ActivityNutrientId,
        Content = new EnzymeContent()
        {
          EnzymeInclusionRates = new EnzymeInclusionRateCollection()
        },
        DiminishingEffectiveness = enzymeModel.DiminishingEffectiveness,
        DomainSubTypeName = enzymeModel.DomainSubTypeName,
        PhytateMaximumUse = enzymeModel.PhytateMaximumUse,
        PhytateNutrientId = enzymeModel.PhytateNutrientId,
        IgnorePhytateInPremix = enzymeModel.IgnorePhytateInPremix
      };
      item.Item3.EnzymeModel.EnzymeInclusionRates.AddRange(enzymeModel.Content.EnzymeInclusionRates.Select(x => new EnzymeInclusionRate()
      {
        StepId = x.StepId,
        InclusionRate = x.InclusionRate,
        Amount = x.Amount,
        NutritionalRaises = x.NutritionalRaises
      }));
    }

    /// <summary>
    /// Applies one model to all constraints in a group, one after another, inside the outer
    /// parallel loop.
    /// </summary>
    private static void ParallelSetEnzymeModels(
      EnzymeModel enzymeModel,
      IEnumerable<(FormulaData, Ingredient, MaterialConstraint, int?)> items)
    {
      EnumerableExtensions.ForEach(items, x => RecipeMultiblendDataHelper.ParallelSetEnzymeModels(enzymeModel, x));
    }

    private async Task GetStocklistSiteValues(
      StockCache stockCache,
      List<int> siteIds)
    {
      if (!siteIds.Any<int>())
        return;
      int? consumptionWeightUnitId = _businessServices.WorkingDataSet.ConsumptionWeightUnitId;
      Bestmix.Domain.DomainObjects.Stocklist stocklist = stockCache.Stocklist;
      // Only requested sites that the stocklist has already persisted are hydrated, and the method
      // returns early if there are none.
      List<int> list = siteIds.Intersect(stocklist.PersistedSiteIds).ToList<int>();
      if (!list.Any<int>())
        return;
      StocklistHelper stocklistHelper = new StocklistHelper(_businessServices);
      // Values are loaded into the cache's per-site dictionary and converted to the working data
      // set's consumption weight unit, which may be null.
      FunctionResponse functionResponse = await stocklistHelper.HydrateStocklistSiteValuesBySiteId(stocklist, stockCache.StocklistSiteValuesBySiteId, list, consumptionWeightUnitId);
      if (!functionResponse.Success)
        throw new NorrorelException(NorrorelExceptionCode.Enums, functionResponse.ReasonFailure, null, null, null);
    }

  }
}
