/*
 * Recalculates selected, not yet rounded products in place. It first optionally turns the
 * user-entered visual values into base values, then rounds weights and refreshes prices, material
 * availability and embedded sub-product copies, and finally optionally runs the evaluation and
 * financial equations. RecipeRoundProducts calls the conversion before the rounding, so rounding
 * works on current base values. Both private steps let a product without FormulaRelatedData borrow
 * the last product's data for the calculation, then restore the product's own value.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas.PostProcessing
{
  public class RecipeRoundProductsHelper
  {
    private readonly BestmixSharedBusinessServices _services;

    public RecipeRoundProductsHelper(BestmixSharedBusinessServices services)
    {
      _services = services;
    }

    /// <summary>
    /// Returns the equation helper's response when either equation flag is set, otherwise Ok. The
    /// products collection is changed in place either way.
    /// </summary>
    public async Task<FunctionResponse> RecipeRoundProducts(RecipeBase mainFormula, int mainRecipeId,
      OverwritableCollection<Product> products, bool roundProduct,  bool automaticRunEvaluationEquation,
      bool automaticRunFinancialEquation, bool updateBaseValuesFromVisualValues = true,
       BatchPostProcessingIngredientPricelistData ingredientPricelistData = null, Dictionary<Tuple<Type, string>,Func<double[],double>> doubleTypesDelegates = null)
    {
      if (updateBaseValuesFromVisualValues)
        await ConvertVisualData2Base(products);

      await RoundProducts(mainFormula, mainRecipeId, products, roundProduct, ingredientPricelistData, doubleTypesDelegates);
      // The equations are named by the RecipeBase property names that hold their ids, so the
      // helper can read the matching id from each product.
      var listEquationIds = new List<string>();
      if (automaticRunEvaluationEquation)
        listEquationIds.Add(nameof(RecipeBase.EvaluationEquationId));
      if (automaticRunFinancialEquation)
        listEquationIds.Add(nameof(RecipeBase.FinancialEquationId));
      if (listEquationIds.Any())
      {
        var recipeProductExecuteEquationHelper = new RecipeProductExecuteEquationHelper(_services);
        return await recipeProductExecuteEquationHelper.ExecuteProductEquation(products, listEquationIds);
      }
      return FunctionResponse.Ok();
    }

    private async Task ConvertVisualData2Base(OverwritableCollection<Product> products)
    {
      var converter = await UnitConverterFactory.BuildUnitCompositionConverter(_services);
      var batchWeightHelper = new BatchWeightHelper(_services, converter);
      var calculatePricesHelper = new FormulaCalculatePricesHelper(_services, null, null);
      var inclusionRateCalculator = new FormulaInclusionRateHelper();
      var evaporationCalculator = new FormulaEvaporationHelper(_services);
      
      // Fallback source of FormulaRelatedData; on an empty collection the loop below has nothing
      // to visit, so the null is never read.
      var lastProduct = products.LastOrDefault();
      foreach (var product in products.Where(x=> x.IsSelected && !x.IsRounded))
      {
        var formulaRelatedData = product.FormulaRelatedData;
        // Borrowed only for the conversions below and reset at the end of the loop body.
        product.FormulaRelatedData ??= lastProduct.FormulaRelatedData;

        await batchWeightHelper.SetBatchWeight(product, product.VisualBatchWeight);
        product.ProductionCost = await calculatePricesHelper.ConvertVisualCost2Base(product.VisualProductionCost);
        product.Margin = await calculatePricesHelper.ConvertVisualCost2Base(product.VisualMargin);
        product.AddedCost = await calculatePricesHelper.ConvertVisualCost2Base(product.VisualAddedCost);
        inclusionRateCalculator.SetInlusionRate(product, product.VisualInclusionRate);
        await evaporationCalculator.SetEvaporation(product, product.VisualEvaporation, product.VisualEvaporationTill, false, setEntityEvaporation: true);
        // Restores the product's own value, which may be null, so the borrowed data does not stay
        // attached.
        product.FormulaRelatedData = formulaRelatedData;
      }
    }

    private async Task RoundProducts(RecipeBase mainFormula, int mainRecipeId, OverwritableCollection<Product> products,
      bool roundProduct, BatchPostProcessingIngredientPricelistData ingredientPricelistData, Dictionary<Tuple<Type, string>, Func<double[], double>> doubleTypesDelegates)
    {
      // Products that use a product being rounded as a material must be rounded again. The queue
      // starts with the selected unrounded products other than the main recipe and walks upward
      // through their users. For example, if B's composition contains A and A is queued, B is
      // enqueued when A is dequeued, and B's IsRounded is then cleared.
      var productsQueue = new Queue<Product>(products.Where(x => x.IsSelected && !x.IsRounded && x.RecipeId != mainRecipeId));
      while (productsQueue.Count > 0)
      {
        var currentProduct = productsQueue.Dequeue();
        currentProduct.IsRounded = false; // Recalculate weight
        products.Where(x => productsQueue.Contains(x)==false && x.Composition.Any(y => y.MaterialTypedId == currentProduct.GetTypedId()))
          .ForEach(productsQueue.Enqueue);
      }

      // A product cleared above is rounded only if it is also selected.
      var productsToRound = products.Where(x => x.IsSelected && !x.IsRounded).ToList();

      if (productsToRound.Any())
      {
        var ingredientPriceListIdByDomainKey = new Dictionary<string, int?>();

        //Weight
        var priceWeightUnitId = new WorkingDataSet(_services.Context).PriceWeightUnitId;
        var converter = await UnitConverterFactory.BuildUnitConverter(_services);
        // Base amount of one price weight unit. If it is 1000, a visual price of 500 per price
        // unit becomes 500 / 1000 = 0.5 per base unit.
        var factor = converter.ConvertValueFromUnitToBase(1, priceWeightUnitId);

        var formulaHelper = new FormulaHelper(_services);
        var calculateCompositionAmounts = new FormulaCalculateCompositionAmountsHelper(_services);
        var lastProduct = productsToRound.Last();
        foreach (var product in productsToRound)
        {
          var formulaRelatedData = product.FormulaRelatedData;
          // Same borrow-and-restore pattern as in the conversion; restored after the material
          // infos are updated.
          product.FormulaRelatedData ??= lastProduct.FormulaRelatedData;

          product.IsRounded = true;
          await formulaHelper.ApplyEnzymes(product, product.FormulaRelatedData.FormulaCache, true);
          var calculateProdProps = new FormulaCalculateProductionPropertiesHelper(_services, product, product);
          // Rounded weights are computed first, and RestoreRoundedWeight then uses them with the
          // pricelist data and delegates.
          await calculateProdProps.CalculateRoundedWeights(product.ApplyProductionParameters, roundProduct: true);
          await calculateCompositionAmounts.RestoreRoundedWeight(product, ingredientPricelistData, doubleTypesDelegates);

          // Null means no price: there is no pricelist and the visual value is 0. A visual 0 with
          // a pricelist still gives 0.
          product.TotalPriceOnProduct = product.IngredientPricelistId == null && product.VisualTotalPriceOnProduct == 0 ? null
                                                : product.VisualTotalPriceOnProduct / factor;
          product.TotalPrice = product.IngredientPricelistId == null && product.VisualTotalPrice == 0 ? null
                                                : product.VisualTotalPrice;
          // For example, 250 becomes 2.5; a null TotalPrice stays null.
          if (product.ApplyFactor100ToComposition)
            product.TotalPrice /= 100;

          if (product.IngredientPricelistId.HasValue)
          {
            // Only prices whose key combines this product's pricelist, site and customer with an
            // ingredient of its own composition are copied to the material infos.
            var mainLevelPriceDomainKeys = product.Composition.Select(x => OverwritableObject.CreateDomainKey(product.IngredientPricelistId, x.IngredientId,
              product.SiteId, product.CustomerId)).ToHashSet();
            foreach (var ingredientPriceValue in product.Prices.Where(x => mainLevelPriceDomainKeys.Contains(x.DomainKey)))
            {
              var material = new MaterialInfo(ingredientPriceValue.IngredientId, BestmixDomainType.Ingredient.Name);
              var materialInfoDomainKey = material.DomainKey;
              var foundItem = product.FormulaMaterialInfos.GetByDomainKey(materialInfoDomainKey);
              if (foundItem == null)
              {
                // Missing entries are created so that every matching price gets a place to be
                // stored.
                product.FormulaMaterialInfos.Add(foundItem = material);
              }

              foundItem.Price = ingredientPriceValue.VisualPriceOnProduct / factor;
            }
          }

          // The join keeps only composition entries that have a material constraint with the same
          // DomainKey; they receive that constraint's site availability.
          foreach (var materialInfo in product.Composition.Join(product.MaterialConstraints,
              x=>x.DomainKey, x=>x.DomainKey,
              (compositionValue, materialConstraint)=>new { compositionValue, materialConstraint }))
          {
            var material = new MaterialInfo(materialInfo.compositionValue.MaterialTypedId, materialInfo.compositionValue.IsConcentrate);
            var materialInfoDomainKey = material.DomainKey;
            var foundItem = product.FormulaMaterialInfos.GetByDomainKey(materialInfoDomainKey);
            if (foundItem == null)
            {
              product.FormulaMaterialInfos.Add(foundItem = material);
            }

            foundItem.IsAvailable = materialInfo.materialConstraint.AvailableForSite;
          }


          product.FormulaRelatedData = formulaRelatedData;
          // TryAdd keeps the first pricelist id seen for a domain key, so later products do not
          // override it.
          product.IncludedSubFormulas.ForEach(subProduct => ingredientPriceListIdByDomainKey.TryAdd(subProduct.DomainKey, subProduct.FormulaIngredientPricelistId));
          // Reset composition & price because lower level materials have been maybe changed
          foreach (var subProduct1 in productsToRound.Where(x => x != product))
          {
            // ToList takes a snapshot, so removing from and adding to IncludedSubProducts inside
            // ForEach does not change the sequence being enumerated.
            subProduct1.IncludedSubProducts.Where(x => x.DomainKey == product.DomainKey).ToList()
              .ForEach(subProduct =>
              {
                subProduct1.IncludedSubProducts.Remove(subProduct);
                var newSubProduct = CloneAsSubProduct(subProduct1, product);
                   newSubProduct.Composition.ForEach(x =>
                {
                  // The copy's visual rounded weights are cleared so they do not carry the values
                  // of the replaced sub-product.
                  x.VisualRoundedWeight = null;
                });
                subProduct1.IncludedSubProducts.Add(newSubProduct);
              });
          }
        }

        // The collected pricelist ids are applied after all products are rounded. Keys with no
        // matching product in the collection are skipped.
        ingredientPriceListIdByDomainKey.ForEach(kvp =>
        {
          var p = products.GetByDomainKey(kvp.Key);
          if (p != null)
          {
            p.FormulaIngredientPricelistId = kvp.Value;
          }
        });
      }
    }

    /// <summary>
    /// Builds a one-level copy of subProduct to embed in mainProduct. Its related data is cloned
    /// against mainProduct, and its nested sub-products and sub-recipes are emptied.
    /// </summary>
    private static Product CloneAsSubProduct(Product mainProduct, Product subProduct)
    {
      var newSubProduct = subProduct.CloneWithoutRelatedData<Product>();
      newSubProduct.FormulaRelatedData = subProduct.CloneMainFormulaRelatedData(mainProduct);
      newSubProduct.IncludedSubProducts.Clear();
      newSubProduct.IncludedSubRecipes.Clear();
      return newSubProduct;
    }
  }
}
