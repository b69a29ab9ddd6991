/*
 * Works out the ingredient analysis a formula product would have with a set of extra ingredients,
 * gives newly added material constraints sequence numbers, and can recompute the whole product
 * afterwards. GetIngredientAnalysis adds the missing ingredients to the composition for a moment,
 * unmixes it, analyses it against a formula cache and then takes those entries out again.
 * RecalculateProduct runs weights, related data, production properties, visual amounts, material
 * quantities and prices in a set order. _formula, _businessServices and
 * _extraIngredientValueCollection are not declared here, so they come from the generic base.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Business.Helpers.Formulas
{
    public class FormulaExtraIngredientsHelper : ExtraIngredientsHelperBase<Bestmix.Domain.DomainObjects.Formulas.Product>
    {
        private readonly FormulaHelper _formulaHelper;
        private readonly FormulaCalculateCompositionAmountsHelper _formulaCalculateCompositionAmountsHelper;

        // This property is used if extra ingredients are evaluated as part of further processing (to avoid multiple unmixing of the formula).
        // If this property is null, the global formula cache is created internally before CalculateIngredientAnalysis is called
        private readonly FormulaCache _globalFormulaCache;

        /// <summary>
        /// Both helpers share the base's business services, and the same FormulaHelper instance is
        /// handed to the composition-amounts helper, so RecalculateProduct works through one helper
        /// pair.
        /// </summary>
        public FormulaExtraIngredientsHelper(
            IBestmixSharedBusinessServices businessServices,
            string defaultConstraintTypeName,
            Bestmix.Domain.DomainObjects.Formulas.Product product,
            ExtraIngredientValueCollection extraIngredientValueCollection = null,
            FormulaCache globalFormulaCache = null) : base(businessServices, defaultConstraintTypeName, product, extraIngredientValueCollection)
        {
            _formulaHelper = new FormulaHelper(_businessServices);
            _formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(_businessServices,
                _formulaHelper);
            _globalFormulaCache = globalFormulaCache;
        }

        public async Task RecalculateProduct()
        {
            FormulaCalculateProductionPropertiesHelper productionPropertiesHelper = new FormulaCalculateProductionPropertiesHelper(_businessServices, _formula, _formula);
            await productionPropertiesHelper.CalculateRoundedWeights(_formula?.ApplyProductionParameters, false);

            await _formulaHelper.RefreshFormulaRelatedData(_formula, true, true, true, true);
            await _formulaHelper.ApplyProductionProperties(_formula, false, false, false);

            await _formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAndSubRecipes(_formula);
            await _formulaCalculateCompositionAmountsHelper.CalculateReferenceVisualAmountsFormulaAndSubRecipes(_formula);

            FormulaCache formulaCache = _formula.FormulaRelatedData.FormulaCache;
            await _formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsMain(_formula, formulaCache, true);

            await _formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsExternalSumFormula(_formula, null);

            await _formulaCalculateCompositionAmountsHelper.CalculateMaterialsQuantity(_formula);

            FormulaCalculatePricesHelper recipeCalculatePricesHelper = new FormulaCalculatePricesHelper(_businessServices, null, null);
            await recipeCalculatePricesHelper.UpdatePriceData(_formula, true, null);
            await recipeCalculatePricesHelper.CalculatePrices(_formula, true, false, true, true, true, false);

            // Runs last, after every amount and price has been recomputed.
            _formulaHelper.SetOptimizationInvalid(_formula, null);
        }

        protected override async Task<List<IngredientAnalysisValues>> GetIngredientAnalysis()
        {
            List<CompositionValue> addComposition =
                _extraIngredientValueCollection.Select(
                        x => new CompositionValue(BestmixDomainType.Ingredient.Name, x.Id, false))
                    .Where(x => _formula.Composition.Find(x.MaterialTypedId, x.IsConcentrate) == null).ToList();

            // A new FormulaHelper is made here rather than reusing _formulaHelper.
            FormulaHelper formulaHelper = new FormulaHelper(_businessServices);
            if (addComposition.Any())
            {
                _formula.Composition.AddRange(addComposition);
                if (_globalFormulaCache == null)
                {
                    await formulaHelper.RefreshFormulaRelatedData(_formula, true, false, false, false);
                }
            }

            CompositionAnalysisCalculator compositionAnalysisCalculator = new CompositionAnalysisCalculator(_businessServices);
            // Only unmixed rows whose site and customer match the formula's are analysed; rows for
            // other sites or customers are dropped.
            List<CompositionValueWithCustomerSite> unmixComposition =
                formulaHelper.UnmixComposition(_formula, _formula, true, null, null, null, false).Where(x => x.SiteId == _formula.SiteId &&
                    x.CustomerId == _formula.CustomerId).ToList();

            List<IngredientAnalysisValues> result = await compositionAnalysisCalculator.GetIngredientAnalysis(unmixComposition, this._globalFormulaCache ?? this._formula.FormulaRelatedData.FormulaCache, null, false, false, false, 1d, _formula.ReferenceNutrientId, _formula.ReferenceNutrientBase, _formula.Density, _formula.IngredientOverlays, true, true, true, true, true);

            // Removes just the temporary entries, so the composition goes back to its previous
            // content once the analysis is done.
            _formula.Composition.RemoveRange(addComposition);

            return result;
        }

        protected override void AddMaterials(List<MaterialConstraint> addedMaterialConstraints)
        {
            // Continues numbering after the current highest Sequence; DefaultIfEmpty makes an
            // empty collection start from 0. Example: existing 3 and 7 give the two new
            // constraints 8 and 9; with none present they get 1 and 2.
            int maxSequence =
                _formula.FormulaMaterialConstraints.Select(x => x.Sequence).DefaultIfEmpty()
                    .Max();

            foreach (MaterialConstraint c in addedMaterialConstraints)
            {
                c.Sequence = ++maxSequence;
            }

            this._formula.FormulaMaterialConstraints.AddRange(addedMaterialConstraints);
        }
    }
}
