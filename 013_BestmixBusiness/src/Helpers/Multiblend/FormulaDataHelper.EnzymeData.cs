using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Dtos.Customers;
using Norrorel.Framework.Exceptions;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using System.Dynamic;
using Bestmix.ImportExport.Domain.Dtos;
using System.Net.Http;
using Newtonsoft.Json;
using Bestmix.Business.Helpers;
using Microsoft.CodeAnalysis.CSharp;

namespace Bestmix.Business.Helpers.Multiblend;
/// <summary>
/// Helper class for managing and preparing formula data within the Bestmix business context.
/// </summary>
public sealed partial class FormulaDataHelper
{
    /// <summary>
    /// Ensures that enzyme related calculations are applied to a specific formula and its included sub‑formulas.
    /// Only relevant when the enzyme feature is available to the current user.
    /// The method calculates enzyme raises from the main formula (including included formulas),
    /// and then updates the analysis values for the specific formula, after the composition has already been calculated.
    /// </summary>
    /// <param name="analysisSiteId">Optional site identifier used for analysis. If null, the main formula's SiteId is used.</param>
    /// <param name="mainFormula">The main formula whose data should always be used for enzyme calculation.</param>
    /// <param name="composition">The calculated composition values that include enzyme enrichments.</param>
    /// <param name="materialTree">Tree of included and nested materials.</param>
    /// <param name="multiblendFormulaCache">Cache with formula related lookup data.</param>
    /// <param name="formulasByTypedId">Lookup of all formulas by their typed identifier.</param>
    /// <param name="nutrientsById">Lookup of nutrients by id.</param>
    /// <param name="compositionAnalysisCalculator">Calculator used to compute analysis values per ingredient.</param>
    private void EnsureEnzymeData(int? analysisSiteId, FormulaData mainFormula, List<CompositionValueWithCustomerSite> composition, MaterialTree materialTree, FormulaCache multiblendFormulaCache, IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, Dictionary<int, INutrient> nutrientsById, CompositionAnalysisCalculator compositionAnalysisCalculator)
    {
        // Without the enzyme feature the method does nothing and all enzyme amounts stay as they
        // are.
        if (_businessServices.Context.Permissions.HasFeature((NorrorelFeature)BestmixFeature.Enzymes))
        {
            // Always use main formula data for enzyme calculation
            var subFormulas = GetMainWithIncludes(mainFormula, materialTree, formulasByTypedId);
            // The list holds the main formula itself together with its included formulas, so the
            // main formula's constraints are updated too.
            foreach (var formula in subFormulas)
            {
                // A main formula inclusion rate of zero or null is treated as 1, so the division
                // in the amount calculation never divides by zero through this factor and leaves
                // amounts unscaled.
                var inheritingInclusionRate = (mainFormula.InclusionRate == 0 || mainFormula.InclusionRate == null) ? (double?)1 : mainFormula.InclusionRate;
                // Only constraints with a real enzyme model (non-zero id) and a known activity
                // nutrient are handled; the nutrient id is later cast from nullable, which relies
                // on this filter.
                var enzymeMaterialConstraints = formula.MaterialConstraints.Where(x => x.EnzymeModel != null && x.EnzymeModel.Id != 0 && x.EnzymeModel.ActivityNutrientId != null).ToList();
                // The analysis is recomputed only when this formula has enzyme constraints, and
                // once per such formula.
                if (enzymeMaterialConstraints.Any())
                {
                    // calculate enzyme raises from main formula (including included formulas)
                    var unitConverter = new AnalysisCalculatorData(nutrientsById, null, null, _businessServices.ApplicationSettings, null);
                    // The analysis is always computed from the whole composition and the main
                    // formula's overlays, not from the sub-formula being processed, so every
                    // sub-formula is raised against the same values.
                    var enzymeRaises = compositionAnalysisCalculator.GetIngredientAnalysis(composition, multiblendFormulaCache, unitConverter, null, false, false, false, null, null, null, null, mainFormula.IngredientOverlays, false, false, false, true, false);

                    #region calculate values

                    // Constraints are matched to analysis rows on site, customer and material; a
                    // given analysisSiteId overrides each formula's own site. Constraints without
                    // a matching row keep their amounts, and several matching rows apply the
                    // update once per row, the last one winning.
                    enzymeMaterialConstraints.Join(enzymeRaises, x => (analysisSiteId ?? formula.SiteId, formula.CustomerId, x.MaterialTypedId), x => (x.SiteId, x.CustomerId, x.MaterialTypedId), (MaterialConstraint, IngredientAnalysisValues) => (MaterialConstraint, IngredientAnalysisValues))
                    .ForEach(x =>
                    {
                        // raised by enzyme activity
                        var analysisValue = x.IngredientAnalysisValues.Analysis.GetByNutrientId((int)x.MaterialConstraint.EnzymeModel.ActivityNutrientId);
                        // Every inclusion rate of the enzyme model is rescaled with the same
                        // analysis value.
                        x.MaterialConstraint.EnzymeModel.EnzymeInclusionRates.ForEach(y =>
                        {
                            // When the activity nutrient value on the product is zero or missing,
                            // the amount cannot be derived, so the existing amount is kept (null
                            // becomes 0). Otherwise Amount = InclusionRate / ValueOnProduct /
                            // inheritingInclusionRate, e.g. rate 100, value 50, main inclusion 0.5
                            // gives 4.
                            y.Amount = (analysisValue?.ValueOnProduct ?? 0) == 0 // inclusionRate in inclusionBase (could set analysisValue = 0 in MaterialAnalsyis) => means that total amount of it per analysisValue.ValueOnProduct
                                ? y.Amount ?? 0
                                : (y.InclusionRate / analysisValue.ValueOnProduct) / inheritingInclusionRate;

                        });
                    });

                    #endregion
                }
            }
        }
    }
    /// <summary>
    /// Get analyses for each ingredient in the composition.
    /// </summary>
    /// <param name="mainFormula">Primary formula to use when computing analysis.</param>
    /// <param name="composition">Composition entries to analyse.</param>
    /// <returns>List of ingredient-level analysis results.</returns>
    private async Task<List<IngredientAnalysisValues>> GetIngredientAnalysisFromComposition(FormulaData mainFormula, List<CompositionValueWithCustomerSite> composition, FormulaCache formulaCache, bool applyEnzymeRaises, NorrorelTypedId materialTypedId = null!, bool calculateRatios = true, bool calculateSums = true)
    {
        // A new calculator is created on each call, so no calculator state carries over between
        // calls.
        CompositionAnalysisCalculator calculator = new CompositionAnalysisCalculator(_businessServices);

        // Ingredients get an analysis without the reference nutrient, base and density of the main
        // formula, and enzyme raises are always applied for them, regardless of applyEnzymeRaises.
        if (materialTypedId != null && materialTypedId.IsIngredient())
        {
            return await calculator.GetIngredientAnalysis(
                composition,
                formulaCache,
                null,
                calculateRatios,
                calculateSums,
                false,
                null,
                null,
                null,
                null,
                mainFormula.IngredientOverlays,
                true,
                false,
                true, true, true);
        }
        else
        {
            // Other materials are analysed relative to the main formula's reference nutrient, base
            // and density, and enzyme raises follow the caller's applyEnzymeRaises.
            return await calculator.GetIngredientAnalysis(
                composition,
                formulaCache,
                null,
                calculateRatios,
                calculateSums,
                false,
                null,
                mainFormula.ReferenceNutrientId,
                mainFormula.ReferenceNutrientBase,
                mainFormula.Density,
                mainFormula.IngredientOverlays,
                applyEnzymeRaises,
                false,
                true, true, true);
        }
    }
}
