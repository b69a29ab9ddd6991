/*
 * Derives per-lot, per-nutrient tolerance bounds from nutrient tolerance tables and then checks
 * lots against those bounds. CalculateNutrientToleranceForLots loads the table referenced by each
 * lot and keeps only the entries on a product or dry-matter basis. For each such entry it computes
 * a min/max pair from the lot's first overlay analysis, then routes that pair by level (Warning or
 * Error) and by basis into one ToleranceValue per nutrient, stored in lot.ToleranceValues. Where
 * several entries hit the same slot, the narrowest band wins. ApplyNutrientToleranceForLots reads
 * those stored values against each lot's last overlay analysis, so it depends on the calculation
 * having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.BatchProcessing.LotAnalysis;

public class LotNutrientToleranceCalculator
{
    /// <summary>
    /// Supplies the domain object cache used to load tolerance tables and the context used to build
    /// the working data set.
    /// </summary>
    private readonly IBestmixSharedBusinessServices _sharedBusinessServices;

    public LotNutrientToleranceCalculator(IBestmixSharedBusinessServices sharedBusinessServices)
    {
        _sharedBusinessServices = sharedBusinessServices;
    }

    /// <summary>
    /// Lots without a tolerance table id are skipped entirely, and their existing ToleranceValues
    /// stay as they are. Lots are grouped by table so that each table's entries are filtered once
    /// and shared by all of its lots.
    /// </summary>
    public async Task CalculateNutrientToleranceForLots(List<Lot> lots)
    {
        var lotsWithToleranceTable = lots.Where(l => l.NutrientToleranceTableId.HasValue).ToList();
        var toleranceTableIds = lotsWithToleranceTable.Select(l => l.NutrientToleranceTableId!.Value).Distinct().ToList();

        var tolerancesTable = await _sharedBusinessServices.DomainObjectCache.Cache<NutrientToleranceTable>(toleranceTableIds);
        // ToDictionary throws if the cache returns two tables with the same id.
        var toleranceTablesById = tolerancesTable.ToDictionary(t => t.Id);

        // Only its UnitSystemId is used here.
        var workingDataSet = new WorkingDataSet(_sharedBusinessServices.Context);

        var groupedLots = lotsWithToleranceTable.GroupBy(l => l.NutrientToleranceTableId!.Value);

        foreach (var lotGroup in groupedLots)
        {
            var toleranceTable = toleranceTablesById.GetValueForKey(lotGroup.Key);

            // Entries on any other basis are dropped here, so the assignment helpers only ever see
            // OnProduct or OnDM.
            var applicableTolerances = toleranceTable.NutrientToleranceValues
                .Where(x => x.BaseTypeName == BestmixFormulaNutrientValueType.OnProduct.Name ||
                            x.BaseTypeName == BestmixFormulaNutrientValueType.OnDM.Name)
                .ToList();

            // Stamps every selected table entry with the working data set's unit system before
            // bounds are derived from it.
            applicableTolerances.ForEach(tol => { tol.UnitSystemId = workingDataSet.UnitSystemId; });

            foreach (var lot in lotGroup.ToList())
            {
                // Clearing first means a rerun replaces the lot's tolerances instead of appending
                // duplicates.
                lot.ToleranceValues.Clear();

                // The first overlay serves as the reference for the bounds, while
                // ApplyNutrientToleranceForLots checks the last one. First() throws on a lot with
                // no overlays.
                var analysisByNutrientId = lot.OverlayAnalysisValues.First().Analysis.ToDictionary(x => x.NutrientId);
                var lotTolerances = new Dictionary<int, ToleranceValue>();

                foreach (var tolerance in applicableTolerances)
                {
                    // A table entry for a nutrient that the reference analysis lacks produces no
                    // tolerance for that nutrient.
                    if (analysisByNutrientId.TryGetValue(tolerance.NutrientId, out var analysisValue))
                    {
                        var lotTolerance = GetOrAddLotTolerance(lotTolerances, tolerance.NutrientId);

                        // If the chosen value is null, both reference-based calculations yield
                        // null bounds through lifted arithmetic.
                        double? value = tolerance.BaseTypeName == BestmixFormulaNutrientValueType.OnProduct.Name
                            ? analysisValue.ValueOnProduct
                            : analysisValue.ValueOnDryMatter;

                        AddToleranceValues(lotTolerance, tolerance, value);
                    }
                }

                lot.ToleranceValues.AddRange(lotTolerances.Values);
            }
        }
    }

    /// <summary>
    /// Only lots with a tolerance table are checked. Any error breach returns Error at once.
    /// Warning breaches only set a flag, so the result is Warning only when no lot breaches an
    /// error bound, and a plain Ok otherwise.
    /// </summary>
    public FunctionResponse ApplyNutrientToleranceForLots(List<Lot> lots)
    {
        var warning = false;

        foreach (var lot in lots)
        {
            if (lot.NutrientToleranceTableId != null)
            {
                var analysis = lot.OverlayAnalysisValues.Last().Analysis.ToDictionary(a => a.NutrientId);

                foreach (var tolerance in lot.ToleranceValues)
                {
                    var analysisValue = analysis.GetValueForKey(tolerance.NutrientId);

                    if (analysisValue != null)
                    {
                        // Error bounds are checked before warning bounds, so the more severe level
                        // wins for a nutrient that breaches both.
                        if (tolerance.IsOutsideErrorToleranceProduct(analysisValue.ValueOnProduct)
                            || tolerance.IsOutsideErrorToleranceDM(analysisValue.ValueOnDryMatter))
                        {
                            return FunctionResponse.Ok().WithEnum(BestmixToleranceLevel.Error);
                        }

                        if (tolerance.IsOutsideWarningToleranceProduct(analysisValue.ValueOnProduct)
                            || tolerance.IsOutsideWarningToleranceDM(analysisValue.ValueOnDryMatter))
                        {
                            warning = true;
                        }
                    }
                }
            }
        }

        if (warning)
        {
            return FunctionResponse.Ok().WithEnum(BestmixToleranceLevel.Warning);
        }

        return FunctionResponse.Ok();
    }

    // Calculation logic of nutrient tolerance

    private ToleranceValue GetOrAddLotTolerance(Dictionary<int, ToleranceValue> lotTolerances, int nutrientId)
    {
        // All entries for one nutrient of a lot accumulate into the same ToleranceValue, which
        // lets warning and error bounds on both bases share one object.
        if (!lotTolerances.ContainsKey(nutrientId))
        {
            var newToleranceValue = new ToleranceValue { NutrientId = nutrientId };
            lotTolerances.Add(nutrientId, newToleranceValue);

            return newToleranceValue;
        }

        return lotTolerances[nutrientId];
    }

    private void AddToleranceValues(ToleranceValue lotTolerance, NutrientToleranceValue tolerance, double? value)
    {
        var (min, max) = CalculateMinMax(tolerance, value);
        AssignMinMaxValues(lotTolerance, tolerance, min, max);
    }

    /// <summary>
    /// An unrecognised tolerance type throws ArgumentOutOfRangeException, which aborts the
    /// calculation for every remaining lot.
    /// </summary>
    private (double? min, double? max) CalculateMinMax(NutrientToleranceValue tolerance, double? value)
    {
        return tolerance.ToleranceTypeName switch
        {
            "AbsoluteFromReference" => CalculateAbsoluteFromReference(value, tolerance.Minimum, tolerance.Maximum),
            "RelativeToReference" => CalculateRelativeToReference(value, tolerance.Minimum, tolerance.Maximum),
            "Absolute" => CalculateAbsolute(tolerance.Minimum, tolerance.Maximum),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// The entry's minimum and maximum are offsets from the reference value. For example, a value
    /// of 10 with a minimum of 1 and a maximum of 2 gives a band of 9 to 12.
    /// </summary>
    private (double? min, double? max) CalculateAbsoluteFromReference(double? value, double? minimum, double? maximum)
    {
        var min = value - minimum;
        var max = value + maximum;

        return (min, max);
    }

    /// <summary>
    /// The entry's minimum and maximum are fractions of the reference value. For example, a value
    /// of 10 with a minimum of 0.1 and a maximum of 0.2 gives a band of 9 to 12.
    /// </summary>
    private (double? min, double? max) CalculateRelativeToReference(double? value, double? minimum, double? maximum)
    {
        var min = value - (value * minimum);
        var max = value + (value * maximum);

        return (min, max);
    }

    /// <summary>
    /// The reference value is ignored, and the entry's own limits are used as fixed bounds.
    /// </summary>
    private (double? min, double? max) CalculateAbsolute(double? minimum, double? maximum)
    {
        return (minimum, maximum);
    }

    /// <summary>
    /// Entries whose level name is neither Warning nor Error are ignored without error.
    /// </summary>
    private void AssignMinMaxValues(ToleranceValue lotTolerance, NutrientToleranceValue tolerance, double? min, double? max)
    {
        switch (tolerance.ToleranceLevelName)
        {
            case "Warning":
                AssignMinMaxWarning(lotTolerance, tolerance, min, max);
                break;
            case "Error":
                AssignMinMaxError(lotTolerance, tolerance, min, max);
                break;
        }
    }

    private void AssignMinMaxWarning(ToleranceValue lotTolerance, NutrientToleranceValue tolerance, double? min, double? max)
    {
        switch (tolerance.BaseTypeName)
        {
            case "OnProduct":
                AssignOnProductMinMaxWarning(lotTolerance, tolerance, min, max);
                break;
            case "OnDM":
                AssignOnDMMinMaxWarning(lotTolerance, tolerance, min, max);
                break;
        }
    }

    private void AssignMinMaxError(ToleranceValue lotTolerance, NutrientToleranceValue tolerance, double? min, double? max)
    {
        switch (tolerance.BaseTypeName)
        {
            case "OnProduct":
                AssignOnProductMinMaxError(lotTolerance, tolerance, min, max);
                break;
            case "OnDM":
                AssignOnDMMinMaxError(lotTolerance, tolerance, min, max);
                break;
        }
    }

    /// <summary>
    /// When several entries apply, the bounds narrow: the largest minimum and the smallest maximum
    /// are kept. For example, minimums of 9 and 9.5 keep 9.5. A comparison with a null candidate is
    /// false, so a null bound only lands in an empty slot. Each bound's decimals come from the
    /// entry that last set it.
    /// </summary>
    private void AssignOnProductMinMaxWarning(ToleranceValue lotTolerance, NutrientToleranceValue tolerance, double? min, double? max)
    {
        if (lotTolerance.MinWarningProduct == null || lotTolerance.MinWarningProduct < min)
        {
            lotTolerance.MinWarningProduct = min;
            lotTolerance.MinWarningProductDecimals = tolerance.NumberOfDecimals;
        }

        if (lotTolerance.MaxWarningProduct == null || lotTolerance.MaxWarningProduct > max)
        {
            lotTolerance.MaxWarningProduct = max;
            lotTolerance.MaxWarningProductDecimals = tolerance.NumberOfDecimals;
        }
    }

    /// <summary>
    /// Applies the same narrowing rule to the dry-matter warning band.
    /// </summary>
    private void AssignOnDMMinMaxWarning(ToleranceValue lotTolerance, NutrientToleranceValue tolerance, double? min, double? max)
    {
        if (lotTolerance.MinWarningDM == null || lotTolerance.MinWarningDM < min)
        {
            lotTolerance.MinWarningDM = min;
            lotTolerance.MinWarningDMDecimals = tolerance.NumberOfDecimals;
        }

        if (lotTolerance.MaxWarningDM == null || lotTolerance.MaxWarningDM > max)
        {
            lotTolerance.MaxWarningDM = max;
            lotTolerance.MaxWarningDMDecimals = tolerance.NumberOfDecimals;
        }
    }


    /// <summary>
    /// Applies the same narrowing rule to the on-product error band.
    /// </summary>
    private void AssignOnProductMinMaxError(ToleranceValue lotTolerance, NutrientToleranceValue tolerance, double? min, double? max)
    {
        if (lotTolerance.MinErrorProduct == null || lotTolerance.MinErrorProduct < min)
        {
            lotTolerance.MinErrorProduct = min;
            lotTolerance.MinErrorProductDecimals = tolerance.NumberOfDecimals;
        }

        if (lotTolerance.MaxErrorProduct == null || lotTolerance.MaxErrorProduct > max)
        {
            lotTolerance.MaxErrorProduct = max;
            lotTolerance.MaxErrorProductDecimals = tolerance.NumberOfDecimals;
        }
    }

    /// <summary>
    /// Applies the same narrowing rule to the dry-matter error band.
    /// </summary>
    private void AssignOnDMMinMaxError(ToleranceValue lotTolerance, NutrientToleranceValue tolerance, double? min, double? max)
    {
        if (lotTolerance.MinErrorDM == null || lotTolerance.MinErrorDM < min)
        {
            lotTolerance.MinErrorDM = min;
            lotTolerance.MinErrorDMDecimals = tolerance.NumberOfDecimals;
        }

        if (lotTolerance.MaxErrorDM == null || lotTolerance.MaxErrorDM > max)
        {
            lotTolerance.MaxErrorDM = max;
            lotTolerance.MaxErrorDMDecimals = tolerance.NumberOfDecimals;
        }
    }
}
