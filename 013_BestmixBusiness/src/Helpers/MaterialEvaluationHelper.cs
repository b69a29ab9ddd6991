/*
 * Fills the display fields of the ingredients in the configuration's material evaluation
 * collection, editing those shared objects in place over three stages.
 * CalculateSharedDataForMaterialEvaluation sets descriptions, dry matter, visual limits, type name
 * and storage loss. CalculatePreOptimizationMaterialEvaluationFields fills prices before the
 * storage loss correction. CalculatePostOptimizationMaterialEvaluationFields builds one input row
 * per ingredient from those earlier values and checks the formula can be optimized. It then runs
 * the material evaluation function and turns the result rows into price advantage, weight,
 * percentage of dry matter and relative price for each ingredient.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.IngredientOverlays;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.MaterialEvaluation;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers
{
    public class MaterialEvaluationHelper
    {
        /// <summary>
        /// Gives access to the function executor, the domain object cache and the permission
        /// context.
        /// </summary>
        private readonly BestmixSharedBusinessServices _businessServices;
        /// <summary>
        /// Holds MaterialEvaluationIngredientCollection, which every public method reads and writes
        /// in place, plus the storage loss settings.
        /// </summary>
        private readonly ConfigurationSettings _configurationSettings;

        public MaterialEvaluationHelper(BestmixSharedBusinessServices businessServices, ConfigurationSettings configurationSettings)
        {
            _businessServices = businessServices;
            _configurationSettings = configurationSettings;
        }

        /// <summary>
        /// Maps material ids to the description overlays for the given customer. Callers use it
        /// only when the customer id is above -1.
        /// </summary>
        private async Task<Dictionary<int, string>> RetrieveCustomerSpecificMaterialDescriptions(int formulaCustomerId)
        {
            var overlaysHelper = new OverlaysHelper(_businessServices);
            var customerOverlaysResult = await overlaysHelper.GetIngredientOverlayDescriptionsForCustomer(formulaCustomerId);
            return customerOverlaysResult;
        }
        
        /// <summary>
        /// Each ingredient's dry matter, limits and description are recomputed on every call.
        /// Storage loss values change only when shouldRecalculateStorageLossVisualValues is set;
        /// otherwise the earlier StorageLossVisualValue stays for the post-optimization stage.
        /// </summary>
        public async Task CalculateSharedDataForMaterialEvaluation(UnitConverterComposition unitCompositionConverter, int formulaSiteId, int formulaCustomerId, bool shouldRecalculateStorageLossVisualValues)
        {
            var materialEvaluationIngredients = _configurationSettings.MaterialEvaluationIngredientCollection;

            // A customer id of -1 or lower means the formula belongs to no customer, so the
            // generic ingredient description is used.
            var isFormulaCustomerSpecific = formulaCustomerId > -1;

            ParameterValueHelper parameterValueHelper = null;
            Dictionary<int, string> customerMaterialDescriptions = null;
            // The parameter helper is only needed to read storage loss, and the loop uses it only
            // inside the branch that checks the same StorageLossId.
            if (_configurationSettings.StorageLossId.HasValue)
            {
                parameterValueHelper = await ParameterValueHelperFactory.Create(_businessServices);
            }
            if (isFormulaCustomerSpecific)
            {
                customerMaterialDescriptions = await RetrieveCustomerSpecificMaterialDescriptions(formulaCustomerId);
            }

            // One batched call fetches dry matter for all collection materials at once instead of
            // one call per ingredient.
            var ingredientFunctionResponse = await _businessServices.ExecuteFunction(ApiFunction.GetIngredientDryMatterValues, new Ration(), new GetIngredientDryMatterValuesArg(formulaCustomerId, formulaSiteId, materialEvaluationIngredients.Select(x => x.MaterialId).ToList()));

            var dryMatterValuesResult = ingredientFunctionResponse.Result.Json.FromJson<GetIngredientDryMatterValuesResult>();

            foreach (var materialEvaluationIngredient in materialEvaluationIngredients)
            {
                var isAbsoluteConstraint = materialEvaluationIngredient.MaterialType.IsAbsoluteConstraint();

                // The && short-circuits, so customerMaterialDescriptions is read only when it was
                // loaded above. Ingredients without an overlay entry fall back to the ingredient's
                // own description.
                materialEvaluationIngredient.MaterialDescription = isFormulaCustomerSpecific && customerMaterialDescriptions.TryGetValue(materialEvaluationIngredient.MaterialId, out var customerSpecificDescription) ? customerSpecificDescription : materialEvaluationIngredient.Ingredient.DescriptionText;

                // Dry matter arrives as a fraction and is shown as a percentage, so 0.88 becomes
                // 88.
                materialEvaluationIngredient.VisualDMMaterial = dryMatterValuesResult.DryMatterValues.GetValueForKey(materialEvaluationIngredient.MaterialId) * 100;

                // Absolute constraints are quantities and go through the unit converter. Relative
                // ones are stored as fractions and shown as percentages, so a minimum of 0.05
                // becomes 5.
                materialEvaluationIngredient.VisualMinimum = isAbsoluteConstraint ?
                        unitCompositionConverter.ConvertValueFromBaseToUnitSystem(materialEvaluationIngredient.Minimum) :
                        materialEvaluationIngredient.Minimum * 100;

                materialEvaluationIngredient.VisualMaximum = isAbsoluteConstraint ?
                        unitCompositionConverter.ConvertValueFromBaseToUnitSystem(materialEvaluationIngredient.Maximum) :
                        materialEvaluationIngredient.Maximum * 100;

                // An ingredient without a type name is treated as an Amount constraint, so the
                // input row built later always has a type.
                materialEvaluationIngredient.MaterialTypeName ??= BestmixFormulaMaterialConstraintType.Amount.Name;

                if (shouldRecalculateStorageLossVisualValues)
                {
                    if (_configurationSettings.StorageLossId.HasValue)
                    {
                        var ingredient = await _businessServices.DomainObjectCache.Cache<Ingredient>(materialEvaluationIngredient.MaterialId);
                        // The storage loss value is looked up by the configured parameter id as a
                        // string key. A missing parameter yields null, which is passed on to the
                        // helper as is.
                        var storageLossDbValue = ingredient.ParameterValues.GetByDomainKey(_configurationSettings.StorageLossId.ToString())?.Value;
                        var storageLossValue = parameterValueHelper.GetVisualValueForValue(_configurationSettings.StorageLossId.Value, NorrorelDataType.Numeric, storageLossDbValue);
                        materialEvaluationIngredient.StorageLossVisualValue = (double?)storageLossValue;
                    }
                    else
                    {
                        // With no storage loss parameter configured, the value is cleared, so
                        // later divisions use 0 and leave prices unchanged.
                        materialEvaluationIngredient.StorageLossVisualValue = null;
                    }
                }
            }
        }

        /// <summary>
        /// Only ingredients whose before-correction price is still null are filled, so prices set
        /// by an earlier call are kept.
        /// </summary>
        public void CalculatePreOptimizationMaterialEvaluationFields(Dictionary<int, MaterialEvaluationVisualPriceData> ingredientPricesDictionary)
        {
            var materialEvaluationIngredients = _configurationSettings.MaterialEvaluationIngredientCollection;

            foreach (var materialEvaluationIngredient in materialEvaluationIngredients)
            {
                if (materialEvaluationIngredient.VisualPriceBeforeStorageLossCorrection is null)
                {
                    ingredientPricesDictionary.TryGetValue(materialEvaluationIngredient.MaterialId, out var ingredientPrices);
                    materialEvaluationIngredient.VisualPriceBeforeStorageLossCorrection = ingredientPrices.MaterialVisualPriceBeforeStorageLossCorrection;
                    materialEvaluationIngredient.VisualPriceOnPercentDMBeforeStorageLossCorrection = ingredientPrices.MaterialVisualPriceOnPercentDMBeforeStorageLossCorrection;
                }
            }
        }

        /// <summary>
        /// Expects CalculateSharedDataForMaterialEvaluation to have run, since the input rows use
        /// its visual limits, type name and storage loss. On success it returns Ok with no payload;
        /// on failure it returns the validation or evaluation failure.
        /// </summary>
        public async Task<FunctionResponse> CalculatePostOptimizationMaterialEvaluationFields(
           Formula mainFormula, 
           Dictionary<int, MaterialEvaluationVisualPriceData> ingredientPricesDictionary, 
           int formulaCustomerId, 
           OptimizationType optimizationType)
        {
            var materialEvaluationIngredients = _configurationSettings.MaterialEvaluationIngredientCollection;

            var ingredientEvaluationInputData = new List<IngredientEvaluationInputRow>();

            // Storage loss is divided by this unit factor to get a fraction, and 100 is assumed
            // when no unit is configured. A loss of 5 then gives 5 / 100 = 0.05.
            var storageLossUnitFactor = _configurationSettings.StorageLoss?.Unit?.Factor ?? 100.0;

            if (formulaCustomerId > -1)
            {
                _ = await RetrieveCustomerSpecificMaterialDescriptions(formulaCustomerId);
            }

            foreach (var materialEvaluationIngredient in materialEvaluationIngredients)
            {
                // This repeats the pre-optimization fill, so prices are present even if that stage
                // was skipped.
                if (!materialEvaluationIngredient.VisualPriceBeforeStorageLossCorrection.HasValue)
                {
                    ingredientPricesDictionary.TryGetValue(materialEvaluationIngredient.MaterialId, out var ingredientPrices);
                    materialEvaluationIngredient.VisualPriceBeforeStorageLossCorrection = ingredientPrices.MaterialVisualPriceBeforeStorageLossCorrection;
                    materialEvaluationIngredient.VisualPriceOnPercentDMBeforeStorageLossCorrection = ingredientPrices.MaterialVisualPriceOnPercentDMBeforeStorageLossCorrection;
                }

                ingredientPricesDictionary.TryGetValue(materialEvaluationIngredient.MaterialId, out var ingredientPricesForCalculation);

                // The dry matter price is raised to make up for storage loss. For 190 on dry
                // matter and a 5 percent loss: 190 / (1 - 0.05) = 200.
                materialEvaluationIngredient.VisualPriceOnDM = ingredientPricesForCalculation.MaterialVisualPriceOnDM /
                    (1 - (materialEvaluationIngredient.StorageLossVisualValue ?? 0) / storageLossUnitFactor);

                // The row carries the ingredient's Id, not its MaterialId. The result rows are
                // later matched by an "Ingredient" typed key built from this same Id.
                ingredientEvaluationInputData.Add(new IngredientEvaluationInputRow(
                    materialEvaluationIngredient.Id,
                    false,
                    materialEvaluationIngredient.MaterialTypeName,
                    materialEvaluationIngredient.VisualMinimum,
                    materialEvaluationIngredient.VisualMaximum,
                    materialEvaluationIngredient.VisualPriceBeforeStorageLossCorrection,
                    materialEvaluationIngredient.StorageLossVisualValue));
            }

            var evaluateArg = new FormulaEvaluateMaterialsArg(SubOptimal.IfSubOptimalReturnIt, ingredientEvaluationInputData, optimizationType);

            var formulaEvaluateMaterialsResponse = await FormulaEvaluateMaterials(mainFormula, evaluateArg);

            if (!formulaEvaluateMaterialsResponse.Success)
            {
                return FunctionResponse.Fail(formulaEvaluateMaterialsResponse.ReasonFailure);
            }

            // The result rows are indexed by typed key. ToDictionary throws if two rows share a
            // key.
            var materialEvaluationResultData = formulaEvaluateMaterialsResponse.Result.Json.FromJson<List<IngredientEvaluationResultRow>>()
                .ToDictionary(x => x.MaterialTypedKey, x => x);

            CalculatePriceQualityFields(mainFormula, materialEvaluationIngredients, materialEvaluationResultData);

            return FunctionResponse.Ok();
        }
        /// <summary>
        /// The main formula's result row gives the baseline total price. Each ingredient is
        /// compared against it to get its advantage and relative price.
        /// </summary>
        private void CalculatePriceQualityFields(Formula mainFormula, ConfigurationMaterialEvaluationIngredientCollection materialEvaluationIngredients, Dictionary<MaterialTypedKey, IngredientEvaluationResultRow> materialEvaluationResultData)
        {
            var storageLossUnitFactor = _configurationSettings.StorageLoss?.Unit?.Factor ?? 100.0;

            // The formula's own row is found under its material type name and id.
            var materialTypedKey = new MaterialTypedKey(NorrorelTypedId.Create(mainFormula.MaterialTypeName, mainFormula.Id));
            var formulaTotalPrice = materialEvaluationResultData.GetValueForKey(materialTypedKey).VisualTotalPrice;

            foreach (var materialEvaluationIngredient in materialEvaluationIngredients)
            {
                materialTypedKey = new MaterialTypedKey(NorrorelTypedId.Create("Ingredient", materialEvaluationIngredient.Id));
                var calculatedMaterialEvaluationIngredient = materialEvaluationResultData.GetValueForKey(materialTypedKey);

                // Ingredients with no result row keep the values they had before.
                if (calculatedMaterialEvaluationIngredient != null)
                {
                    // Both before-correction prices are divided by (1 - loss / factor), as is done
                    // for the dry matter price.
                    materialEvaluationIngredient.VisualPriceAfterStorageLossCorrection = materialEvaluationIngredient.VisualPriceBeforeStorageLossCorrection /
                        (1 - (materialEvaluationIngredient.StorageLossVisualValue ?? 0) / storageLossUnitFactor);

                    materialEvaluationIngredient.VisualPriceOnPercentDMAfterStorageLossCorrection = materialEvaluationIngredient.VisualPriceOnPercentDMBeforeStorageLossCorrection /
                        (1 - (materialEvaluationIngredient.StorageLossVisualValue ?? 0) / storageLossUnitFactor);

                    materialEvaluationIngredient.OptimizationStatusName = calculatedMaterialEvaluationIngredient.OptimizationStatusName;

                    // A positive advantage means the formula's total price is higher than the
                    // total price computed for this ingredient's row.
                    materialEvaluationIngredient.VisualPriceAdvantage = formulaTotalPrice - calculatedMaterialEvaluationIngredient.VisualTotalPrice;

                    materialEvaluationIngredient.VisualIngredientWeight = calculatedMaterialEvaluationIngredient.VisualAmountAbsolute;

                    materialEvaluationIngredient.VisualPercentageDM = calculatedMaterialEvaluationIngredient.VisualAmountPercentageDM;

                    // The advantage is scaled to a full 100 percent of dry matter and expressed as
                    // a percentage of the formula price. With a total of 200, an advantage of 4
                    // and 5 percent dry matter: 4 / 0.05 = 80, 80 / 200 * 100 = 40, so the
                    // relative price is 60.
                    var relativeMaterialEvaluationIngredientPrice = (materialEvaluationIngredient.VisualPriceAdvantage / (materialEvaluationIngredient.VisualPercentageDM / 100.0)) / formulaTotalPrice * 100.0;

                    materialEvaluationIngredient.VisualRelativePrice = 100 - relativeMaterialEvaluationIngredientPrice;
                }
            }
        }

        /// <summary>
        /// Checks run in order, and the first one that fails sets the error token. The constraint
        /// validator runs only when all the cheaper checks pass, and a null token means the formula
        /// may be evaluated.
        /// </summary>
        private async Task<FunctionResponse> FormulaEvaluateMaterials(Formula mainFormula, FormulaEvaluateMaterialsArg evaluateArg)
        {
            // Disposing the timer at the end of the block records the END entry after either
            // return.
            using (var sw = new StopWatchTimer("FormulaEvaluateMaterials END", NorrorelTrackCategory.Optimization))
            {
                sw.IntermediateResult("FormulaEvaluateMaterials START");

                TokenWithParameters result = null;
                if (mainFormula.IngredientPricelistId is null)
                {
                    result = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeNoPricelist);
                }
                else if (!mainFormula.MaterialConstraints.Any())
                {
                    result = new TokenWithParameters(BestmixToken.ErrMsg_CannotOptimizeNoMaterials);
                }
                else if (mainFormula.CompositionStateName != null && mainFormula.CompositionStateName != BestmixFormulaCompositionState.Free.Name)
                {
                    result = new TokenWithParameters(mainFormula.CompositionStateName == BestmixFormulaCompositionState.Manual.Name ? BestmixToken.ErrMsg_OptimizeForManualNotAllowed : BestmixToken.ErrMsg_OptimizeForFixedNotAllowed);
                }
                else if (FormulaHelper.HasFixedWithFreeFormula(mainFormula, false))
                {
                    result = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeFixedOrManualIncludedSubRecipesWithFreeIncludedSubRecipesNotAllowed);
                }
                else if (!_businessServices.Context.Permissions.HasFeature(BestmixFeature.IntegerOptimization, false) && SolverHelper.IsNonLinearBecauseOfMultipleOccurrencesOfSameFreeInclude(mainFormula))
                {
                    result = new TokenWithParameters(BestmixToken.ErrMsg_OptimizeMultipleTimesSameRecipe);
                }
                else
                {
                    var formulaConstraintsValidator = new FormulaConstraintsValidator(_businessServices);
                    result = await formulaConstraintsValidator.Validate(mainFormula, evaluateArg.OptimizationType);
                }

                if (result != null)
                {

                    return FunctionResponse.Fail(result);
                }
                else
                {
                    sw.IntermediateResult("FormulaEvaluateMaterials formulaConstraintsValidator.Validate done");

                    var recipe = new Recipe();

                    var cfa = new FormulaExecuteMaterialEvaluationArg(
                        mainFormula, 
                        evaluateArg.SubOptimal, 
                        evaluateArg.IngredientsToAdd, 
                        evaluateArg.OptimizationType, 
                        evaluateArg.OverrideCurrencyId,  
                        evaluateArg.OverridePriceWeightUnitId);
                    
                    // Created ahead of time so the failure branch has an object on which to set
                    // GlobalResult.
                    var materialEvaluationResults = new MaterialEvaluationResults();

                    var ffr = await _businessServices.ExecuteFunction(ApiFunction.FormulaExecuteMaterialEvaluation, recipe, cfa);

                    // Even when the call succeeds, a non-null GlobalResult in the payload means
                    // the evaluation failed as a whole and is returned as a failure. Otherwise
                    // only the per-material results are passed back.
                    if (ffr.ReasonFailure is null)
                    {
                        materialEvaluationResults =  ffr.Result.Json.FromJson<MaterialEvaluationResults>();
                        if (materialEvaluationResults.GlobalResult is null)
                        {                     
                            ffr = FunctionResponse.Ok(materialEvaluationResults.EvaluationResults);
                        }
                        else
                        {
                            ffr = FunctionResponse.Fail(materialEvaluationResults.GlobalResult);
                        }
                    }
                    else
                    {
                        // The call's failure reason is cast to a translate token and wrapped, so
                        // both failure paths return the same kind of result.
                        materialEvaluationResults.GlobalResult = new TokenWithParameters((NorrorelTranslateToken)ffr.ReasonFailure);
                        ffr = FunctionResponse.Fail(materialEvaluationResults.GlobalResult);
                    }
                    return ffr;
                }
            }
        }

    }
}
