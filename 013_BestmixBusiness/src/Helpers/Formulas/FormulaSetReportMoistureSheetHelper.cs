/*
 * Builds the moisture loading-sheet report for a formula: one row per reported material, per
 * dry-matter level and per feeding step. It first computes derived loading-sheet values and, where
 * needed, replaces a concentrate with its sub-recipe's composition. It then picks the materials to
 * report and, for each one, spreads its amount over a band of dry-matter percentages around the
 * formula's own dry matter. Each amount is scaled by the feeding step and the composition total,
 * rounded using the rounding factor, threshold and capacity, converted to the unit system and
 * appended to formula.ReportMoistureSheet, which is returned.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Business.Helpers.Formulas;

/// <summary>
/// Holds only the shared business services, and every other helper is created inside the call, so
/// an instance keeps no report state between calls.
/// </summary>
public class FormulaSetReportMoistureSheetHelper
{
  private readonly IBestmixSharedBusinessServices _businessServices;

  public FormulaSetReportMoistureSheetHelper(IBestmixSharedBusinessServices businessServices)
  {
    _businessServices = businessServices;
  }

  /// <summary>
  /// Rapport vochtig beslagblad
  /// </summary>
  public async Task<List<ReportLoadingSheetRow>> SetReportMoistureSheet(Formula formula,
    MaterialProductionPropertiesCollection customerProductionParameters,
    Dictionary<int, ProductionProperties> siteRoundingFactors)
  {
    // The report data list is emptied at the start of every call, before the from, till and step
    // range is validated.
    formula.ReportData.ReportMoistureSheet = [];

    // voederen van en tot
    var from = formula.LoadingSheetReportFrom;
    var till = formula.LoadingSheetReportTill;
    var step = formula.LoadingSheetReportStep;

    // hulpmiddel
    var formulaCalculateLoadingSheetVisualValuesHelper =
      new FormulaCalculateLoadingSheetVisualValuesHelper(_businessServices);
    // Derived loading-sheet values are computed before the range check, so they are refreshed even
    // when no rows are produced.
    await formulaCalculateLoadingSheetVisualValuesHelper.CalculateLoadingSheetVisualValues(formula);

    // opname beslagblad invoeren, > 0
    if (FormulaLoadingSheetHelper.ValidFromTillStep(from, till, step))
    {
      var composition = formula.Composition.ToList();
      var materialinfos = formula.FormulaMaterialInfos;

      if (formula.FormulateAsConcentrate)
      {
        // Only a concentrate formula without its own concentrate recipe id is expanded. Single
        // requires exactly one included sub-recipe marked as concentrate and throws otherwise.
        if (!formula.ConcentrateRecipeId.HasValue)
        {
          // concentraatregels vervangen door de samenstelling van het onderliggende concentraatrecept
          composition = composition.Where(c => !c.IsConcentrate)
            .Union(formula.IncludedSubRecipes.Single(r => r.IsConcentrate).Composition).ToList();
        }
      }

      // The left join on DomainKey keeps every composition line. Info is null for a line with no
      // material info, and the filters below treat such a line as not reported.
      var normample = from c in composition
        join mi in materialinfos on c.DomainKey equals mi.DomainKey into leftJoined
        from materialInfo in leftJoined.DefaultIfEmpty()
        select new { CompositionValue = c, Info = materialInfo };

      // aantal stappen
      var numberOfSteps = FormulaLoadingSheetHelper.GetNumberOfSteps(from.Value, till.Value, step.Value);
      // The number of steps is counted from the original step before NormalizeStep replaces it;
      // the normalized step is then used to space the step values.
      step = FormulaLoadingSheetHelper.NormalizeStep(from, till, step);

      // te rapporteren markeren
      var compositionRow = normample.Where(x => x.Info?.LoadingSheetUseInReport == true
                                                && x.CompositionValue.AmountAbsolute.HasValue
                                                && Math.Abs(x.CompositionValue.AmountAbsolute.Value) >= 1e-8
                                                && x.Info.LoadingSheetDryMatterRange.HasValue
                                                && Math.Abs(x.Info.LoadingSheetDryMatterRange.Value) >= 1e-8
                                                && x.Info.LoadingSheetDryMatterStep.HasValue
                                                && Math.Abs(x.Info.LoadingSheetDryMatterStep.Value) >= 1e-8
                                                && (formula.LoadingSheetFloaterTypedId != x.CompositionValue.MaterialTypedId ||
                                                    formula.FloaterIsConcentrate != x.CompositionValue.IsConcentrate ||
                                                    formula.LoadingSheetCompositionByName ==
                                                    BestmixLoadingSheetCompositionBy.NumberOfAnimals.Name)).ToList();
      // The rows to report need the report flag and an amount, dry-matter range and dry-matter
      // step of at least 1e-8 in magnitude. They also exclude the floater material with a matching
      // concentrate flag, unless composing by number of animals. The second set is used only for
      // the total. It takes any reported material, or any line printed in the loading-sheet
      // composition, even one with no material info.
      var compositionRowNormalize = normample.Where(x => x.Info?.LoadingSheetUseInReport == true
                                                         || (formula.LoadingSheetComposition
                                                           .GetByDomainKey(x.CompositionValue.DomainKey)?.Print ??
                                                             false));

      // we hebben nu twee composities
      // compositie wordt geschaald naar totaal (percentages) of aantal dieren (1)
      var total = (formula.LoadingSheetCompositionByName == BestmixLoadingSheetCompositionBy.NumberOfAnimals.Name)
        ? 1
        : compositionRowNormalize.Sum(x => x.CompositionValue.AmountAbsolute);

      // create UnitConverter
      UnitConverterComposition unitSystemCompositionCalculator =
        await UnitConverterFactory.BuildUnitCompositionConverter(_businessServices, null);

      // formula dry matter:
      var formulaCalculateCompositionAmountsHelper =
        new FormulaCalculateCompositionAmountsHelper(_businessServices, null);
      // Values are looked up by formula id and then by material typed id; a material without a
      // value is treated as 0 below.
      var formulaDryMatterValues =
        await formulaCalculateCompositionAmountsHelper.GetFormulaDryMatterValues(formula, false);

      // threshold en capacity ophalen
      var formulaCalculateProductionPropertiesHelper =
        new FormulaCalculateProductionPropertiesHelper(_businessServices, formula, formula);

      foreach (var item in compositionRow)
      {
        var formulaDryMatterValue = formulaDryMatterValues.GetValueForKey(formula.Id)
          .GetValueForKey(item.CompositionValue.MaterialTypedId);
        var formulaDryMatterValueNotNull = (formulaDryMatterValue.HasValue) && formulaDryMatterValue.HasValue
          ? formulaDryMatterValue.Value
          : 0.0;

        // The band is centred on the formula's dry matter: with 40 and a range of 10 it runs from
        // 35 to 45 in the material's dry-matter steps.
        var dryMatterFrom = formulaDryMatterValueNotNull - item.Info.LoadingSheetDryMatterRange.Value / 2;
        var dryMatterTill = formulaDryMatterValueNotNull + item.Info.LoadingSheetDryMatterRange.Value / 2;
        var dryMatterStep = item.Info.LoadingSheetDryMatterStep.Value;
        var dryMatterNumberOfSteps = FormulaLoadingSheetHelper.GetNumberOfSteps(dryMatterFrom, dryMatterTill,
          dryMatterStep);

        // FillAmounts may insert one row for the formula's own dry matter and then raises
        // dryMatterNumberOfSteps through ref, so the loop below also covers that row.
        double[] amounts =
          FillAmounts(item.CompositionValue, formulaDryMatterValueNotNull, dryMatterFrom,
            dryMatterStep,
            ref dryMatterNumberOfSteps);

        // regels
        for (var dryMatterStepCounter = 1; dryMatterStepCounter <= dryMatterNumberOfSteps; dryMatterStepCounter++)
        {
          // The fed and rest-feed adjustment is applied once per dry-matter level, before scaling
          // by feeding step.
          var amount = amounts[dryMatterStepCounter - 1];

          // restvoeder toevoegen
          amount = FormulaLoadingSheetHelper.ApplyAmountFedAndRestFeed(formula, amount);

          for (var stepCounter = 1; stepCounter <= numberOfSteps; stepCounter++)
          {
            var reportLoadingSheetRow =
              new ReportLoadingSheetRow(item.CompositionValue.MaterialTypedId, stepCounter, dryMatterStepCounter,
                item.CompositionValue.IsConcentrate);

            // For example, with from 10 and step 5, the third step gives 20.
            var stepValue = from.Value + (stepCounter - 1) * step.Value;

            // An amount of 30 out of a total of 600 at step value 20 gives 1.0 before rounding.
            // When composing by number of animals the total is 1, so the value is step value times
            // the absolute amount.
            double? value = stepValue * (amount / total);
            var roundingFactor = FormulaLoadingSheetHelper.GetRoundingFactor(formula, customerProductionParameters,
                siteRoundingFactors, item.CompositionValue);

            // threshold / capacity
            var threshold = formulaCalculateProductionPropertiesHelper.GetThreshold(
              item.CompositionValue.MaterialTypeName, item.CompositionValue.Id, item.CompositionValue.IsConcentrate, true);
            var capacity = formulaCalculateProductionPropertiesHelper.GetCapacity(
              item.CompositionValue.MaterialTypeName, item.CompositionValue.Id,
              item.CompositionValue.IsConcentrate, true);

            // Rounding is done on base-unit values; conversion to the report unit system happens
            // only afterwards.
            value = FormulaCalculateProductionPropertiesHelper.RoundWeight(value, roundingFactor, threshold, capacity);

            reportLoadingSheetRow.Value = unitSystemCompositionCalculator
              .ConvertValueFromBaseToUnitSystem(value);

            // Rows are appended ordered by material, then dry-matter level, then feeding step.
            formula.ReportMoistureSheet.Add(reportLoadingSheetRow);
          }
        }
      }
    }

    return formula.ReportMoistureSheet;
  }


  /// <summary>
  /// For each dry-matter level, computes the amount that supplies the same dry matter as the
  /// formula amount: amount times formula dry matter divided by that level's percentage. The array
  /// is one longer than the step count so it can hold an inserted row at the formula's own dry
  /// matter.
  /// </summary>
  private static double[] FillAmounts(CompositionValue material, double dryMatterAmount, double dryMatterFrom,
    double dryMatterStep, ref int dryMatterNumberOfSteps)
  {
    var amount = (double)material.AmountAbsolute;
    var amounts = new double[dryMatterNumberOfSteps + 1];

    var loadingSheetDryMatterRangeApplied = false;
    var dryMatterStepCounter = 0;
    // The loop runs past the original count until the formula's dry matter has been placed, either
    // by an exact match or by an inserted row.
    for (var counter = 1; counter <= dryMatterNumberOfSteps || !loadingSheetDryMatterRangeApplied; counter++)
    {
      var currentDryMatterPercentage = dryMatterFrom + dryMatterStepCounter * dryMatterStep;
      double newAmount = 0;

      // When the band passes the formula's dry matter without hitting it, a row with the unchanged
      // amount is inserted. dryMatterStepCounter is not advanced, so the same percentage is
      // handled on the next pass. Example with amount 100, formula 40, from 35, step 4 and three
      // steps: 35 gives 114.29 and 39 gives 102.56. At 43, which exceeds 40, the amount 100 is
      // inserted and the count becomes 4, then 43 gives 93.02.
      if (!loadingSheetDryMatterRangeApplied && currentDryMatterPercentage > dryMatterAmount)
      {
        // afwijkend staat vóór nieuwe regel -> nieuw regel (100%)
        newAmount = amount;
        dryMatterNumberOfSteps++;

        loadingSheetDryMatterRangeApplied = true;
      }
      else
      {
        dryMatterStepCounter++;
        // A match within 1e-9 marks the formula's dry matter as present, so no row is inserted
        // later; the formula below then yields the amount unchanged.
        if (Math.Abs(currentDryMatterPercentage - dryMatterAmount) < 0.000000001)
        {
          // afwijkend staat in nieuwe regel
          loadingSheetDryMatterRangeApplied = true;
        }

        newAmount = (amount * dryMatterAmount / currentDryMatterPercentage);
      }

      amounts[counter - 1] = newAmount;
    }

    // The caller reads only the first dryMatterNumberOfSteps entries, so the last slot stays 0 and
    // unused when no row was inserted.
    return amounts;
  }
}
