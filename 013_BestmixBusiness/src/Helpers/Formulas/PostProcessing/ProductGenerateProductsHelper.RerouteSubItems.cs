/*
 * Re-points and prunes hierarchical composition rows once products exist, and creates those
 * products from product masters. Each row and each ancestor in its parent chain goes through
 * TryFindMaterialTypeOfRow. A recipe that has a generated product in _products is swapped for that
 * product. A row whose lookup yields no type name is removed, and a parent chain is cut at its
 * first unresolved ancestor. CreateProductsFromMasters loads masters and versions through an API
 * function and may set the ingredient pricelist override. It then creates and caches one product
 * per distinct formula/recipe pair, and finally checks pricelists and sets product versions.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas.PostProcessing;

public partial class ProductGenerateProductsHelper
{
  private async Task RerouteSubItems(LabelingComponentSettingsIngredientDetailsValue detailsValue)
  {
    // The loop runs over a snapshot, because rows are removed from DetailRows inside it. Rows
    // removed as sub-items can still come up again later in this snapshot.
    foreach (var row in detailsValue.Details.DetailRows.ToList())
    {
      var remove = false;

      var (materialTypeName, materialId) = await TryFindMaterialTypeOfRow(row.MaterialTypeName, row.MaterialId);
      // A changed type name means the recipe was replaced by a product, so the row is re-pointed.
      // A null type name marks the row for removal. An unchanged type name leaves the row as it
      // is.
      if (materialTypeName != row.MaterialTypeName)
      {
        if (materialTypeName != null)
        {
          row.MaterialTypeName = materialTypeName;
          row.MaterialId = materialId.Value;
        }
        else
        {
          remove = true;
        }
      }

      if (!remove)
      {
        // The walk goes up the parent chain, and last holds the nearest ancestor that resolved.
        HierarchicalCompositionItem last = null;
        var parent = row.Parent;
        while (parent != null)
        {
          var (parentMaterialTypeName, parentMaterialId) = await TryFindMaterialTypeOfRow(parent.DomainTypeName, parent.MaterialId);
          // Ancestors are re-pointed the same way as the row itself, so the chain refers to
          // generated products.
          if (parentMaterialTypeName != null && parentMaterialTypeName != parent.DomainTypeName)
          {
            parent.DomainTypeName = parentMaterialTypeName;
            parent.MaterialId = parentMaterialId.Value;
          }
          if (parentMaterialTypeName != null)
          {
            last = parent;
            parent = parent.Parent;
          }
          else
          {
            // The chain is cut just below the first ancestor that did not resolve. For row → A → B
            // where B fails, A.Parent becomes null and the row keeps A. If the direct parent
            // fails, the row becomes a root.
            if (last != null)
            {
              last.Parent = null;
            }
            else
            {
              row.Parent = null;
            }
            break;
          }
        }
      }
      else
      {
        // The removed row goes into the list along with all rows that hang under it, at any depth.
        var itemsToRemove = new List<LabelingListOfIngredientDetailRow>() { row };
        FindSubItemsToReroute(detailsValue, row, ref itemsToRemove);

        foreach (var item in itemsToRemove)
        {
          detailsValue.Details.DetailRows.Remove(item);
        }
      }
    }
  }

  private void FindSubItemsToReroute(LabelingComponentSettingsIngredientDetailsValue detailsValue, LabelingListOfIngredientDetailRow row, ref List<LabelingListOfIngredientDetailRow> itemsToRemove)
  {
    // Child rows refer to their parent as a HierarchicalCompositionItem, so one is built from this
    // row's fields. Children are matched against it with Equals.
    var parent = new HierarchicalCompositionItem()
    {
      MaterialId = row.MaterialId,
      DomainTypeName = row.MaterialTypeName,
      Parent = row.Parent,
      VisualMaterialId = row.VisualMaterialId
    };

    foreach (var childRow in detailsValue.Details.DetailRows.Where(x => x.Parent?.Equals(parent) ?? false).ToList())
    {
      itemsToRemove.Add(childRow);
      // The recursion collects grandchildren and deeper levels, all into the same list.
      FindSubItemsToReroute(detailsValue, childRow, ref itemsToRemove);
    }
  }

  /// <summary>
  /// Uses the same re-pointing and chain-cutting as the labeling overload, with the row's Id
  /// serving as its material id.
  /// </summary>
  private async Task RerouteSubItems(RecipeDeclarationValue recipeDeclaration)
  {
    foreach (var row in recipeDeclaration.RecipeDeclarationCompositionValues.ToList())
    {
      var remove = false;

      var (materialTypeName, materialId) = await TryFindMaterialTypeOfRow(row.MaterialTypeName, row.Id);
      if (materialTypeName != row.MaterialTypeName)
      {
        if (materialTypeName != null)
        {
          row.MaterialTypeName = materialTypeName;
          row.Id = materialId.Value;
        }
        else
        {
          remove = true;
        }
      }

      if (!remove)
      {
        HierarchicalCompositionItem last = null;
        var parent = row.Parent;
        while (parent != null)
        {
          var (parentMaterialTypeName, parentMaterialId) = await TryFindMaterialTypeOfRow(parent.DomainTypeName, parent.MaterialId);
          if (parentMaterialTypeName != null && parentMaterialTypeName != parent.DomainTypeName)
          {
            parent.DomainTypeName = parentMaterialTypeName;
            parent.MaterialId = parentMaterialId.Value;
          }
          if (parentMaterialTypeName != null)
          {
            last = parent;
            parent = parent.Parent;
          }
          else
          {
            if (last != null)
            {
              last.Parent = null;
            }
            else
            {
              row.Parent = null;
            }
            break;
          }
        }
      }
      else
      {
        // Only this row is removed. Its child rows stay, with a Parent that refers to it.
        recipeDeclaration.RecipeDeclarationCompositionValues.Remove(row);
      }
    }
  }

  private async Task DetermineIncludedSubProductsOfProduct(Product product, Dictionary<Product, Product> refreshFormulaRelatedDatas, ProductBlendPostProcessingSharedState blendSharedState)
  {
    // The ids of the main formula's included sub-products are passed on, with the product as both
    // root and current item.
    var includedSubProductIds = ((Formula)_mainFormula).IncludedSubProducts.Select(x => x.Id).ToHashSet();
    await DetermineIncludedSubProducts(product, product, refreshFormulaRelatedDatas, includedSubProductIds, blendSharedState);
  }

  /// <summary>
  /// Where a row of a generated product should point: a recipe that got a product in this run
  /// points at that product, any other material stays as it is.
  /// </summary>
  private Task<(string? materialTypeName, int? materialId)> TryFindMaterialTypeOfRow(string materialTypeName, int materialId)
  {
    // Only recipe rows are redirected, to the first generated product whose RecipeId matches.
    // Anything else comes back unchanged.
    var product = Bestmix.Domain.DomainTypeHelper.IsRecipe(materialTypeName) ? _products.FirstOrDefault(x => x.RecipeId == materialId) : null;
    return Task.FromResult<(string?, int?)>(product != null
      ? (BestmixDomainType.Product.Name, product.Id)
      : (materialTypeName, materialId));
  }

  private async Task CreateProductsFromMasters(Dictionary<Product, Product> refreshFormulaRelatedDatas, string defaultConstraintTypeName, GenerateProductsArg generateProductsArg, ProductBlendPostProcessingSharedState blendSharedState)
  {
    // Caching the folders starts before the API call so both run at once. It is awaited before the
    // cache is read.
    var cacheFoldersTask = _services.ListObjectCache.CacheListObjects<ListFolder>();

    var response = await _services.ExecuteFunction(ApiFunction.FormulaGetProductMastersAndVersions, new Recipe(), new FunctionArgument().WithJsonObject(generateProductsArg.GenerateProductArgs));
    var productMastersResult = response.Result.Json.FromJson<FormulaGetProductMastersAndVersionsResult>();

    // The pricelist comes from the master of the main recipe.
    var ingredientPricelistId = productMastersResult.ProductMasters.FirstOrDefault(x => x.RecipeId == _mainRecipeId)?.IngredientPricelistId;
    // Recipe post-processing always takes this pricelist. Product post-processing takes it only
    // when the caller gave no override.
    if (ingredientPricelistId.HasValue
      && (generateProductsArg.IsRecipePostProcessing
        || (generateProductsArg.IsProductPostProcessing && !generateProductsArg.IngredientPricelistIdOverride.HasValue)))
    {
      generateProductsArg.IngredientPricelistIdOverride = ingredientPricelistId;
    }

    await cacheFoldersTask;
    // This maps Product folder codes to ids. ToDictionary throws if two folders share a code.
    var folders = _services.ListObjectCache.Get<ListFolder>()
      .Where(x => x.DomainTypeName == BestmixDomainType.Product.Name)
      .ToDictionary(x => x.Code, x => x.Id);

    var materialTree = FormulaMaterialTreeHelper.BuildTreeFromComposition((Formula)_mainFormula);

    // Distinct ensures each formula/recipe pair yields one product.
    var recipes = generateProductsArg.GenerateProductArgs.Select(x => (x.FormulaTypedId, x.RecipeId)).Distinct().ToList();
    // The start is the lowest included sub-formula id, capped at 0. For ids {-3, 5} it is -3, for
    // {4, 7} it is 0, and with none it is 0.
    var firstPendingId = Math.Min(0, ((Formula)_mainFormula).IncludedSubFormulas.Min(x => (int?)x.Id) ?? 0);

    foreach (var (typedId, recipeId) in recipes)
    {
      var recipe = ((Formula)_mainFormula).GetSelfOrSubFormula(typedId) as RecipeBase;

      // Manual analysis is allowed if either the main formula or this sub-formula allows it.
      var allowManualAnalysis = ((Formula)_mainFormula).AllowManualAnalysis || recipe.AllowManualAnalysis;

      // Create the product
      var product = await CreateProductsFromMaster(defaultConstraintTypeName, firstPendingId, recipe, recipeId, folders, productMastersResult.ProductMasters, refreshFormulaRelatedDatas, generateProductsArg, blendSharedState, allowManualAnalysis);

      // A missing product for the main recipe is skipped. For any other recipe, the remaining
      // recipes are not processed.
      if (product == null)
      {
        if (recipeId == _mainRecipeId)
        {
          continue;
        }
        break;
      }

      // Set the firstpending, when we're creating the products for blends (amount=1)
      if (product.Id < 0)
      {
        // A negative id marks a pending product. It becomes the starting point for the next one.
        firstPendingId = product.Id;
      }

      // In recipe post-processing the cache is keyed by the argument's recipe id, otherwise by the
      // formula's own recipe id.
      if (generateProductsArg.IsRecipePostProcessing)
      {
        _productCache.AddOrUpdate(recipeId, product);
      }
      else
      {
        _productCache.AddOrUpdate(recipe.Id, product);
      }
    }

    // Pricelists are checked and versions are set only after every product has been created.
    await CheckPricelists();

    // #17889: Set ProductVersions
    new GenerateProductVersionsHelper(_services).SetProductVersions(_products, productMastersResult.ProductVersions);
  }
}
