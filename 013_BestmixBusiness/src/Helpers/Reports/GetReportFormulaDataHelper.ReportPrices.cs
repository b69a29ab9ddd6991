/*
 * Builds the priced and constraint parts of a formula report. CalculateReportPrices resets the
 * report prices and, when the formula has an ingredient pricelist, calls
 * GetCompositionValuePricesByDomainKeyForPricelist twice (flat, then expanded) to get material
 * prices keyed by domain key. Those prices and the derived contributions are written into each
 * ration or recipe composition row. The price lookup mutates the formula itself, setting a
 * pricelist override and recalculating its prices. The other helpers resolve the reference
 * external constraint name, pick analysis values by nutrient, scale ration general constraints by
 * percentage and batch factors, and fetch parametrics equation results.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Parametrics;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.NorrorelEnums;

#pragma warning disable BESTMIX001 // Restricted API usage for Bestmix

namespace Bestmix.Business.Helpers.Reports
{
    public partial class GetReportFormulaDataHelper : IGetReportEntityDataHelper
    {
        #region Calculate Report Prices

        /// <summary>
        /// Works on formula.ReportData in place and returns nothing; the composition rows must
        /// already exist in the report data, since this only fills Price1 and PriceContribution1 on
        /// them.
        /// </summary>
        private async Task CalculateReportPrices(Formula formula, Dictionary<int, Dictionary<NorrorelTypedId, double?>> dryMatterValues, int? dryMatterSystemNutrientId, ConfigurationSettings settings, double percentageFactor, double batchFactor, bool toBatchWeight, int reportLanguageId, int unitSystemId, string referenceExternalConstraintName, bool hasPermissionIgnoreBlockedRecipe)
        {
            var reportData = formula.ReportData;
            var wds = _businessServices.WorkingDataSet;
            var pricesHelper = new FormulaCalculatePricesHelper(_businessServices);
            var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);
            Dictionary<string, double?> compositionValuePricesPricelistByDomainKey = null;

            // The reset runs before anything is priced, so it happens even when the formula has no
            // pricelist.
            ResetReportPrices(reportData);

            // Without a pricelist both dictionaries stay null, so the ?. lookups below give a null
            // Price1 for every row.
            if (formula.FormulaIngredientPricelistId != null)
            {
                compositionValuePricesPricelistByDomainKey = await GetCompositionValuePricesByDomainKeyForPricelist(formula, formula.FormulaIngredientPricelistId, false, dryMatterValues, dryMatterSystemNutrientId, settings, percentageFactor, batchFactor, toBatchWeight, reportLanguageId, unitSystemId, referenceExternalConstraintName, hasPermissionIgnoreBlockedRecipe, pricesHelper);
                // The totals are read right after the first recalculation, so they come from the
                // prices computed under the pricelist override.
                reportData.TotalPrice1 = formula.VisualTotalPrice;
                reportData.TotalPriceOnProduct1 = formula.VisualTotalPriceOnProduct;
            }

            Dictionary<string, double?> compositionValuePricesPricelistExpandedByDomainKey = null;
            if (formula.FormulaIngredientPricelistId != null)
            {
                // A second full recalculation runs with expanded set to true, because flat and
                // expanded compositions can contain different rows and domain keys.
                compositionValuePricesPricelistExpandedByDomainKey = await GetCompositionValuePricesByDomainKeyForPricelist(formula, formula.FormulaIngredientPricelistId, true, dryMatterValues, dryMatterSystemNutrientId, settings, percentageFactor, batchFactor, toBatchWeight, reportLanguageId, unitSystemId, referenceExternalConstraintName, hasPermissionIgnoreBlockedRecipe, pricesHelper);
            }

            // Rations keep their rows in the ration composition lists and every other formula uses
            // the recipe lists; each list is priced from the dictionary built with the matching
            // expanded flag.
            if (formula is Ration)
            {
                foreach (var compositionValue in reportData.ReportRationComposition)
                {
                    var domainKey = compositionValue.DomainKey;

                    compositionValue.Price1 = compositionValuePricesPricelistByDomainKey?.GetValueForKey(domainKey);
                    compositionValue.PriceContribution1 = CalculatePriceContribution(compositionValue.Price1, compositionValue, formula, unitConverter, wds);
                }

                foreach (var compositionValue in reportData.ReportRationCompositionExpanded)
                {
                    var domainKey = compositionValue.DomainKey;

                    compositionValue.Price1 = compositionValuePricesPricelistExpandedByDomainKey?.GetValueForKey(domainKey);

                    compositionValue.PriceContribution1 = CalculatePriceContribution(compositionValue.Price1, compositionValue, formula, unitConverter, wds);
                }
            }
            else
            {
                foreach (var compositionValue in reportData.ReportRecipeComposition)
                {
                    var domainKey = compositionValue.DomainKey;

                    compositionValue.Price1 = compositionValuePricesPricelistByDomainKey?.GetValueForKey(domainKey);
                    compositionValue.PriceContribution1 = CalculatePriceContribution(compositionValue.Price1,
                        compositionValue, formula, unitConverter, wds);
                }

                foreach (var compositionValue in reportData.ReportRecipeCompositionExpanded)
                {
                    var domainKey = compositionValue.DomainKey;

                    compositionValue.Price1 = compositionValuePricesPricelistExpandedByDomainKey?.GetValueForKey(domainKey);

                    compositionValue.PriceContribution1 = CalculatePriceContribution(compositionValue.Price1,
                        compositionValue, formula, unitConverter, wds);
                }
            }
        }

        /// <summary>
        /// Sets IngredientPricelistIdOverride on the formula and leaves it set after returning, so
        /// later price calculations on the same formula still use this pricelist. ToDictionary
        /// throws if two composition rows share a DomainKey.
        /// </summary>
        private static async Task<Dictionary<string, double?>> GetCompositionValuePricesByDomainKeyForPricelist(Formula formula, int? pricelistId, bool expanded, Dictionary<int, Dictionary<NorrorelTypedId, double?>> dryMatterValues, int? dryMatterSystemNutrientId, ConfigurationSettings settings, double percentageFactor, double batchFactor, bool toBatchWeight, int reportLanguageId, int unitSystemId, string referenceExternalConstraintName, bool hasPermissionIgnoreBlockedRecipe, FormulaCalculatePricesHelper pricesHelper)
        {
            formula.IngredientPricelistIdOverride = pricelistId;
            // Price data is updated before CalculatePrices so the calculation runs on the
            // overridden pricelist's data.
            await pricesHelper.UpdatePriceData(formula, true);
            await pricesHelper.CalculatePrices(formula, true, false, true);

            // Builds the full report composition only to read each row's MaterialPrice, keyed by
            // its DomainKey.
            return new ReportRecipeBaseComposition(formula, formula.GetTypedId(), expanded,
                    formula.Composition, formula.FormulaRelatedData.ProductData?.ProductComposition, formula.MaterialConstraints,
                    formula.MaterialScrapValues, formula.CompositionRemark, formula.ReferenceNutrientDisplayFormatter,
                    dryMatterValues, dryMatterSystemNutrientId, false, settings.Level1SortingMethod,
                    settings.IsLevel1SortingAscending, settings.Level2SortingMethod, settings.IsLevel2SortingAscending,
                    percentageFactor, batchFactor, toBatchWeight, settings.CompositionDisplayTypeName, reportLanguageId,
                    unitSystemId, referenceExternalConstraintName, hasPermissionIgnoreBlockedRecipe)
                .ToDictionary(x => x.DomainKey, x => x.MaterialPrice);
        }

        /// <summary>
        /// Turns a unit price into the row's share of the formula price. For example, price 2.0,
        /// Absolute 50 and one base unit converting to 1 composition unit give amount 50 and 100
        /// before scaling. A percentage composition then divides by 100, giving 1.0, while an
        /// absolute one converts the result with the price weight unit. A null price stays null
        /// through the arithmetic.
        /// </summary>
        private static double? CalculatePriceContribution(double? price,
            ReportRecipeBaseCompositionValue reportCompositionValue, Formula formula,
            UnitConverter.UnitConverter unitConverter, WorkingDataSet wds)
        {
            var visualPrice = price;

            // visualAmount is the size of one base unit in the composition unit, so dividing
            // Absolute by it gives the row amount in base units.
            var visualAmount = unitConverter.ConvertValueFromBaseToUnit(1, wds.UnitSystem.CompositionUnitId);
            var amount = reportCompositionValue.Absolute / visualAmount;

            visualPrice *= amount;

            if (formula.HasAbsoluteComposition)
            {
                visualPrice = unitConverter.ConvertValueFromBaseToUnit(visualPrice, wds.PriceWeightUnitId);
            }
            else
            {
                // Non-absolute compositions hold percentages, so dividing by 100 turns the
                // percentage-weighted price into a fraction of the price.
                visualPrice /= 100;
            }

            return visualPrice;
        }

        /// <summary>
        /// Same computation as the recipe overload, applied to ration composition rows.
        /// </summary>
        private static double? CalculatePriceContribution(double? price,
            ReportRationCompositionValue reportCompositionValue, Formula formula,
            UnitConverter.UnitConverter unitConverter, WorkingDataSet wds)
        {
            var visualPrice = price;

            var visualAmount = unitConverter.ConvertValueFromBaseToUnit(1, wds.UnitSystem.CompositionUnitId);
            var amount = reportCompositionValue.Absolute / visualAmount;

            visualPrice *= amount;

            if (formula.HasAbsoluteComposition)
            {
                visualPrice = unitConverter.ConvertValueFromBaseToUnit(visualPrice, wds.PriceWeightUnitId);
            }
            else
            {
                visualPrice /= 100;
            }

            return visualPrice;
        }

        /// <summary>
        /// Returns null when no reference external constraint is configured or the cache returns no
        /// object for its id.
        /// </summary>
        private async Task<string> GetReferenceExternalConstraintName(ConfigurationSettings settings, Formula formula)
        {
            string referenceExternalConstraintName = null;
            var referenceExternalConstraintId = _businessServices.ApplicationSettings.ReferenceExternalConstraintId;
            if (referenceExternalConstraintId != null)
            {
                var referenceExternalConstraint = await _businessServices.DomainObjectCache.Cache<ExternalConstraint>(referenceExternalConstraintId.Value);
                var wds = _businessServices.WorkingDataSet;
                // The report language takes priority over the data language. If both are null,
                // .Value throws InvalidOperationException.
                var dataLanguageId = settings.ReportLanguageId ?? wds.DataLanguageId.Value;

                referenceExternalConstraintName = referenceExternalConstraint?.Description.GetText(dataLanguageId);
            }

            return referenceExternalConstraintName;
        }

        /// <summary>
        /// Returns only the analysis values for the selected nutrients, in the order of
        /// nutrientSelection, and drops nutrients missing from analysis. A null selection gives an
        /// empty collection, and a null analysis is treated as empty.
        /// </summary>
        private AnalysisValueCollection GetReportIngredientAnalysis(List<int> nutrientSelection, string analysisBaseName, AnalysisValueCollection analysis)
        {
            var reportIngredientAnalysis = new AnalysisValueCollection();
            if (nutrientSelection != null)
            {
                // ToDictionary throws if the analysis holds two values with the same NutrientId.
                var analysisByNutrient = (analysis ?? new AnalysisValueCollection()).ToDictionary(x => x.NutrientId);
                reportIngredientAnalysis.AddRange(nutrientSelection.Select(x => analysisByNutrient.GetValueForKey(x)).Where(x => x != null));
            }
            // Tags each picked value with the analysis base name so the report can show which
            // basis it came from.
            reportIngredientAnalysis?.ForEach(x => x.ReportAnalysisBaseName = analysisBaseName);

            return reportIngredientAnalysis;
        }

        /// <summary>
        /// Rebuilds ReportGeneralConstraints from scratch; clearing first keeps repeated calls from
        /// piling up rows. Each percent or batch constraint yields two rows, one scaled by
        /// percentageFactor and one by batchFactor, and every other constraint yields one unscaled
        /// row.
        /// </summary>
        private async Task FillRationGeneralConstraints(Ration ration, double percentageFactor, double batchFactor)
        {
            // Constraint values are only computed when the ration has general constraints, but the
            // basis analysis is recalculated in every case.
            if (ration.GeneralConstraints.Any())
            {
                await _businessServices.ExecuteSharedFunction(SharedFunction.RationCalculateGeneralConstraintValues, ration);
            }
            await _businessServices.ExecuteSharedFunction(SharedFunction.RationCalculateBasisAnalysis, ration);

            var wds = _businessServices.WorkingDataSet;

            ration.ReportGeneralConstraints.Clear();
            foreach (var generalConstraint in ration.GeneralConstraints)
            {
                // With percentageFactor 10, a minimum of 5 is reported as 50. When the factor is 1
                // the original VariableType objects are reused rather than copied, so the report
                // row shares them with the source constraint.
                var factor = generalConstraint.IsPercentOrBatchConstraint ? percentageFactor : 1;
                ration.ReportGeneralConstraints.Add(new GeneralConstraint
                {
                    GeneralConstraintTypeName = generalConstraint.GeneralConstraintTypeName,
                    VisualMinimum = factor != 1 ? new VariableType { DataTypeName = NorrorelDataType.Numeric.Name, VisualValue = (double?)generalConstraint.VisualMinimum?.Value * factor } : generalConstraint.VisualMinimum,
                    VisualMaximum = factor != 1 ? new VariableType { DataTypeName = NorrorelDataType.Numeric.Name, VisualValue = (double?)generalConstraint.VisualMaximum?.Value * factor } : generalConstraint.VisualMaximum,
                    VisualValue = factor != 1 ? new VariableType { DataTypeName = NorrorelDataType.Numeric.Name, VisualValue = (double?)generalConstraint.VisualValue?.Value * factor } : generalConstraint.VisualValue,
                    ReportUnitId = generalConstraint.IsAmountConstraint ? wds.UnitSystem.CompositionUnitId : (int?) null
                });

                // The extra batch row uses the mapped batch type name and always reports in the
                // composition unit. Its minimum, maximum and value are null wherever the source
                // has none.
                if (generalConstraint.IsPercentOrBatchConstraint)
                {
                    ration.ReportGeneralConstraints.Add(new GeneralConstraint
                    {
                        GeneralConstraintTypeName = GetBatchGeneralConstraintTypeName(generalConstraint.GeneralConstraintType),
                        VisualMinimum = new VariableType { DataTypeName = NorrorelDataType.Numeric.Name, VisualValue = (double?)generalConstraint.VisualMinimum?.Value * batchFactor },
                        VisualMaximum = new VariableType { DataTypeName = NorrorelDataType.Numeric.Name, VisualValue = (double?)generalConstraint.VisualMaximum?.Value * batchFactor },
                        VisualValue = new VariableType { DataTypeName = NorrorelDataType.Numeric.Name, VisualValue = (double?)generalConstraint.VisualValue?.Value * batchFactor },
                        ReportUnitId = wds.UnitSystem.CompositionUnitId
                    });
                }
            }
        }

        /// <summary>
        /// Maps the five amount and dry-matter percentage constraint types to their report batch
        /// counterparts by comparing names; any other type returns null.
        /// </summary>
        private string GetBatchGeneralConstraintTypeName(BestmixFormulaGeneralConstraintType generalConstraintType)
        {
            if (generalConstraintType.Name == BestmixFormulaGeneralConstraintType.AmountBasis.Name)
            {
                return BestmixFormulaGeneralConstraintType.ReportBatchBasis.Name;
            }
            else if (generalConstraintType.Name == BestmixFormulaGeneralConstraintType.AmountConcentrate.Name)
            {
                return BestmixFormulaGeneralConstraintType.ReportBatchConcentrate.Name;
            }
            else if (generalConstraintType.Name == BestmixFormulaGeneralConstraintType.DMPercentageBasis.Name)
            {
                return BestmixFormulaGeneralConstraintType.ReportDMBatchBasis.Name;
            }
            else if (generalConstraintType.Name == BestmixFormulaGeneralConstraintType.DMPercentageConcentrate.Name)
            {
                return BestmixFormulaGeneralConstraintType.ReportDMBatchConcentrate.Name;
            }
            else if (generalConstraintType.Name == BestmixFormulaGeneralConstraintType.DMPercentageTotal.Name)
            {
                return BestmixFormulaGeneralConstraintType.ReportDMBatchTotal.Name;
            }

            return null;
        }

        /// <summary>
        /// When entity is a Parametrics, its equation results are calculated against this formula,
        /// sent by typed id and as JSON without related data, and stored on its ReportData. Any
        /// other entity gives a new empty Parametrics, so callers never receive null.
        /// </summary>
        private async Task<Parametrics> GetParametricsData(IDomainObject entity, Formula formula)
        {
            var parametrics = entity as Parametrics;
            if (parametrics != null)
            {
                var parametricsApiFunctionResponse = await _businessServices.ExecuteFunction(ApiFunction.ParametricsCalculateEquationResult, parametrics, new FunctionArgument { TypedId = formula.GetTypedId(), Json = formula.ToJsonWithoutRelatedData() });
                // The function response JSON is deserialized into the list of equation results
                // shown in the report.
                parametrics.ReportData.ReportParametricsResult = parametricsApiFunctionResponse.Result.Json.FromJson<List<ParametricsEquationResult>>();

                return parametrics;
            }

            return new Parametrics();
        }
        #endregion
    }
}
