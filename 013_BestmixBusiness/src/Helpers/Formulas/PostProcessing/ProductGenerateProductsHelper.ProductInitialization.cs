/*
 * Builds and prepares the products that post-processing generates from a formula and its product
 * masters. CreateInitialProduct deserializes the formula JSON into a product, and
 * HydrateInitialProduct strips it of reference, previous-solution and dimension data.
 * InitializeProductFromMaster then stamps master identity, permissions, overrides and (through
 * ProcessDataForNewProduct) master data onto a product. Later steps rely on shared instance state
 * (_mainFormula, _products, _productCache, _productsWithReplacedComposition,
 * _extraIngredientMaterialIdsByProductId): MapScrapToProducts rebuilds each product's material
 * scrap list from those fields, and AddExtraIngredients dispatches an extra-ingredient action by
 * name. SetProductMasterTemplateData applies master templates to finished products by TemplateId.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Session;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Reporting;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Formulas.PostProcessing
{
    public partial class ProductGenerateProductsHelper
    {
        /// <summary>
        /// Fills a product from its master for a given recipe and returns it, or returns null when
        /// the user lacks Create permission on the target folder and no recipe labels are being
        /// created, so callers must handle a null product. Overrides from generateProductsArg are
        /// applied after the master data, so they take precedence over it.
        /// </summary>
        private async Task<Product> InitializeProductFromMaster(int recipeId, int productId, Product product, ProductMaster productMaster, Dictionary<string, int> productFolders, string productActivationTypeName, GenerateProductsArg generateProductsArg, bool isSubProduct, bool useHistoricalAnalysisOverride)
        {
            string productMasterFoldercode = productMaster.Folder.Code;
            // The master's folder code is resolved to the folder id of the generated products
            // through the productFolders map.
            int folderId = productFolders.GetValueForKey(productMasterFoldercode);

            // Permission is checked on a throwaway Product holding only folder, site, customer and
            // animal type, because these are the fields the entity permission is judged on here.
            if (!await _services.SecurityManager.HasEntityPermission(new Product { FolderId = folderId, SiteId = productMaster.SiteId, CustomerId = productMaster.CustomerId, AnimalTypeId = productMaster.AnimalTypeId }, EntityPermission.Create) && !generateProductsArg.IsCreateRecipeLabels)
            {
                return null;
            }

            product.Id = productId;
            product.FolderId = folderId;
            product.RecipeId = recipeId;

            // Sets code, site, customer, master link, version 0 and the activation flag before the
            // sub/main flags and master data below.
            HydrateProductFromMaster(product, productMaster, productActivationTypeName, useHistoricalAnalysisOverride);

            product.IsSelected = true;
            product.IsSubProduct = isSubProduct;
            product.IsMainProduct = !isSubProduct;

            // Runs before the overrides because it can copy the master's BatchWeight; e.g. master
            // BatchWeight 1000 with BatchWeightOverride 500 leaves the product at 500.
            await ProcessDataForNewProduct(productMaster, product, generateProductsArg.IsRecipePostProcessing, generateProductsArg.AddRecipeLinks);

            if (generateProductsArg.BatchWeightOverride.HasValue)
            {
                product.BatchWeight = generateProductsArg.BatchWeightOverride;
            }

            // A pricelist override of 0 is treated like no override and keeps the existing
            // FormulaIngredientPricelistId.
            if (generateProductsArg.IngredientPricelistIdOverride.HasValue && generateProductsArg.IngredientPricelistIdOverride != 0)
            {
                product.FormulaIngredientPricelistId = generateProductsArg.IngredientPricelistIdOverride;
            }

            product.ValidFrom = NorrorelDateTime.UtcNow;

            // Compendium rule ids are copied only when the application uses compendium rules and
            // the master has a rule set; otherwise UsedCompendiumRuleIds is left as it was.
            if (_services.ApplicationSettings.UseCompendiumRules && productMaster.UsedCompendiumRules != null)
            {
                product.UsedCompendiumRuleIds = productMaster.UsedCompendiumRules.EntityIds.ToList();
            }

            return product;
        }

        /// <summary>
        /// Brings a new product in line with its master (the first part of generateProductsWithAllLocations
        /// in the piece this build leaves out): with recipe post-processing the master's descriptive data,
        /// measures, parameters, selections and nutrient constraints are copied; then recipe links are added
        /// when requested.
        /// </summary>
        private async Task ProcessDataForNewProduct(ProductMaster productMaster, Product product, bool isRecipePostprocessing, bool addRecipeLinks)
        {
            if (isRecipePostprocessing)
            {
                product.Description = productMaster.Description;
                product.ExtendedDescription = productMaster.ExtendedDescription;
                // An AnimalTypeId of 0 on the master means none is set, so the product keeps its
                // own animal type.
                if (productMaster.AnimalTypeId != 0)
                {
                    product.AnimalTypeId = productMaster.AnimalTypeId;
                }
                double? batchWeight = productMaster.BatchWeight;
                if (batchWeight.HasValue)
                {
                    product.BatchWeight = productMaster.BatchWeight;
                }
                /* For liquid recipes we copy the MeasureValues 1:1; for non-liquid recipes we additionally
                 * drop any liquid measures. */
                MeasuresCollection measureValues2 = productMaster.MeasureValues.Any() ? productMaster.MeasureValues : product.MeasureValues;
                MeasuresCollection measureValues;
                if (product.LiquidRecipe)
                {
                    measureValues = measureValues2;
                }
                else
                {
                    /* Non-liquids: keep only the non-liquid measure values */
                    measureValues = new MeasuresCollection(measureValues2.Where((MeasureValue x) => !x.IsLiquid));
                }
                product.MeasureValues = measureValues;
                product.TemplateId = productMaster.TemplateId;
                // Requirement and optimization equations are cleared instead of being taken from
                // the master.
                product.RequirementsEquationId = null;
                product.OptimizationEquationId = null;
                // The batchWeight variable is reused here to hold the master's Scrap; the
                // product's Scrap is only replaced when the master has a value.
                batchWeight = productMaster.Scrap;
                if (batchWeight.HasValue)
                {
                    product.Scrap = productMaster.Scrap;
                }
                // An empty or null master memo leaves the product's memo unchanged.
                if (!string.IsNullOrEmpty(productMaster.Memo))
                {
                    product.Memo = productMaster.Memo;
                }
                /* Add the parameterValues */
                productMaster.ParameterValues.Where((ParameterValue x) => x.HasContent).ToList()
                    .ForEach(delegate(ParameterValue origValue)
                    {
                        /* Original ParameterValue, a new one is added if not existing */
                        var existing = product.ParameterValues.GetByDomainKey(origValue.DomainKey);
                        // Matching is by DomainKey: a value missing on the product is added as a
                        // clone, so the master's instance is not shared, while an existing one is
                        // overwritten from the master with OverwriteFrom(origValue, false). Master
                        // values without content are skipped.
                        if (existing == null) product.ParameterValues.Add(NorrorelCloner.Clone(origValue)); else existing.OverwriteFrom(origValue, false);
                    });
                // If any master constraint carries a guaranteed bound, every guaranteed minimum
                // and maximum already on the product is cleared first, so the product does not
                // keep its own guarantees next to those merged in from the master in the next
                // step.
                if (productMaster.NutrientConstraints.Any((NutrientConstraint x) => x.HasGuaranteedConstraint))
                {
                    using IEnumerator<NutrientConstraint> enumerator = product.NutrientConstraints.Where((NutrientConstraint x) => x.HasGuaranteedConstraint).GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        NutrientConstraint item = enumerator.Current;
                        item.MinimumGuaranteed = null;
                        item.MaximumGuaranteed = null;
                    }
                }
                /* Add the NutrientConstraints */
                productMaster.NutrientConstraints.ForEach(delegate(NutrientConstraint origValue)
                {
                    /* Original NutrientConstraint, a new one is added if not existing */
                    var existing = product.NutrientConstraints.GetByDomainKey(origValue.DomainKey);
                    // Unlike parameter values, every master nutrient constraint is merged, with or
                    // without content, using the same clone-or-overwrite rule by DomainKey.
                    if (existing == null) product.NutrientConstraints.Add(NorrorelCloner.Clone(origValue)); else existing.OverwriteFrom(origValue, false);
                });
                // Library values are merged last, after measures, parameters and constraints are
                // in place.
                LibraryValueHelper.MergeLibraryValues(product, productMaster);
            }
            // Link handling runs whether or not recipe post-processing is on. Links from the main
            // formula are added only when the product has no link with the same DomainKey, and
            // they are added as they are, without the NorrorelCloner.Clone used for parameters and
            // constraints.
            if (addRecipeLinks && _mainFormula?.LinkValues != null)
            {
                foreach (LinkValue linkValue in _mainFormula.LinkValues)
                {
                    if (product.LinkValues.GetByDomainKey(linkValue.DomainKey) == null)
                    {
                        product.LinkValues.Add(linkValue);
                    }
                }
            }
        }

        /// <summary>
        /// Formula related data is refreshed before amounts are computed from nutrient values.
        /// </summary>
        private async Task RefreshFormulaRelatedData(Product product, Dictionary<Product, Product> refreshFormulaRelatedDatas)
        {
            // Delegates to the formula helper with fixed flags; the dictionary argument is not
            // used in this method.
            await _formulaHelper.RefreshFormulaRelatedData(product, true, false, false, false);
        }

        /// <summary>
        /// Copies identity and option fields from the master onto a product; it is static and
        /// public so it can be used outside this helper.
        /// </summary>
        public static void HydrateProductFromMaster(Product product, ProductMaster productMaster, string productActivationTypeName, bool useHistoricalAnalysisOverride)
        {
            product.Code = productMaster.Code;
            product.SiteId = productMaster.SiteId;
            product.CustomerId = productMaster.CustomerId;
            product.Version = 0;
            product.ProductMasterId = productMaster.Id;
            product.UsePriceOptionName = productMaster.UsePriceOptionName;
            // The historical-analysis override forces the Historical use option regardless of the
            // master's setting.
            product.UseAnalysisOptionName = useHistoricalAnalysisOverride ? BestmixProductMasterUseOption.Historical.Name : productMaster.UseAnalysisOptionName;
            product.ArticleId = productMaster.ArticleId;
            // A null activation type or SettingFromProductMaster takes the master's
            // ActivateNewProduct; any other name gives true only if it equals Yes, so for example
            // a name of No gives false.
            product.ActiveVersion = productActivationTypeName == BestmixProductActivationType.SettingFromProductMaster.Name || productActivationTypeName == null ? productMaster.ActivateNewProduct : productActivationTypeName == BestmixProductActivationType.Yes.Name;
        }

        /// <summary>
        /// Produces the template product for generation from the formula JSON (without related
        /// data), sets its recipe amounts and related data, and resets it through
        /// HydrateInitialProduct.
        /// </summary>
        private Product CreateInitialProduct(RecipeBase formula, string formulaJsonWithoutRelatedData)
        {
            // Deserializing gives a separate object, so the changes below do not touch the formula
            // itself.
            Product initialProduct = formulaJsonWithoutRelatedData.FromJson<Product>();

            // rounded products are saved with VisualAmountPercentage = 100 / batchsize, except single ingredient products with RecipeAmount < 1 gram
            // => set RecipeAmount = VisualAmountPercentage to maintain the correct magnitude of all recipe amounts.
            foreach (CompositionValue composition in initialProduct.Composition)
            {
                composition.RecipeAmount = composition.VisualAmountPercentage;
            }
            // The evaporation factor of the deserialized product is handed to
            // HydrateInitialProduct, which stores it as FormulaEvaporationFactor.
            var evaporationFactor = initialProduct.EvaporationFactor;

            initialProduct.CalculateAnalysisOnEndProduct = _calculateAnalysisOnEndProduct;
            // Related data is cloned from the main formula instead of being read from the JSON,
            // which was serialized without it.
            initialProduct.FormulaRelatedData = formula.CloneMainFormulaRelatedData(_mainFormula);

            HydrateInitialProduct(initialProduct, evaporationFactor, _services);

            // When the source is not itself a product, its status id is dropped; for a Recipe, its
            // version information is kept for the post-processing report.
            if (!(formula is Product))
            {
                initialProduct.StatusId = null;
                if (formula is Recipe recipe)
                {
                    initialProduct.PostProcessingReportRecipeVersionInformation = recipe.VersionInformation;
                }
            }

            return initialProduct;
        }

        /// <summary>
        /// Resets a product taken from a formula so it starts without reference values,
        /// previous-solution values, loading sheet data, on-top reference data, dimension settings,
        /// GHS classifications or an Id, and mirrors its current collections into the Formula*
        /// properties.
        /// </summary>
        public static void HydrateInitialProduct(Product product, double evaporationFactor, Bestmix.Business.SharedFunctionExecutors.IBestmixSharedBusinessServices sharedBusinessServices)
        {
            product.IsRounded = false;
            product.FeedingRate = null;
            product.Analysis.ForEach(x =>
            {
                // A chained assignment sets all reference, reference supply, previous-solution and
                // previous-solution supply values of every analysis row to null in one statement.
                x.ReferenceValueAbsolute
                    = x.ReferenceValueInConcentrate
                    = x.ReferenceValueOnDryMatter
                    = x.ReferenceValueOnProduct
                    = x.ReferenceValueOnReferenceNutrient
                    = x.ReferenceValueOnVolume
                    = x.ReferenceSupplyValueAbsolute
                    = x.ReferenceSupplyValueInConcentrate
                    = x.ReferenceSupplyValueOnDryMatter
                    = x.ReferenceSupplyValueOnProduct
                    = x.ReferenceSupplyValueOnReferenceNutrient
                    = x.ReferenceSupplyValueOnVolume
                    = x.PreviousSolutionValueAbsolute
                    = x.PreviousSolutionValueInConcentrate
                    = x.PreviousSolutionValueOnDryMatter
                    = x.PreviousSolutionValueOnProduct
                    = x.PreviousSolutionValueOnReferenceNutrient
                    = x.PreviousSolutionValueOnVolume
                    = x.PreviousSolutionSupplyValueAbsolute
                    = x.PreviousSolutionSupplyValueInConcentrate
                    = x.PreviousSolutionSupplyValueOnDryMatter
                    = x.PreviousSolutionSupplyValueOnProduct
                    = x.PreviousSolutionSupplyValueOnReferenceNutrient
                    = x.PreviousSolutionSupplyValueOnVolume
                    = null;
            });

            product.Composition.ForEach(x =>
            {
                x.ClearReferenceValues();
                x.ClearPreviousSolutionValues();
            });

            // ConsolidatedComposition may be null, in which case this step is skipped.
            ConsolidatedCompositionValueCollection consolidatedComposition = product.ConsolidatedComposition?.Values;
            consolidatedComposition?.ForEach(x =>
            {
                x.ClearReferenceValues();
            });

            product.FormulaMaterialInfos.ForEach(x =>
            {
                x.LoadingSheetDryMatterStep = x.LoadingSheetDryMatterRange = null;
                x.LoadingSheetPrint = null;
            });

            product.ParameterValues.ForEach(x =>
            {
                x.PersistedReferenceValue = null;
            });
            product.FormulaReferenceValuesOnTop = new FormulaReferenceValuesOnTop();
            product.ReferencePricesOnTop = new FormulaReferencePricesOnTop();
            product.FormulaEvaporationFactor = evaporationFactor;

            // From here the Formula* properties are assigned the product's own current
            // collections, and the dimension-specific variants are switched off, so the formula
            // view matches the product after the resets above.
            product.FormulaComposition = product.Composition;
            product.FormulaAnalysis = product.Analysis;
            product.FormulaRecipeDeclarationSettings = product.RecipeDeclarationSettings;
            product.FormulaListIngredientsSettings = product.ListIngredientsSettings;
            product.FormulaMaterialConstraints = product.MaterialConstraints;
            product.FormulaMainMaterialConstraints = product.MainMaterialConstraints;
            product.FormulaConsolidatedMaterialConstraints = product.ConsolidatedMaterialConstraints;
            product.FormulaSensitivityData = product.SensitivityData;
            product.UseDimensionMaterialConstraints = false;
            product.FormulaNutrientConstraints = product.NutrientConstraints;
            product.UseDimensionNutrientConstraints = false;
            product.FormulaParameterValues = product.ParameterValues;
            product.UseDimensionParameters = false;
            product.SetDimension(null, null);

            // The dimension id is only taken from the working data set when dimensions are
            // enabled; otherwise it stays as SetDimension(null, null) left it.
            if (sharedBusinessServices.ApplicationSettings.UseDimensions)
            {
                product.DimensionId = sharedBusinessServices.WorkingDataSet.DimensionId;
            }

            // Id 0 and fresh audit data replace what came from the source formula's JSON.
            // ValidFromLocal uses local time, while InitializeProductFromMaster later sets
            // ValidFrom in UTC.
            product.Id = 0;
            product.ValidFromLocal = DateTime.Now;
            product.SetAuditData(sharedBusinessServices.Context.Session.Username);
            product.GhsClassifications = new EntityIdBlobCollection();
            product.GhsClassificationsPerIngredient = new GhsClassificationCollection();
        }

        /// <summary>
        /// Rebuilds MaterialScrapValues for every generated product from the scrap values of the
        /// recipe it came from, plus entries for extra ingredients. Only a Recipe main formula is
        /// handled; for any other formula the products are left untouched.
        /// </summary>
        private async Task MapScrapToProducts()
        {
            if (!(_mainFormula is Recipe))
            {
                return;
            }

            // Step 1: Retrieve the scrapTypes per recipeId
            var scrapValues = _mainFormula.IncludedSubRecipes.ToDictionary(r => r.Id, r => r.MaterialScrapValues);

            // The main recipe's scrap values are added by indexer, so they replace any entry with
            // the same Id.
            scrapValues[_mainFormula.Id] = _mainFormula.MaterialScrapValues;

            // Step 2: Map the scraptypes per recipe to the products
            foreach (var product in _products)
            {
                // The list is cleared for every product, including those whose composition was
                // replaced; such products only get the extra-ingredient entries below.
                product.MaterialScrapValues.Clear();

                if (!_productsWithReplacedComposition.Contains(product.Id))
                {
                    // RecipeId.Value throws if a product has no RecipeId; a recipe with no entry
                    // in scrapValues gives no recipe-based scrap.
                    if (scrapValues.TryGetValue(product.RecipeId.Value, out var formulaScrapValues))
                    {
                        foreach (var scrapValue in formulaScrapValues)
                        {
                            NorrorelTypedId materialTypedId;
                            double? defaultScrapValue;

                            // A scrap entry for a sub-formula is redirected to the product
                            // generated for that sub-formula, using that product's id and its
                            // Scrap as default; when the cache holds no such product, the entry is
                            // skipped.
                            if (DomainTypeHelper.IsRecipeBase(scrapValue.MaterialTypeName))
                            {
                                // Subformula scrap type is set on sub product, so find corresponding product.
                                var subProduct = await _productCache.GetValueForKey(scrapValue.Id);
                                if (subProduct == null)
                                {
                                    continue;
                                }

                                materialTypedId = subProduct.GetTypedId();
                                defaultScrapValue = subProduct.Scrap;
                            }
                            else
                            {
                                materialTypedId = scrapValue.MaterialTypedId;
                                defaultScrapValue = scrapValue.ScrapValue;
                            }

                            // Every entry created here, and those for extra materials below, sets
                            // BlockMaterialFallback to true.
                            var materialScrapValue = new MaterialScrapValue(materialTypedId, defaultScrapValue)
                            {
                                BlockMaterialFallback = true
                            };

                            product.MaterialScrapValues.Add(materialScrapValue);
                        }
                    }
                }

                // Add extra raw materials
                if (_extraIngredientMaterialIdsByProductId.TryGetValue(product.Id, out var extraMaterialIds))
                {
                    // Extra materials already covered by a recipe-based entry are not added a
                    // second time.
                    var existingMaterialIds = new HashSet<NorrorelTypedId>(product.MaterialScrapValues.Select(s => s.MaterialTypedId));

                    foreach (var extraMaterialId in extraMaterialIds)
                    {
                        if (!existingMaterialIds.Contains(extraMaterialId))
                        {
                            // Find raw material to get its scrap type.
                            var composition = product.Composition.FirstOrDefault(c => c.MaterialTypedId == extraMaterialId);
                            // The scrap comes from the material of the first matching composition
                            // row when it implements IHasScrap; otherwise the entry is added with
                            // a null scrap value.
                            double? scrapValue = (composition?.Material as IHasScrap)?.Scrap;

                            product.MaterialScrapValues.Add(new MaterialScrapValue(extraMaterialId, scrapValue)
                            {
                                BlockMaterialFallback = true
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the chosen extra-ingredient action to one product and returns whether it
        /// succeeded; with no extra ingredients it does nothing and returns false.
        /// </summary>
        private async Task<bool> AddExtraIngredients(string defaultConstraintTypeName, Product product, ExtraIngredientValueCollection extraIngredientValues, string extraIngredientActionName, Dictionary<Product, Product> refreshFormulaRelatedDatas, ProductBlendPostProcessingSharedState blendSharedState, GenerateProductArg generateProductArg)
        {
            if (extraIngredientValues != null && extraIngredientValues.Any())
            {
                var handler = new FormulaExtraIngredientsHelper(_services, defaultConstraintTypeName, product, extraIngredientValues);

                // Actions are matched by exact string name; an unknown name throws
                // NotImplementedException.
                switch (extraIngredientActionName)
                {
                    case "AddOnTopBatchWeightIsAdjusted":
                        return await handler.AddOnTopBatchWeightIsAdjusted();
                    case "AddAsPartHighestAmountMaterialIsAdjusted":
                        return await handler.AddAsPartHighestAmountMaterialIsAdjusted();
                    case "AddAsPartMaterialsAreProportionallyAdjusted":
                        return await handler.AddAsPartMaterialsAreProportionallyAdjusted();
                    case "AddAsPartFloaterMaterialIsAdjusted":
                        // A missing floater marks the product with an entity error, but the
                        // handler's success result is still returned.
                        var (successful, hasFloater) = await handler.AddAsPartFloaterMaterialIsAdjusted();
                        if (!hasFloater)
                        {
                            product.SetEntityError(BestmixToken.ErrMsg_CreateProductsNoFloaterMaterial);
                        }

                        return successful;
                    case "AddAsPartSelectedIngredientIsAdjusted":
                        return await handler.AddAsPartSelectedIngredientIsAdjusted();
                    case "AddAsPartViaNutrientValueFloaterOrHighestAmountMaterialIsAdjusted":
                        // Both via-nutrient-value actions refresh formula related data first,
                        // because these actions compute amounts from nutrient values.
                        await RefreshFormulaRelatedData(product, refreshFormulaRelatedDatas);
                        return await handler.AddAsPartViaNutrientValueFloaterOrHighestAmountMaterialIsAdjusted();
                    case "AddOnTopViaNutrientValueBatchWeightIsAdjusted":
                        await RefreshFormulaRelatedData(product, refreshFormulaRelatedDatas);
                        return await handler.AddOnTopViaNutrientValueBatchWeightIsAdjusted();
                    case "ReplaceEntireComposition":
                        // Replacing the composition receives the whole _products list, not only
                        // the current product.
                        return await handler.ReplaceEntireComposition(_products, generateProductArg);
                    default:
                        throw new NotImplementedException($"ExtraIngredientAction {extraIngredientActionName} hasn't been implemented yet.");
                }
            }

            return false;
        }

        /// <summary>
        /// Applies master template data to each generated product whose TemplateId matches one of
        /// the given templates; products without a match are left unchanged.
        /// </summary>
        private static void SetProductMasterTemplateData(List<Product> generatedProducts, IList<ProductMasterTemplate> productMasterTemplates)
        {
            // ToDictionary throws when two templates share an Id.
            var templateById = productMasterTemplates.ToDictionary(x => x.Id);

            foreach (var product in generatedProducts)
            {
                var productMasterTemplate = templateById.GetValueForKey(product.TemplateId);
                if (productMasterTemplate != null)
                {
                    SetProductMasterTemplateDataForSingleProduct(product, productMasterTemplate);
                }
            }
        }
    }
}
