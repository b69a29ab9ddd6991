/*
 * Copies header data from a source formula onto an include concentrate recipe and then hands that
 * recipe to SetDataFromConcentrateInMainFormula. Price, cost, margin and evaporation fields are
 * carried over only when the source is a Recipe; otherwise they are set to null or neutral
 * defaults. The added cost comes from the main formula and is converted into the recipe's currency
 * when the currencies differ. Composition values are cleared before the main-formula step runs.
 * The file also declares the CalculateAnalysisMode enum with Basis and Needed members.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers;

public sealed partial class FormulaHelper
{
    private async Task SetIncludeConcentrateRecipeData(Recipe includeConcentrateRecipe, Formula dataForInclude, Formula mainFormula)
    {
        includeConcentrateRecipe.SiteId = dataForInclude.SiteId;
        includeConcentrateRecipe.CustomerId = dataForInclude.CustomerId;
        includeConcentrateRecipe.AnimalGroupCode = dataForInclude.AnimalGroupCode;
        includeConcentrateRecipe.AnimalTypeId = dataForInclude.AnimalTypeId;
        includeConcentrateRecipe.Code = dataForInclude.Code;
        includeConcentrateRecipe.Description = dataForInclude.Description;
        // A source marked FormulateAsConcentrate yields version 0; any other source keeps its own
        // version.
        includeConcentrateRecipe.Version = dataForInclude.FormulateAsConcentrate ? 0 : dataForInclude.Version;
        includeConcentrateRecipe.CurrencyId = dataForInclude.CurrencyId;
        // The source may be a Formula that is not a Recipe, and such a source carries no overlay
        // price, so the field is nulled rather than copied.
        includeConcentrateRecipe.OverlayPrice = dataForInclude is Recipe ? dataForInclude.OverlayPrice : null;

        var addedCostConcentrate = mainFormula.AddedCostConcentrate;
        // Conversion only runs when there is a nonzero added cost and the two currencies differ; a
        // null or zero value is passed through unchanged.
        if (addedCostConcentrate.HasValue && addedCostConcentrate != 0 &&
            includeConcentrateRecipe.CurrencyId != mainFormula.CurrencyId)
        {
            // Convert value from (UnitConverter is set by main formula actually).
            var unitConverter = await UnitConverterFactory.BuildUnitConverter(_businessServices);
            // To base
            addedCostConcentrate =
                unitConverter.ConvertValueFromUnitToBase(addedCostConcentrate, mainFormula.CurrencyId).Value;
            // To formula
            addedCostConcentrate = unitConverter
                .ConvertValueFromBaseToUnit(addedCostConcentrate, includeConcentrateRecipe.CurrencyId).Value;
        }

        // AddedCost comes from the main formula's AddedCostConcentrate, possibly converted above,
        // not from dataForInclude.
        includeConcentrateRecipe.AddedCost = addedCostConcentrate;
        includeConcentrateRecipe.ProductionCost = dataForInclude is Recipe ? dataForInclude.ProductionCost : null;
        includeConcentrateRecipe.Margin = dataForInclude is Recipe ? dataForInclude.Margin : null;
        includeConcentrateRecipe.BatchWeight = dataForInclude.BatchWeight;
        includeConcentrateRecipe.Sequence = dataForInclude.Sequence;
        includeConcentrateRecipe.Evaporation = dataForInclude is Recipe ? dataForInclude.Evaporation : null;
        // When the source is not a Recipe, factor 1 and the NoEvaporation method act as neutral
        // defaults.
        includeConcentrateRecipe.EvaporationFactor =
            dataForInclude is Recipe ? dataForInclude.EvaporationFactor : 1;
        includeConcentrateRecipe.EvaporationMethodName = dataForInclude is Recipe
            ? dataForInclude.EvaporationMethodName
            : BestmixFormulaEvaporationMethod.NoEvaporation.Name;
        includeConcentrateRecipe.ActiveProductProductMasterId = (dataForInclude as Recipe)?.ActiveProductProductMasterId;

        // Each composition value's block data is reset to null by its domain key, so no values
        // from an earlier include remain on the recipe.
        includeConcentrateRecipe.Composition.ForEach(compositionValue => includeConcentrateRecipe.Composition.AddOrUpdateBlockData(compositionValue.DomainKey, null));

        // Runs last, so it sees the recipe with all fields above already set and its composition
        // cleared.
        this.SetDataFromConcentrateInMainFormula(mainFormula, includeConcentrateRecipe);
    }

    public enum CalculateAnalysisMode
    {
        Basis,
        Needed
    }
}
