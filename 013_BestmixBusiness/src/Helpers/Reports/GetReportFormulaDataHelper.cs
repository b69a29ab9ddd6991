/*
 * Builds the formula part of a report. GetReportEntityData copies report settings onto the
 * selected formula and fills in its included sub-products. It then awaits GetReportFormulaData
 * and, for non-product entities outside overview reports, the parametrics. The private helpers
 * turn configuration settings into formula overrides and pricelist ids. They also collect
 * ingredient production properties per site through a business function, and price the report
 * composition rows against up to three pricelists. The formula's own prices and pricelist override
 * are saved before that pricing and put back afterwards.
 */
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.Report;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Reporting;
using Jaldatia.Shared;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Business.Helpers.Reports;
using Bestmix.Domain.FunctionArguments;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Reports
{    
    public partial class GetReportFormulaDataHelper: IGetReportEntityDataHelper
    {
        /// <summary>
        /// Shared services used to run business functions, reach the working data set and build the
        /// price, unit and production-property helpers.
        /// </summary>
        private readonly IBestmixSharedBusinessServices _businessServices;

        #region constructor
        public GetReportFormulaDataHelper(IBestmixSharedBusinessServices businessServices)
        {
            _businessServices = businessServices;
        }
        #endregion

        #region IGetReportEntityDataHelper interface Implementation
        /// <summary>
        /// Works on the passed objects in place: currentEntity may get a report customer id and
        /// extra included sub-products before formulaReportData is filled. Parametrics are only
        /// computed when currentEntity is a Formula whose mapped type is not Product and the report
        /// is not an overview; in every other case the method returns null despite the non-nullable
        /// return type.
        /// </summary>
        public async Task<Parametrics> GetReportEntityData(GetReportDataArg getReportDataArg, IDomainObject currentEntity, IDomainObject entity, FormulaGetReportDataResult formulaReportData)
        {
            var settings = getReportDataArg.Settings;
            
            // A null ReportCustomerId leaves any customer already on the entity untouched;
            // entities without IHasReportCustomer are skipped silently.
            if (settings.ReportCustomerId != null) 
            {
                if (currentEntity is IHasReportCustomer entityWithOptionalReportCustomer) 
                {
                    entityWithOptionalReportCustomer.ReportCustomerId = settings.ReportCustomerId; 
                }
            }
            
            if (currentEntity is Formula formulaSelected)
            {
                // Only an empty selection is filled, so sub-products the user picked explicitly
                // are never replaced or extended.
                if (!formulaSelected.IncludedSubProducts.Any()) {
                    if (entity is Formula formulaProducedSelected)
                    {
                        // if no products have been selected, add the product of the produced formula 
                        // determine on composition material typed ids instead of formula ids
                        formulaSelected.IncludedSubProducts.AddRange(formulaProducedSelected.IncludedSubProducts.Where(x => formulaSelected.Composition.Select(y => y.MaterialTypedId).Contains(x.GetTypedId())));
                    }
                }

                // The sub-product list above is already complete when this call is awaited.
                await GetReportFormulaData(getReportDataArg, formulaSelected, formulaReportData);
            }

            Parametrics? parametrics = null;

            // If currentEntity is null, the null-conditional yields null, the string pattern fails
            // and parametrics stays null.
            if ((currentEntity?.GetMappedDomainType().Name) is string mappedTypeName && mappedTypeName != BestmixDomainType.Product.Name && !getReportDataArg.IsOverviewReport)
            {
                if (currentEntity is Formula currentFormula)
                {
                    // entity is assumed non-null here; the null-forgiving operator suppresses the
                    // check, it does not guard it.
                    parametrics = await GetParametricsData(entity!, currentFormula);
                }
            }            

            return parametrics!;
        }
        #endregion

        #region Functions
        /// <summary>
        /// Recursively sets MaterialConsumption for every composition value of recipeBase and of
        /// each nested sub-formula found through GetSubFormula. The evaporation factor, forecast
        /// and absolute factor always come from the top-level mainRecipeBase, so every level of the
        /// tree is scaled against the same main recipe. A composition value marked IsRecipeBase
        /// whose sub-formula cannot be found is given its own consumption but is not descended
        /// into.
        /// </summary>
        public static void SetMaterialConsumption(RecipeBase mainRecipeBase, RecipeBase recipeBase, double? mainRecipeBaseForecast, double? factorVisualAmountAbsoluteMain)
        {
            foreach (var compositionValue in recipeBase.Composition)
            {
                // Percentual mode is taken from the recipe being visited, not from the main
                // recipe, while the fourth argument is fixed at 1.0.
                compositionValue.MaterialConsumption = RecipeMultiblendMaterialConsumptionDetailPerRecipeRow.GetVisualConsumption(
                    recipeBase.IsPercentual,
                    mainRecipeBase.EvaporationFactor,
                    1.0,
                    compositionValue.VisualAmountAbsoluteMain,
                    compositionValue.VisualAmountPercentageMain,
                    factorVisualAmountAbsoluteMain,
                    mainRecipeBaseForecast);

                if (compositionValue.IsRecipeBase)
                {
                    var subRecipe = recipeBase.GetSubFormula(compositionValue.MaterialTypedId);

                    if (subRecipe != null) SetMaterialConsumption(mainRecipeBase, subRecipe, mainRecipeBaseForecast, factorVisualAmountAbsoluteMain);
                }
            }
        }

        /// <summary>
        /// Turns the settings into loading-sheet overrides on the formula. The print flags are
        /// copied only when the loading-sheet option is FromDefault, and the batch weight range
        /// only when the batch weight option is Default. Otherwise the overrides are set to null
        /// rather than left at earlier values.
        /// </summary>
        private void ApplyLoadingSheetPrintAndBatchWeightOptions(Formula formula, ConfigurationSettings settings)
        {
            var optionsFromDefault = settings.CompositionLoadingSheetOptionName == BestmixCompositionLoadingSheetOption.FromDefault.Name;

            formula.OverrideLoadingSheetPrintTotals = optionsFromDefault ? settings.IsPrintTotals : null;
            formula.OverrideLoadingSheetPrintAmounts = optionsFromDefault ? settings.IsPrintAmounts : null;
            formula.OverrideLoadingSheetPrintAccumulatedAmounts = optionsFromDefault ? settings.IsPrintAccumulatedAmounts : null;

            var optionsWithBatchWeight = settings.BatchWeightOptionName == BestmixBatchWeightOptions.Default.Name;

            formula.OverrideLoadingSheetBatchWeightFrom = optionsWithBatchWeight ? settings.From : null;
            formula.OverrideLoadingSheetBatchWeightTill = optionsWithBatchWeight ? settings.Till : null;
            formula.OverrideLoadingSheetBatchWeightStep = optionsWithBatchWeight ? settings.Step : null;
        }

        /// <summary>
        /// Groups the ingredient composition ids by site, sends them as JSON to the ingredient
        /// production properties function and maps the answer to report rows. Example: main formula
        /// on site 1 with ingredients 10 and 11, a sub-formula on site 1 with 12, another on site 2
        /// with 20, giving {1: [10, 11, 12], 2: [20]}.
        /// </summary>
        private async Task<List<ReportFormulaMaterialProductionProperty>> GetMaterialProductionProperties(Formula formula)
        {
            var ingredientIds = formula.Composition.Where(x => x.IsIngredient).Select(x => x.Id).ToList();
            var optimizeParameters = new Dictionary<int, List<int>> { { formula.SiteId, ingredientIds } };

            if (formula.IncludedSubFormulas.Any())
            {
                foreach (var includedSubFormulaHeader in formula.IncludedSubFormulas)
                {
                    var subIngredientIds = includedSubFormulaHeader.Composition.Where(x => x.IsIngredient).Select(x => x.Id).ToList();

                    if (!optimizeParameters.ContainsKey(includedSubFormulaHeader.SiteId))
                    {
                        optimizeParameters.Add(includedSubFormulaHeader.SiteId, subIngredientIds);
                    }
                    else
                    {
                        // Same-site ids are appended to the existing list without removing
                        // duplicates; for the main formula's site this list is the one built from
                        // the main composition.
                        optimizeParameters[includedSubFormulaHeader.SiteId].AddRange(subIngredientIds);
                    }
                }
            }
            
            var functionResponse = await _businessServices.ExecuteFunction(ApiFunction.FormulaGetIngredientProductionProperties, formula, new FunctionArgument().WithJsonObject(optimizeParameters));
            var productionProperties = functionResponse.Result.Json.FromJson<List<IngredientProductionProperty>>();

            // Awaited before the mapping below, which reads the visual threshold, capacity and
            // rounding factor of each property.
            await new ProductionPropertiesHelper(_businessServices).SetProductionPropertyVisualValues(productionProperties.OfType<IHasProductionProperties>());

            var reportFormulaMaterialProductionProperties = new List<ReportFormulaMaterialProductionProperty>();

            foreach (var productionProperty in productionProperties)
            {
                reportFormulaMaterialProductionProperties.Add(new ReportFormulaMaterialProductionProperty
                {
                    IngredientId = productionProperty.IngredientId,
                    SiteId = productionProperty.SiteId,
                    OriginalSiteId = productionProperty.OriginalSiteId,
                    IsAvailable = productionProperty.IsAvailable,
                    Threshold = productionProperty.VisualThreshold,
                    Capacity = productionProperty.VisualCapacity,
                    RoundingFactor = productionProperty.VisualRoundingFactor,
                    Scale = productionProperty.Scale,
                    DosingOrder = productionProperty.DosingOrder,
                    DosingPlace = productionProperty.DosingPlace,
                    Bin = productionProperty.Bin
                });
            }

            return reportFormulaMaterialProductionProperties;
        }

        /// <summary>
        /// HasPricelistAssigned is true only for the Current use-prices option, but the three
        /// pricelist ids are copied whatever the option is; a null id later means that pricelist is
        /// skipped.
        /// </summary>
        private void SetReportPricelists(Formula formula, ConfigurationSettings settings)
        {
            formula.ReportData.HasPricelistAssigned = settings.ProductUsePricesOptionName == BestmixProductUsePricesOption.Current.Name;
            formula.ReportData.Pricelist1Id = settings.PriceListId;
            formula.ReportData.Pricelist2Id = settings.PriceList2Id;
            formula.ReportData.Pricelist3Id = settings.PriceList3Id;
        }

        /// <summary>
        /// Clears all totals first, so a pricelist without an id ends with null totals instead of
        /// values from an earlier pass.
        /// </summary>
        private void ResetReportPrices(ReportFormulaData reportData)
        {
            reportData.TotalPrice1 = null;
            reportData.TotalPrice2 = null;
            reportData.TotalPrice3 = null;

            reportData.TotalPriceOnProduct1 = null;
            reportData.TotalPriceOnProduct2 = null;
            reportData.TotalPriceOnProduct3 = null;
        }

        /// <summary>
        /// Prices the report composition for each pricelist id that is set, once for the normal
        /// composition and once for the expanded one. It then writes each row's price and price
        /// contribution per pricelist. The formula's prices and ingredient pricelist override are
        /// set aside during this work and restored at the end, after which prices are calculated
        /// again.
        /// </summary>
        private async Task CalculateReportPricesForPricelists(Formula formula, Dictionary<int, Dictionary<NorrorelTypedId, double?>> dryMatterValues, int? dryMatterSystemNutrientId, ConfigurationSettings settings,
            double percentageFactor, double batchFactor, bool toBatchWeight, int reportLanguageId, int unitSystemId, string referenceExternalConstraintName, bool hasPermissionIgnoreBlockedRecipe)
        {
            var reportData = formula.ReportData;
            var dc = this._businessServices.WorkingDataSet;
            var pricesHelper = new FormulaCalculatePricesHelper(this._businessServices);
            var unitConverter = await UnitConverterFactory.BuildUnitConverter(this._businessServices);

            // The clone is taken before Prices is nulled so the original price data survives the
            // pricelist passes.
            var formulaPrices = formula.Prices.Clone();
            formula.Prices = null;

            // Kept so the formula leaves this method with the same override it came in with.
            var formulaIngredientPricelistIdOverride = formula.IngredientPricelistIdOverride;

            // Nullable types or null reference variables prevent compilation errors
            // Cs8600: If optimalization results in no dictionary which has been created        
            // https://docs.microsoft.com/en-us/dotnet/csharp/language-reference/compiler-messages/nullable-warnings
            Dictionary<string, double?>? compositionValuePricesPricelist1ByDomainKey = null;
            Dictionary<string, double?>? compositionValuePricesPricelist2ByDomainKey = null;
            Dictionary<string, double?>? compositionValuePricesPricelist3ByDomainKey = null;
            Dictionary<string, double?>? expandedCompositionValuePricesPricelist1ByDomainKey = null;
            Dictionary<string, double?>? expandedCompositionValuePricesPricelist2ByDomainKey = null;
            Dictionary<string, double?>? expandedCompositionValuePricesPricelist3ByDomainKey = null;

            // Must run before the pricelist passes, which only fill totals for pricelists that
            // have an id.
            ResetReportPrices(reportData);

            if (reportData.Pricelist1Id != null)
            {
                compositionValuePricesPricelist1ByDomainKey = await GetCompositionValuePricesByDomainKeyForPricelist(formula, reportData.Pricelist1Id, false, dryMatterValues, dryMatterSystemNutrientId, settings,
                    percentageFactor, batchFactor, toBatchWeight, reportLanguageId, unitSystemId, referenceExternalConstraintName, hasPermissionIgnoreBlockedRecipe, pricesHelper);

                // Totals are read straight after this pricelist's non-expanded call and before any
                // other pricing call runs on the same formula.
                reportData.TotalPrice1 = formula.VisualTotalPrice;
                reportData.TotalPriceOnProduct1 = formula.VisualTotalPriceOnProduct;
            }

            if (reportData.Pricelist2Id != null)
            {
                compositionValuePricesPricelist2ByDomainKey = await GetCompositionValuePricesByDomainKeyForPricelist(formula, reportData.Pricelist2Id, false, dryMatterValues, dryMatterSystemNutrientId, settings,
                    percentageFactor, batchFactor, toBatchWeight, reportLanguageId, unitSystemId, referenceExternalConstraintName, hasPermissionIgnoreBlockedRecipe, pricesHelper);

                reportData.TotalPrice2 = formula.VisualTotalPrice;
                reportData.TotalPriceOnProduct2 = formula.VisualTotalPriceOnProduct;
            }

            if (reportData.Pricelist3Id != null)
            {
                compositionValuePricesPricelist3ByDomainKey = await GetCompositionValuePricesByDomainKeyForPricelist(formula, reportData.Pricelist3Id, false, dryMatterValues, dryMatterSystemNutrientId, settings,
                    percentageFactor, batchFactor, toBatchWeight, reportLanguageId, unitSystemId, referenceExternalConstraintName, hasPermissionIgnoreBlockedRecipe, pricesHelper);

                reportData.TotalPrice3 = formula.VisualTotalPrice;
                reportData.TotalPriceOnProduct3 = formula.VisualTotalPriceOnProduct;
            }

            // The expanded passes (true) run after all totals are captured, so their results only
            // feed the expanded row prices below.
            if (reportData.Pricelist1Id != null)
            {
                expandedCompositionValuePricesPricelist1ByDomainKey = await GetCompositionValuePricesByDomainKeyForPricelist(formula, reportData.Pricelist1Id, true, dryMatterValues, dryMatterSystemNutrientId, settings,
                    percentageFactor, batchFactor, toBatchWeight, reportLanguageId, unitSystemId, referenceExternalConstraintName, hasPermissionIgnoreBlockedRecipe, pricesHelper);
            }

            if (reportData.Pricelist2Id != null)
            {
                expandedCompositionValuePricesPricelist2ByDomainKey = await GetCompositionValuePricesByDomainKeyForPricelist(formula, reportData.Pricelist2Id, true, dryMatterValues, dryMatterSystemNutrientId, settings,
                    percentageFactor, batchFactor, toBatchWeight, reportLanguageId, unitSystemId, referenceExternalConstraintName, hasPermissionIgnoreBlockedRecipe, pricesHelper);
            }

            if (reportData.Pricelist3Id != null)
            {
                expandedCompositionValuePricesPricelist3ByDomainKey = await GetCompositionValuePricesByDomainKeyForPricelist(formula, reportData.Pricelist3Id, true, dryMatterValues, dryMatterSystemNutrientId, settings,
                    percentageFactor, batchFactor, toBatchWeight, reportLanguageId, unitSystemId, referenceExternalConstraintName, hasPermissionIgnoreBlockedRecipe, pricesHelper);
            }

            // Rows are matched to prices by DomainKey. When a pricelist has no id its dictionary
            // is null, and the null-conditional leaves that row's price null.
            foreach (var reportFormulaCompositionValue in reportData.ReportRecipeComposition)
            {
                var domainKey = reportFormulaCompositionValue.DomainKey;

                reportFormulaCompositionValue.Price1 = compositionValuePricesPricelist1ByDomainKey?.GetValueForKey(domainKey);
                reportFormulaCompositionValue.Price2 = compositionValuePricesPricelist2ByDomainKey?.GetValueForKey(domainKey);
                reportFormulaCompositionValue.Price3 = compositionValuePricesPricelist3ByDomainKey?.GetValueForKey(domainKey);

                reportFormulaCompositionValue.PriceContribution1 = CalculatePriceContribution(reportFormulaCompositionValue.Price1, reportFormulaCompositionValue, formula, unitConverter, dc);
                reportFormulaCompositionValue.PriceContribution2 = CalculatePriceContribution(reportFormulaCompositionValue.Price2, reportFormulaCompositionValue, formula, unitConverter, dc);
                reportFormulaCompositionValue.PriceContribution3 = CalculatePriceContribution(reportFormulaCompositionValue.Price3, reportFormulaCompositionValue, formula, unitConverter, dc);
            }

            // Same matching for the expanded composition, using the dictionaries from the expanded
            // passes.
            foreach (var reportFormulaCompositionValue in reportData.ReportRecipeCompositionExpanded)
            {
                var domainKey = reportFormulaCompositionValue.DomainKey;

                reportFormulaCompositionValue.Price1 = expandedCompositionValuePricesPricelist1ByDomainKey?.GetValueForKey(domainKey);
                reportFormulaCompositionValue.Price2 = expandedCompositionValuePricesPricelist2ByDomainKey?.GetValueForKey(domainKey);
                reportFormulaCompositionValue.Price3 = expandedCompositionValuePricesPricelist3ByDomainKey?.GetValueForKey(domainKey);

                reportFormulaCompositionValue.PriceContribution1 = CalculatePriceContribution(reportFormulaCompositionValue.Price1, reportFormulaCompositionValue, formula, unitConverter, dc);
                reportFormulaCompositionValue.PriceContribution2 = CalculatePriceContribution(reportFormulaCompositionValue.Price2, reportFormulaCompositionValue, formula, unitConverter, dc);
                reportFormulaCompositionValue.PriceContribution3 = CalculatePriceContribution(reportFormulaCompositionValue.Price3, reportFormulaCompositionValue, formula, unitConverter, dc);
            }

            formula.IngredientPricelistIdOverride = formulaIngredientPricelistIdOverride;
            
            // Restore formula prices
            formula.Prices = formulaPrices;
            // Runs with the restored prices and override in place, so the formula's price state is
            // computed from its own data again after the pricelist passes.
            await pricesHelper.CalculatePrices(formula);
        }
        #endregion
    }
}
