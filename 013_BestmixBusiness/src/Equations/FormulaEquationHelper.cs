/*
 * Builds the composition data that formula scripts work with, and lets those scripts read and
 * write nutrient analysis overlays that are stored on the main formula. BuildFormulaComposition
 * unmixes the main formula into composition entries and adds ingredient, source formula and price
 * data to each. It then works out a weighted price for each subformula, turns overlay prices into
 * factors, applies added costs up the chain of formulas, and wraps each entry in a
 * ScriptFormulaCompositionValue. Those values carry callbacks that load coefficient sets,
 * ingredient origins and the ingredient analysis on first use and then keep them. A read uses an
 * overlay stored on the main formula if there is one, else the computed analysis, and converts
 * between analysis bases through dry matter. A write undoes those conversions, skips unchanged
 * values and stores the overlay; BuildFormulaComposition must run first because it sets the fields
 * these methods read.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.Ingredients;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Ingredients;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Equations
{

    /// <summary>
    /// Fields from _mainFormula to _changedAnalysis are overwritten by each BuildFormulaComposition
    /// call. The callbacks handed out in the result read these fields later, when they are invoked,
    /// not when they are created.
    /// </summary>
    public class FormulaEquationHelper
    {
        private readonly IBestmixSharedBusinessServices _services;
        /// <summary>
        /// Both system nutrient ids may be null. GetFactor then uses 0 in their place, and
        /// SetEntityOverlay refuses overlays for either id.
        /// </summary>
        private readonly int? _systemNutrientDryMatterId;
        private readonly int? _systemNutrientMoistureId;
        /// <summary>
        /// The formula whose IngredientOverlays collection receives the values that scripts write
        /// through SetAnalysisValue.
        /// </summary>
        private Formula _mainFormula;
        /// <summary>
        /// Converts nutrient values between the unit-system weight base and the internal base, in
        /// both directions, per nutrient id.
        /// </summary>
        private UnitConverterNutrient _unitSystemNutrientCalculator;

        private FormulaHelper _formulaHelper;
        /// <summary>
        /// Called on every lookup rather than cached, so each call sees the caller's current
        /// nutrient set.
        /// </summary>
        private Func<Dictionary<int, INutrient>> _getNutrients;
        /// <summary>
        /// Invoked only after SetAnalysisValue has actually stored a different value.
        /// </summary>
        private Action _changedAnalysis;
        /// <summary>
        /// Computed ingredient analysis, one entry per ingredient, customer and site. It stays null
        /// until the first read that finds no overlay, and it is filled only once.
        /// </summary>
        private List<IngredientAnalysisValues> _analysis;
        
        /// <summary>
        /// Supplies IngredientsById for the composition and is passed on to the analysis
        /// computation.
        /// </summary>
        private FormulaCache _formulaCache;


        /// <summary>
        /// Reads the application settings once, so the dry matter and moisture ids stay fixed for
        /// the life of this instance.
        /// </summary>
        public FormulaEquationHelper(IBestmixSharedBusinessServices services, FormulaCache formulaCache)
        {
            _services = services;
            var settings = new ApplicationSettings(_services.Context);
            _systemNutrientDryMatterId = settings.SystemNutrientDryMatterId;
            _systemNutrientMoistureId = settings.SystemNutrientMoistureId;
            _formulaCache = formulaCache;
        }

        /// <summary>
        /// recalculatePercentage rescales against the sum of the visual percentages instead of
        /// using a factor of 1. The override ids select the currency and price weight unit that all
        /// price conversions use.
        /// </summary>
        public async Task<ScriptFormulaComposition> BuildFormulaComposition(Formula mainFormula, bool runFromEquation, UnitConverterNutrient unitSystemNutrientCalculator, Func<Dictionary<int, INutrient>> getNutrients, Action changedAnalysis, int? overrideCurrencyId, int? overridePriceWeightUnitId, bool recalculatePercentage = false)
        {
            _mainFormula = mainFormula;
            _unitSystemNutrientCalculator = unitSystemNutrientCalculator;
            _formulaHelper = new FormulaHelper(_services);
            _getNutrients = getNutrients;
            _changedAnalysis = changedAnalysis;
            var returnResponse = new ScriptFormulaComposition();

            //Gets the unmixed composition
            var replaceIds = new Dictionary<Formula, Formula>();
            // replaceIds is passed to UnmixComposition and later read as a map from a formula to
            // the next formula in its chain. The added-cost loop walks this map until it reaches
            // the main formula.
            var unmixedComposition = _formulaHelper.UnmixComposition(_mainFormula, _mainFormula, true, null, replaceIds);
            var ingredients = _formulaCache.IngredientsById;
            // These flags are captured by the lazy callbacks below, so the bulk loads run at most
            // once per call, however many composition values use them.
            var cachedCoefficientSets = false;
            var cachedIngredientOrigins = false;

            var calculatePricesHelper = new FormulaCalculatePricesHelper(_services, overrideCurrencyId, overridePriceWeightUnitId);
            var unitPriceConverter = await UnitConverterFactory.BuildUnitPriceConverter(_services, overrideCurrencyId: overrideCurrencyId, overridePriceweightUnitId: overridePriceWeightUnitId);

            var costsHelper = new CostsHelper(_services, unitPriceConverter, overrideCurrencyId, overridePriceWeightUnitId);

            var getLanguage = _services.Context.CurrentDataLanguageId;
            getLanguage.ToString();

            // Null unless the main formula is a Ration with a customer other than -1; every
            // IsOwnMaterial below is then false.
            var ownMaterialsValuesDic = await InitializeOwnMaterialsHelper(_mainFormula);

            // Example: with recalculatePercentage, visual percentages of 50 and 30 sum to 80,
            // which gives a factor of 0.8. Without it the factor is 1. The DM and Ref factors are
            // built the same way from their own percentages.
            var calculationFactorMixerChange = recalculatePercentage ? unmixedComposition.Sum(x => x.CompositionValue.VisualAmountPercentageMain.GetValueOrDefault()) / 100 : 1;
            var calculationFactorDMMixerChange = recalculatePercentage ? unmixedComposition.Sum(x => x.CompositionValue.VisualAmountPercentageDMMain.GetValueOrDefault()) / 100 : 1;
            var calculationFactorRefMixerChange = recalculatePercentage ? unmixedComposition.Sum(x => x.CompositionValue.VisualAmountPercentageRefMain.GetValueOrDefault()) / 100 : 1;

            var unitConverter = await calculatePricesHelper.GetUnitConverter();

            var updatedIngredients = new List<CompositionValueData>(unmixedComposition.Count);

            // Enrich each entry with ingredient/formula/price metadata once.
            foreach (var cv in unmixedComposition)
            {
                // An id missing from the cache yields a placeholder ingredient instead of failing.
                var ingredient = GetIngredient(ingredients, cv.Id);
                var formula = GetFormula(_mainFormula, cv.FormulaTypedId);
                // Should all use UnitConverterPrice
                var overlayPrice = _mainFormula.OverlayPrice ?? cv.RecipeOverlayPrice;
                // A null or zero overlay price is kept as it is and skips the unit conversion.
                if (overlayPrice != null && overlayPrice.Value != 0d)
                {
                    var overlayPriceValue = overlayPrice.Value;
                    //  We need a factor 1 because we only want to convert the value, not the unit. 
                    //  When converting an amount or nutrient value from 'weightBase' to 'unit weight', we use a factor where 'weightBase' has factor 1, and unit weight has a corresponding factor.
                    //  When converting a price from 'weightBase' to 'unit weight' the factor for 'weightBase' is 'null'
                    overlayPrice = unitConverter.ConvertValueFromBaseToUnit(1, overridePriceWeightUnitId);
                    // The value is divided by the converted factor for one base unit. Example: an
                    // overlay of 500 with a converter result of 1000 becomes 0.5.
                    overlayPrice = overlayPriceValue / overlayPrice;
                }

                // When the formula has no pricelist, the key uses pricelist 0 and the stored price
                // lookup below is skipped.
                var priceData = new PriceData(formula.IngredientPricelistId.GetValueOrDefault(), formula.SiteId, formula.CustomerId, cv.Id);
                if (formula.IngredientPricelistId != null)
                {
                    // A price stored on the main formula under the same domain key replaces the
                    // freshly built one.
                    priceData = _mainFormula.Prices.GetByDomainKey(priceData.DomainKey) ?? priceData;
                }
                // Returns the price and a flag saying whether a default was used for a missing
                // price. The flag is later passed to ApplyAddedCost.
                var (norrorelPrice, norrorelPriceIsDefaultSelected) = costsHelper.ApplyPriceForMissingIngredientPriceIfRequired(priceData.IngredientPricelistId, priceData.VisualPriceOnProduct, cv.FormulaTypedId.DomainTypeName);

                // A null composition value is stored as weight 0.
                updatedIngredients.Add(new CompositionValueData
                {
                    CompositionValueWithCustomerSite = cv,
                    Ingredient = ingredient,
                    Formula = formula,
                    BasePrice = norrorelPrice,
                    Weight = cv.Value.GetValueOrDefault(),
                    OverlayPrice = overlayPrice,
                    IsPriceDefaultSelected = norrorelPriceIsDefaultSelected,
                });
            }

            // Formula prices are not calculated off all ingredients, but off ingredients where values overlaps at least one ingredient more than once (by material). 
            //   Eg. If milk is added to recipe 1, recipe 1 was also added to formula 1, and milk add directly to formula 1 with value=0.
            //     * We need to group the ingredients by content (not by formula) to find those overlaps. 
            //     * Overlaps must be resolved to something that makes sense.
            var formulaPriceWeighting = updatedIngredients
                .Where(x => x.Formula.GetTypedId() != _mainFormula.GetTypedId())
                .GroupBy(x => x.Formula.GetTypedId())
                .ToDictionary(g => g.Key,
                    g =>
                    {
                        // Entries of the main formula itself are excluded from this weighting, and
                        // an entry without a base price counts at price 1. Example: weight 2 at
                        // price 3 plus weight 1 with no price gives 7 / 3 ≈ 2.33.
                        var totalWeight = g.Sum(x => x.Weight);
                        var economicValue = g.Sum(x => x.BasePrice == null ? x.Weight : x.BasePrice * x.Weight);

                        // A group whose weights sum to 0 gets price 0, so there is no division by
                        // zero.
                        var formulaPrice = totalWeight != 0 ? economicValue / totalWeight : 0;

                        // The overlay price is taken from the group's first entry.
                        return new
                        {
                            FormulaPrice = formulaPrice, 
                            OverlayPrice = g.First().OverlayPrice
                        };
                    });

            // this is for co/pr
            Func<Bestmix.Domain.DomainObjects.Ingredient, Bestmix.Domain.Blobs.CoefficientValueCollection> getCoefficientValueCollection = (Bestmix.Domain.DomainObjects.Ingredient i) =>
            {
                // The coefficient set is loaded only for ingredients whose coefficient values are
                // not yet set.
                if (!i.CoefficientValuesSet)
                {
                    // RunSync blocks here because the callback must return synchronously.
                    AsyncHelpers.RunSync(async () =>
                    {
                        if (!cachedCoefficientSets)
                        {
                            // The first such call caches the coefficient sets of all ingredients
                            // in one batch, before the per-ingredient load runs.
                            await CacheCoefficientSets(ingredients); //Cache coefficient sets for all ingredients
                            cachedCoefficientSets = true;
                        }
                        await new IngredientHelper(_services).SetIngredientCoefficientSet(i);
                    });
                }
                return i.CoefficientValues;
            };

            Func<Bestmix.Domain.DomainObjects.Ingredient, Bestmix.Domain.Blobs.ParameterValueCollection> getParameterValues = i => i.ParameterValues;
            // Each overlay collection reads and writes through GetAnalysisValue and
            // SetAnalysisValue for this ingredient, customer, site and evaporation factor. Its
            // nutrient list comes from getNutrients at the moment the collection is created.
            Func<Bestmix.Domain.DomainObjects.Ingredient, int, int, double, ScriptFormulaIngredientOverlayCollection> getIngredientOverlays = (i, customerId, siteId, evaporationFactor) => new ScriptFormulaIngredientOverlayCollection(getNutrients().Values, (nutrientId, analysisBase) => GetAnalysisValue(i, customerId, siteId, evaporationFactor, nutrientId, analysisBase), (nutrientId, analysisBase, value) => SetAnalysisValue(i, customerId, siteId, evaporationFactor, nutrientId, analysisBase, value));

            Func<ScriptFormulaCompositionValue, OriginValueCollection> getIngredientOrigin = (cv) =>
            {
                AsyncHelpers.RunSync(async () =>
                {
                    if (!cachedIngredientOrigins)
                    {
                        // The first call loads the origins for every composition entry in a single
                        // request; later calls only look them up.
                        await CacheIngredientOrigins(unmixedComposition, ingredients);
                        cachedIngredientOrigins = true;
                    }
                });
                // The key choice mirrors CacheIngredientOrigins. A site origin is used when both
                // the ingredient and the entry have customer -1; otherwise a customer origin is
                // used.
                var domainKey = cv.Ingredient.CustomerId == -1 && cv.CustomerId == -1 ? new IngredientSiteOrigin { SiteId = cv.SiteId, CustomerId = -1, IngredientId = cv.Ingredient.Id }.DomainKey : new IngredientCustomerOrigin { SiteId = -1, CustomerId = cv.CustomerId, IngredientId = cv.Ingredient.Id }.DomainKey;
                // When no origin is found, an empty collection is returned instead of null.
                return _cachedIngredientOrigins.GetValueForKey(domainKey)?.OriginValues ?? new OriginValueCollection();
            };

            foreach (var cvData in updatedIngredients)
            {
                // Null for entries of the main formula, because they were left out of the
                // weighting.
                var formulaPrice = formulaPriceWeighting.GetValueForKey(cvData.Formula.GetTypedId());

                // An overlay applies only when the recipe has an overlay price and a computed
                // price above 1e-9, which avoids dividing by a near-zero price.
                var hasRecipeOverlayAndRecipeHasPrice = formulaPrice?.OverlayPrice != null && formulaPrice.FormulaPrice > 1e-9;
                // Example: a formula price of 2.33 and an overlay of 4.66 give a factor of 2. If
                // the division yields null, the factor is 1.
                cvData.OverlayFactor = hasRecipeOverlayAndRecipeHasPrice ? formulaPrice.OverlayPrice / formulaPrice.FormulaPrice ?? 1d : 1d;
                // An unpriced entry gets price 1 when an overlay applies, so its price becomes the
                // overlay factor. This matches the weighting, which counted missing prices as 1.
                var cvPrice = cvData.BasePrice ?? (hasRecipeOverlayAndRecipeHasPrice ? 1d : null);
                var cvPriceWithOverlay = cvPrice * cvData.OverlayFactor;

                // determine the formula that (maybe) has the overlay
                var formulaWithOverlayPrice = cvData.Formula;
                // For an overlaid entry, the added costs of its own formula are skipped, and the
                // walk starts at the next formula in replaceIds. If the main formula carries the
                // overlay, no added costs are applied at all.
                if (cvData.OverlayFactor != 1d)
                {
                    // It was overlayed, find the formula that is responsible
                    formulaWithOverlayPrice = _mainFormula.OverlayPrice != null
                        ? null : replaceIds.GetValueForKey(formulaWithOverlayPrice);
                }

                // Take into account added costs. 
                while (formulaWithOverlayPrice != null)
                {
                    // Added costs are applied in turn from the entry's formula outward. The walk
                    // stops after the main formula, or when replaceIds has no next formula.
                    cvPriceWithOverlay = costsHelper.ApplyAddedCost(formulaWithOverlayPrice, cvPriceWithOverlay, cvData.IsPriceDefaultSelected);
                    formulaWithOverlayPrice = formulaWithOverlayPrice == _mainFormula ? null : replaceIds.GetValueForKey(formulaWithOverlayPrice);
                }
                var costs = cvPriceWithOverlay;


                // The formula is kept for the description and the own-material check, because
                // Formula may be set to null just below.
                var showAsOriginalReplaced = cvData.Formula;
                if (cvData.CompositionValueWithCustomerSite.FormulaTypedId == _mainFormula.GetTypedId())
                {
                    cvData.Formula = null; // if the formula is the mainformula, then we don't need to work with info about formula
                }

                // The material info is matched on both the material id and the concentrate flag.
                // The result is null when the formula has no matching info.
                var constraintType = _mainFormula?.MaterialInfos?.FirstOrDefault(x => x.MaterialTypedId == cvData.CompositionValueWithCustomerSite.CompositionValue.MaterialTypedId && x.IsConcentrate == cvData.CompositionValueWithCustomerSite.CompositionValue.IsConcentrate)?.ConstraintType;
                if (constraintType.IsAbsoluteConstraint())
                {
                    var compositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(_services);
                    _ = compositionConverter.ConvertValueFromBaseToUnitSystem(1).Value;
                }

                // All entries share the same three factors and the same callback instances.
                // Sequence falls back to the ingredient's sequence, and IsOwnMaterial falls back
                // to false when there is no helper.
                var scriptFormulaCompositionValue = new ScriptFormulaCompositionValue(
                    calculationFactorMixerChange,
                    calculationFactorDMMixerChange,
                    calculationFactorRefMixerChange,
                    getCoefficientValueCollection, getParameterValues, getIngredientOverlays, getIngredientOrigin)
                {
                    Ingredient = cvData.Ingredient,
                    CompositionValue = cvData.CompositionValueWithCustomerSite.CompositionValue,
                    CustomerId = cvData.CompositionValueWithCustomerSite.CustomerId,
                    SiteId = cvData.CompositionValueWithCustomerSite.SiteId,
                    FormulaSite = cvData.Formula?.SiteId,
                    FormulaCustomer = cvData.Formula?.CustomerId,
                    FormulaVersion = cvData.Formula?.Version,
                    FormulaCode = cvData.Formula?.Code,
                    FormulaDescription = showAsOriginalReplaced?.Description?.ToString(),
                    Concentrate = cvData.CompositionValueWithCustomerSite.IsConcentrate,
                    Price = costs,
                    OverlayPrice = cvData.OverlayPrice,
                    Sequence = cvData.CompositionValueWithCustomerSite.CompositionValue.Sequence ?? cvData.Ingredient.Sequence,
                    IsOwnMaterial = ownMaterialsValuesDic?.IsOwnMaterial(cvData.CompositionValueWithCustomerSite.CompositionValue.MaterialTypedId, showAsOriginalReplaced.GetTypedId()) ?? false
                };

                returnResponse.Add(scriptFormulaCompositionValue);
            }
            return returnResponse;
        }

        /// <summary>
        /// Typed ids are compared with the main formula's id. Any other id must be a RecipeBase,
        /// which Ensure.That checks, and is then looked up among the subformulas.
        /// </summary>
        private static Formula GetFormula(Formula mainFormula, NorrorelTypedId norrorelTypedId)
        {
            if (norrorelTypedId == mainFormula.GetTypedId())
            {
                return mainFormula;
            }
            Ensure.That(norrorelTypedId.IsRecipeBase(), $"A subrecipe should always be of type 'RecipeBase' (but it was '{norrorelTypedId.DomainTypeName}')");
            return mainFormula.GetSelfOrSubFormula(norrorelTypedId);
        }

        /// <summary>
        /// Unknown ids get a new placeholder with Id -1, customer -1 and an empty description. The
        /// placeholder is not added to the dictionary.
        /// </summary>
        private static Bestmix.Domain.DomainObjects.Ingredient GetIngredient(Dictionary<int, Bestmix.Domain.DomainObjects.Ingredient> ingredients, int id)
        {
            if (!ingredients.TryGetValue(id, out var ingredient))
            {
                ingredient = new Bestmix.Domain.DomainObjects.Ingredient { Id = -1, CustomerId = -1, Description = new MultiLanguageText() };
            }

            return ingredient;
        }

        /// <summary>
        /// Builds the ScriptFormulaFeedingSheetComposition dto from given formula
        /// </summary>
        public async Task<ScriptFormulaFeedingSheetComposition> BuildFormulaFeedingSheetComposition(Formula mainFormula)
        {
            // The rows come from a shared function and are deserialized from its JSON result.
            var feedingSheetRows = (await _services.ExecuteSharedFunction(SharedFunction.FormulaCreateFeedingSheetComposition, mainFormula)).Result.Json.FromJson<FeedingSheetRowCollection>();
            var returnResponse = new ScriptFormulaFeedingSheetComposition();
            
            foreach (var feedingSheetRow in feedingSheetRows)
            {
                // Gives each row a way to look up subformulas of this formula.
                feedingSheetRow.GetSubFormula = mainFormula.GetSubFormula;
                // Holds the whole matching material info entry, not only its constraint type; it
                // is passed on as Material.
                var constraintType = mainFormula?.MaterialInfos?.FirstOrDefault(x => x.MaterialTypedId == feedingSheetRow.MaterialTypedId && x.IsConcentrate == feedingSheetRow.IsConcentrate);
                
                double factor;
                // For an absolute constraint, the factor is the converter's value for one base
                // unit. Otherwise it is 100. The converter is built again for each row.
                if ((constraintType?.ConstraintType).IsAbsoluteConstraint())
                {
                    var compositionConverter = await UnitConverterFactory.BuildUnitCompositionConverter(_services);
                    factor = compositionConverter.ConvertValueFromBaseToUnitSystem(1).Value;
                }
                else
                {
                    factor = 100;
                }

                // To avoid duplication of data, we don't use ScriptFormulaIngredient as this contains material-level data. 

                var scriptFormulaFeedingSheetCompositionValue = new ScriptFormulaFeedingSheetCompositionValue
                {
                    Id = feedingSheetRow.Id,
                    MaterialTypeName = feedingSheetRow.MaterialTypeName,
                    CustomerId = (feedingSheetRow.Material as IHasCustomer)?.CustomerId,
                    SiteId = (feedingSheetRow.Material as IHasSite)?.SiteId,
                    Concentrate = feedingSheetRow.IsConcentrate,
                    Code = (feedingSheetRow.Material as IHasCode)?.Code,
                    Description = (feedingSheetRow.Material as IHasDescription)?.DescriptionOrNoDescription,
                    Material = constraintType,
                    Factor = factor
                };

                returnResponse.Add(scriptFormulaFeedingSheetCompositionValue);
            }
            return returnResponse;
        }

        /// <summary>
        /// addedToVersion is true when the formula already has an OwnMaterialValuesDictionary.
        /// </summary>
        private async Task<OwnMaterialsHelper> InitializeOwnMaterialsHelper(Formula mainFormula)
        {
            if (mainFormula is Ration mainRation && mainRation.CustomerId != -1)
            {
                var customer = await _services.DomainObjectCache.Cache<Customer>(mainRation.CustomerId);
                var addedToVersion = mainFormula.OwnMaterialValuesDictionary != null;
                return new OwnMaterialsHelper(customer, mainFormula, addedToVersion);
            }

            return null;
        }

        /// <summary>
        /// Returns the multiplier that moves a value from one analysis base to another. It is 1
        /// when the bases match, the nutrient is unknown, or the nutrient is not recalculated for
        /// dry matter. Example: with dry matter 0.88, 10 on DM becomes 8.8 on product, and the
        /// reverse direction uses 1/0.88. A null dry matter makes the factor null.
        /// </summary>
        private double? GetFactor(Bestmix.Domain.DomainObjects.Ingredient ingredient, int customerId , int siteId, double evaporationFactor, int nutrientId, BestmixAnalysisBase fromAnalysisBase, BestmixAnalysisBase toAnalysisBase)
        {
            double? factor = 1;
            if (toAnalysisBase != fromAnalysisBase) // Optimisation
            {
                var nutrient = _getNutrients().GetValueForKey(nutrientId);
                if (nutrient is { } && AnalysisCalculator.RecalculateDryMatter(nutrient, _systemNutrientDryMatterId.GetValueOrDefault(), _systemNutrientMoistureId.GetValueOrDefault()))
                {
                    // Dry matter is read on product, then converted back from unit-system weight
                    // base, because GetAnalysisValue returns unit-system values.
                    var dryMatter = GetAnalysisValue(ingredient, customerId, siteId, evaporationFactor, _systemNutrientDryMatterId.GetValueOrDefault(), BestmixAnalysisBase.OnProduct);
                    dryMatter = _unitSystemNutrientCalculator.ConvertValueFromUnitSystemWeightBaseToBase(dryMatter, _systemNutrientDryMatterId.GetValueOrDefault());
                    if (toAnalysisBase == BestmixAnalysisBase.OnProduct)
                    {
                            factor = dryMatter;
                    }
                    else
                        {
                            factor = 1d / dryMatter;
                        }
                }
            }

            return factor;
        }

        /// <summary>
        /// The analysis is computed once, blocking, and only when a read finds no overlay.
        /// </summary>
        private void DetermineAnalysisCalculatorDicWhenNeeded()
        {
            if (_analysis == null)
            {
                AsyncHelpers.RunSync(async () =>
                {
                    var helper = new FormulaCalculateCompositionAmountsHelper(_services, _formulaHelper);
                    _analysis = await helper.GetIngredientAnalysisFromComposition(_mainFormula, _formulaCache, true, true, true);
                });
            }
        }

        /// <summary>
        /// Returns the analysis value for the current analysis base. Eg. if the current analysis base is onDM, then it will return value on DM, and if analysis base is onProduct it will return value onProduct
        /// </summary>
        private double? GetAnalysisValue(Bestmix.Domain.DomainObjects.Ingredient ingredient, int customerId, int siteId, double evaporationFactor, int nutrientId, BestmixAnalysisBase analysisBase)
        {
            double? rawValue = null;
            // An overlay stored on the main formula takes precedence. It is held in the
            // ingredient's own analysis base, so its conversion starts from
            // ingredient.AnalysisBase. An overlay that exists with a null value returns null and
            // does not fall back to the computed analysis.
            if (!GetEntityOverlay(_mainFormula, ingredient.Id, nutrientId, out rawValue))
            {
                DetermineAnalysisCalculatorDicWhenNeeded();
                // Takes the first analysis entry that matches ingredient, customer and site. It
                // yields null when there is no entry or the entry lacks the nutrient, and null
                // skips the conversion.
                rawValue = _analysis.FirstOrDefault(x => x.Match(ingredient.Id, customerId, siteId))?.Analysis.GetByNutrientId(nutrientId)?.ValueOnProduct; // Get the rawvalue for this ingredient

                if (rawValue != null)
                {
                    // do the conversion
                    rawValue *= GetFactor(ingredient, customerId, siteId, evaporationFactor, nutrientId, BestmixAnalysisBase.OnProduct, analysisBase);
                }
            }
            else if (rawValue != null)
            {
                // do the conversion
                rawValue *= GetFactor(ingredient, customerId, siteId, evaporationFactor, nutrientId, ingredient.AnalysisBase, analysisBase);
            }

            // Convert value if Imperial-unitweight is choosen
            rawValue = _unitSystemNutrientCalculator.ConvertValueFromBaseToUnitSystemWeightBase(rawValue, nutrientId);
            return rawValue;
        }


        /// <summary>
        /// Sets the current analysis value for the right analysis base. Eg. if the current analysis base is onDM, then it will set value on DM, and if analysis base is onProduct it will set value onProduct
        /// </summary>
        public void SetAnalysisValue(ListIngredient listIngredient, int customerId, int siteId, double evaporationFactor, int nutrientId, BestmixAnalysisBase analysisBase, double? value)
        {
            // Converts the list ingredient to a domain ingredient and delegates to the overload
            // below.
            var ingredient = listIngredient.ConvertToDomainObject() as Bestmix.Domain.DomainObjects.Ingredient;
            SetAnalysisValue(ingredient, customerId, siteId, evaporationFactor, nutrientId, analysisBase, value);
        }
        
        public void SetAnalysisValue(Bestmix.Domain.DomainObjects.Ingredient ingredient, int customerId, int siteId, double evaporationFactor, int nutrientId, BestmixAnalysisBase analysisBase, double? value)
        {
            // This reverses GetAnalysisValue by dividing by the factor from the stored base to the
            // requested base. Example: stored on product, given 10 on DM with dry matter 0.88, the
            // factor is 1/0.88, so 8.8 is stored.
            value = value/GetFactor(ingredient, customerId, siteId, evaporationFactor, nutrientId, ingredient.AnalysisBase, analysisBase);

            // Convert to UnitSystem - Important that we convert AFTER the GetFactor, as GetFactor need to convert the DM-analysis' weight from UnitSystem to WeightBase
            // DANISH: Vigtigt at vi konvertere über til UnitSystem-weight efter GetFactor, for factor får brug for at konvertere DM-værdien over til WeightBase inden den får brug for den
            value = _unitSystemNutrientCalculator.ConvertValueFromUnitSystemWeightBaseToBase(value, nutrientId);



            // An unchanged value, within 1e-12 or null on both sides, returns early, so neither
            // the overlay nor the change callback is touched.
            GetEntityOverlay(_mainFormula, ingredient.Id, nutrientId, out var oldValue);
            if (AreEqual(value, oldValue))
            {
                return;
            }

            var nutrients = _getNutrients();
            SetEntityOverlay(_mainFormula, nutrients, ingredient.Id, nutrientId, value);
            
            // Notifies the caller only after the overlay has been written or removed.
            _changedAnalysis();
        }


        /// <summary>
        /// Looks up the main formula's overlay entry for the ingredient by domain key. It returns
        /// true whenever the nutrient has a value entry, even if the persisted value is null.
        /// </summary>
        private bool GetEntityOverlay(Formula mainFormula, int ingredientId, int nutrientId, out double? value)
        {
            var entityIngredientOverlays = mainFormula.IngredientOverlays.GetByDomainKey(new EntityIngredientOverlays { IngredientId = ingredientId }.DomainKey);
            if (entityIngredientOverlays != null)
            {
                var analysisValue = entityIngredientOverlays.Analysis.GetByNutrientId(nutrientId);
                if (analysisValue != null)
                {
                    value = analysisValue.PersistedValue;
                    return true;
                }
            }

            value = null;
            return false;
        }

        /// <summary>
        /// Nutrient ids missing from the dictionary pass the sum/ratio check. A null value creates
        /// no entries and removes only the nutrient's value. The ingredient's overlay entry stays,
        /// even if it is then empty.
        /// </summary>
        private void SetEntityOverlay(Formula mainFormula, Dictionary<int, INutrient> nutrients, int ingredientId, int nutrientId, double? value)
        {
            if (nutrientId == _systemNutrientDryMatterId || nutrientId == _systemNutrientMoistureId)
            {
                // The exception message is the token name, not translated text.
                throw new NotSupportedException(BestmixToken.ErrMsg_EquationOverlayNotAllowedForSystemNutrients.Name);
            }
            
            if (nutrients.GetValueForKey(nutrientId) is { } nutrient)
            {
                if (nutrient.IsRatio || nutrient.IsSum) 
                {
                    throw new NotSupportedException(BestmixToken.ErrMsg_EquationOverlayNotAllowedForSumRatioNutrients.Name);
                }
            }

            var entityIngredientOverlays = mainFormula.IngredientOverlays.GetByDomainKey(new EntityIngredientOverlays { IngredientId = ingredientId }.DomainKey);
            if (entityIngredientOverlays == null)
            {
                if (value == null)
                {
                    return;
                }

                entityIngredientOverlays = new EntityIngredientOverlays(true) { IngredientId  = ingredientId};
                mainFormula.IngredientOverlays.Add(entityIngredientOverlays);
            }

            var analysisValue = entityIngredientOverlays.Analysis.GetByNutrientId(nutrientId);
            if (analysisValue == null)
            {
                if (value == null)
                {
                    return;
                }

                analysisValue = new AnalysisValue { NutrientId = nutrientId};
                entityIngredientOverlays.Analysis.Add(analysisValue);
            }

            if (value == null)
            {
                
                entityIngredientOverlays.Analysis.RemoveByNutrientId(nutrientId);
            }
            else
            {
                analysisValue.PersistedValue = value;
            }

            // Reset after every store or removal, but not on the early returns above.
            mainFormula.IngredientsCache = null;

            
        }

        /// <summary>
        /// Collects the distinct coefficient set ids of ingredients whose values are not yet set.
        /// It skips the cache call when there are none.
        /// </summary>
        private async Task CacheCoefficientSets(Dictionary<int, Bestmix.Domain.DomainObjects.Ingredient> ingredients)
        {
            // Ensure that all coefficient set is cached (not the individual value)
            var ingredientCoefficientSet = ingredients.Values.Where(x=>!x.CoefficientValuesSet && x.CoefficientSetId != null).Select(x=>x.CoefficientSetId.Value).Distinct().ToList();
            if (ingredientCoefficientSet.Any())
            {
                await _services.DomainObjectCache.Cache<CoefficientSet>(ingredientCoefficientSet);
            }
        }

        /// <summary>
        /// Two nulls are equal and one null is unequal; otherwise values closer than 1e-12 count as
        /// equal.
        /// </summary>
        private static bool AreEqual(double? value, double? oldValue)
        {
            if (value == null && oldValue == null)
            {
                return true;
            }

            if (value == null || oldValue == null)
            {
                return false;
            }

            return Math.Abs(value.Value - oldValue.Value) < 1e-12;
        }

        /// <summary>
        /// Keyed by the origins' DomainKey. It is created once and only added to, so later loads
        /// overwrite entries with the same key.
        /// </summary>
        private Dictionary<string, IngredientOrigin> _cachedIngredientOrigins; // consist of IngredientCustomerOrigin or IngredientSiteOrigin
        /// <summary>
        /// Entries are split by the same customer -1 rule as the lookup. Site requests pair the
        /// ingredient id with the site, and customer requests pair it with the customer. Entries
        /// whose ingredient is not in the dictionary are left out, so placeholders never get an
        /// origin.
        /// </summary>
        private async Task CacheIngredientOrigins(List<CompositionValueWithCustomerSite> unmixedComposition, Dictionary<int, Bestmix.Domain.DomainObjects.Ingredient> ingredients)
        {
            if (_cachedIngredientOrigins == null)
            {
                _cachedIngredientOrigins = new Dictionary<string, IngredientOrigin>();
            }

            var getSiteOriginsArg = new List<Tuple<int, int>>();
            var getCustomerOriginsArg = new List<Tuple<int, int>>();

            foreach (var cv in unmixedComposition)
            {
                var ingredient = ingredients.GetValueForKey(cv.Id);
                if (ingredient != null)
                {
                    if (ingredient.CustomerId == -1 && cv.CustomerId == -1)
                    {
                        getSiteOriginsArg.Add(new Tuple<int, int>(ingredient.Id, cv.SiteId));
                    }
                    else
                    {
                        getCustomerOriginsArg.Add(new Tuple<int, int>(ingredient.Id, cv.CustomerId));
                    }
                }
            }

            var arg = new GetIngredientOriginsForSiteCustomerArg(getCustomerOriginsArg, getSiteOriginsArg);

            // Both request lists go to the API in one call, made against a new empty Ingredient
            // with the argument passed as JSON.
            var response = (await _services.ExecuteFunction(ApiFunction.GetIngredientOriginsForSiteCustomer, new Bestmix.Domain.DomainObjects.Ingredient(), new FunctionArgument().WithJsonObject(arg))).Result;
            var ingredientOrigins = response.Json.FromJson<GetIngredientOriginsForSiteCustomerResponse>();
            var customerIngredientOrigins = ingredientOrigins.CustomerOrigins;
            var siteIngredientOrigins = ingredientOrigins.SiteOrigins;

            if (customerIngredientOrigins.Any())
            {
                customerIngredientOrigins.ForEach(o => _cachedIngredientOrigins[o.DomainKey] = o);
            }

            if (getSiteOriginsArg.Any())
            {
                siteIngredientOrigins.ForEach(o => _cachedIngredientOrigins[o.DomainKey] = o);
            }
        }
    }
}
