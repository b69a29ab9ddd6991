/*
 * Builds the data a livestock feeding report preview needs for one ration. It points the
 * configuration at the ration's customer, sends that customer's boundary parameters and stage
 * selection to the server, and then requests initialized rations, per-animal parameter values and
 * the feeding calculation. Every server call goes through the view model passed to the constructor
 * and is awaited before the next one starts, so the calls run in the order written. The
 * calculation result is reshaped before it is returned: each row gets the same material columns in
 * the same order, with placeholders filling gaps, and one entry per report-visible parameter. In
 * average mode the per-animal rows are then collapsed into one averaged row per livestock stage.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.LivestockFeeding;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Helpers;

public class ReportDefinitionPreviewHelper
{
    /// <summary>
    /// Provides the API client, the list object cache and the function-execution helpers used for
    /// every server call below.
    /// </summary>
    private readonly ViewModelBase _viewModelBase;

    public ReportDefinitionPreviewHelper(ViewModelBase viewModelBase)
    {
        _viewModelBase = viewModelBase;
    }

    /// <summary>
    /// The ration is read from the list object cache only to obtain its customer. That customer id
    /// is sent as the "FeedingLivestockCustomerId" foreign key before livestock feeding is
    /// initialized. Only the first ration returned by LivestockInitializeRations is used; if none
    /// comes back, the calculation result is an empty list rather than an error.
    /// </summary>
    public async Task<ReportLivestockFeedingSideLoadedData> GetReportLivestockFeedingSideLoadedData(Configuration configuration, int rationId)
    {
        var ration = _viewModelBase.ApiClient.ListObjectCache.Get<ListRation>(rationId, true);

        await _viewModelBase.ExecuteFunction(
            ApiFunction.SetConfigurationSettingsBlobForeignKey,
            configuration,
            new FunctionArgument().WithInt(ration.CustomerId).WithString("FeedingLivestockCustomerId")
        );

        await _viewModelBase.ExecuteFunction(ApiFunction.InitializeLivestockFeeding, configuration);

        var overviewDataArgument = new LivestockFeedingRationOverviewData();

        // The full customer object is fetched because its livestock data supplies the boundary
        // parameters and the selected stages here, and the stored per-animal parameter values
        // later.
        var customer = await _viewModelBase.ApiClient.Get<Bestmix.Domain.DomainObjects.Customer>(ration.CustomerId);

        // Boundary parameters that have neither a visual minimum nor a visual maximum are not
        // synced.
        overviewDataArgument.BoundaryParameterValues =
            customer.LivestockData.BoundaryParameterValues
                .Where(v => v.VisualMinimum.HasValue || v.VisualMaximum.HasValue).ToList();

        // Every selected stage is mapped to this one ration. A stage id listed twice only writes
        // the same entry again through the indexer.
        foreach (var stage in customer.LivestockData.LivestockStageSelection)
        {
            overviewDataArgument.LivestockStageWithRation[stage.LivestockStageId] = rationId;
        }

        await _viewModelBase.ApiClient.ExecuteFunction(
            ApiFunction.SyncLivestockRationOverviewData,
            configuration,
            new FunctionArgument().WithJsonObject(overviewDataArgument)
        );
        
        // FirstOrDefault yields null for an empty list, which CalculateLivestockFeedingResult
        // treats as no result.
        var initializedRations = (await _viewModelBase.ExecuteFunction(ApiFunction.LivestockInitializeRations, configuration)).Result.Json
            .FromJson<List<Ration>>().FirstOrDefault();
        
        var calculatedLivestockAnimals =
            await CalculateLivestockAnimals(configuration, ration.CustomerId);

        var reportLivestockResult = new ReportLivestockFeedingSideLoadedData
        {
            CustomerId = ration.CustomerId,
            LivestockStageIds = customer.LivestockData.LivestockStageSelection.Select(s => s.LivestockStageId)
                .ToList(),
            LivestockAnimalParameterValues = calculatedLivestockAnimals,
            RationIds = [ration.Id]
        };

        var calculateLivestockFeedingResult =
            await CalculateLivestockFeedingResult(configuration, calculatedLivestockAnimals, customer, initializedRations);

        reportLivestockResult.CalculationResult = calculateLivestockFeedingResult;

        return reportLivestockResult;
    }

    /// <summary>
    /// Picks the server function by calculation type. Only the Individual name selects per-animal
    /// values; any other name, null included, falls through to the average input function.
    /// </summary>
    private async Task<List<LivestockAnimalParameterValue>> CalculateLivestockAnimals(
        Configuration configuration, int customerId)
    {
        if (configuration.Settings.FeedingLivestockCalculationTypeName ==
            BestmixFeedingLivestockCalculationType.Individual.Name)
        {
            return (await _viewModelBase.ExecuteFunction(ApiFunction.CalculateLivestockAnimalIndividualParameterValues, configuration, new FunctionArgument().WithInt(customerId))).Result.Json
                .FromJson<List<LivestockAnimalParameterValue>>();
        }
        else
        {
            return
                (await _viewModelBase.ExecuteFunction(
                    ApiFunction.CalculateLivestockAnimalAverageInputParameterValues, 
                    configuration, 
                    new FunctionArgument().WithInt(customerId)))
                .Result.Json
                .FromJson<List<LivestockAnimalParameterValue>>();
        }
    }

    /// <summary>
    /// Turns the animal parameter values into feeding rows for the ration, runs the shared
    /// RationIndividualAnimalFeeding function and normalizes its output for the report.
    /// </summary>
    private async Task<List<IndividualAnimalFeedingResultRow>> CalculateLivestockFeedingResult(Configuration configuration,
        List<LivestockAnimalParameterValue> livestockAnimalParameterValues, Bestmix.Domain.DomainObjects.Customer customer,
        Ration rationDomainObject)
    {
        if (rationDomainObject == null)
        {
            return [];
        }

        var rationIndividualAnimalFeedingRows = new List<RationIndividualAnimalFeedingRow>();

        // In Individual mode each entry is one animal. In average mode each entry is a stage-level
        // value set whose AnimalValuesForLiveStock lists its animals, and each of those animals
        // gets a row carrying the stage's parameter values. For example, two entries with 3 and 2
        // animals give 5 rows.
        if (configuration.Settings.FeedingLivestockCalculationTypeName ==
            BestmixFeedingLivestockCalculationType.Individual.Name)
        {
            livestockAnimalParameterValues.ForEach(d =>
            {
                rationIndividualAnimalFeedingRows.Add(
                    new RationIndividualAnimalFeedingRow(d.AnimalCode, d.AnimalIdentifier, d.CurrentLivestockStageId,
                        d.ParameterValues));
            });
        }
        else
        {
            foreach (var livestockAnimalParameterValue in livestockAnimalParameterValues)
            {
                foreach (var animalValue in livestockAnimalParameterValue.AnimalValuesForLiveStock)
                {
                    rationIndividualAnimalFeedingRows.Add(
                        new RationIndividualAnimalFeedingRow(animalValue.AnimalCode, animalValue.AnimalIdentifier,
                            livestockAnimalParameterValue.CurrentLivestockStageId,
                            livestockAnimalParameterValue.ParameterValues));
                }
            }
        }
        
        // All animal rows are wrapped in a single ration row, since only one ration is calculated
        // here.
        var rationIndividualAnimalFeedingRationRows = new List<RationIndividualAnimalFeedingRationRow>()
        {
            new RationIndividualAnimalFeedingRationRow(rationDomainObject, rationIndividualAnimalFeedingRows)
        };

        var configurationNutrients = new List<FeedingLivestockNutrient>();

        foreach (var domainObjectCache in configuration.Selections.FeedingLivestockNutrientsCollection)
        {
            configurationNutrients.Add(new FeedingLivestockNutrient()
            {
                NutrientId = domainObjectCache.NutrientId,
                ShowInCalculatedResult = domainObjectCache.ShowInCalculatedResult,
                FeedingLivestockOptimizationTypeName = domainObjectCache.FeedingLivestockOptimizationTypeName
            });
        }

        var functionArgument = new FunctionArgument().WithPassThroughObject(new RationIndividualAnimalFeedingPassThroughObject(
            (int)configuration.Settings.FeedingLivestockEquationId, rationIndividualAnimalFeedingRationRows,
            configurationNutrients));

        var functionResponse =
            await _viewModelBase.ExecuteSharedFunction(SharedFunction.RationIndividualAnimalFeeding,
                rationDomainObject, functionArgument);

        var result = functionResponse.Result.Json.FromJson<List<IndividualAnimalFeedingResultRow>>();

        // Collects every material used by any result row, keeps the first occurrence of each typed
        // id, and sorts by Id. OrderBy is stable, so materials of different types that share an Id
        // keep their first-seen order. This list fixes the material columns.
        var uniqueMaterials = result.SelectMany((r) => r.MaterialRows.Select((m) => m.Material)).ToList();
        var balanceMaterials = new List<IListObject>();
        
        var existing = new HashSet<NorrorelTypedId>();
        uniqueMaterials.ForEach((m) =>
        {
            if (existing.Add(m.GetTypedId()))
            {
                balanceMaterials.Add(m);
            }
        });

        balanceMaterials = balanceMaterials.OrderBy(m => m.Id).ToList();

        // Rebuilds each row's materials in column order and inserts a placeholder wherever the row
        // lacks a material. For example, with columns 1, 2 and 3, a row holding materials 3 and 1
        // becomes 1, placeholder 2, 3. ToDictionary throws if one row lists the same typed id
        // twice.
        foreach (var individualAnimalFeedingResultRow in result)
        {
            var materialRowsByKey = individualAnimalFeedingResultRow.MaterialRows
                .ToDictionary(i => i.MaterialTypedId);
            individualAnimalFeedingResultRow.MaterialRows.Clear();

            foreach (var material in balanceMaterials)
            {
                var materialTypedId = material.GetTypedId();
                
                if (materialRowsByKey.ContainsKey(materialTypedId))
                {
                    individualAnimalFeedingResultRow.MaterialRows.Add(materialRowsByKey[materialTypedId]);
                }
                else
                {
                    individualAnimalFeedingResultRow.MaterialRows.Add(
                        new IndividualAnimalFeedingResultRow.IndividualAnimalFeedingResultMaterialRow
                        {
                            Id = materialTypedId.Id, MaterialTypeName = materialTypedId.DomainTypeName,
                            IsPlaceHolder = true
                        }
                    );
                }
            }
        }
        
        var visibleParameterIds = configuration.Selections.FeedingLivestockParametersCollection
            .Where(p => p.ShowInReport)
            .Select(p => p.Parameter.Id)
            .ToHashSet();
        
        // Wraps the freshly computed values so they can be looked up by domain key and take
        // precedence over stored ones.
        var newCollection = new LivestockAnimalParameterValueCollection(livestockAnimalParameterValues);

        if (configuration.Settings.FeedingLivestockCalculationTypeName ==
            BestmixFeedingLivestockCalculationType.Individual.Name)
        {
            // For each animal and each visible parameter, the first value with a non-null
            // VisualValue wins, checked in this order: the calculated animal value, the customer's
            // stored animal value, then the ration's own value. If none has one, an empty
            // ParameterValue for that id is added so the column still exists.
            var animalValues = customer.LivestockData.AnimalParameterValues;
        
            foreach (var individualAnimalFeedingResultRow in result)
            {
                // The key uses only the animal code and identifier, and it matches both the
                // calculated and the stored animal values.
                var domainKey = new LivestockAnimalParameterValue(individualAnimalFeedingResultRow.AnimalCode, individualAnimalFeedingResultRow.AnimalIdentifier).DomainKey;

                foreach (int parameterId in visibleParameterIds)
                {
                    var overwriteParameterValue = newCollection.GetByDomainKey(domainKey)
                        ?.ParameterValues.GetParameterValue(parameterId);

                    if (overwriteParameterValue != null && overwriteParameterValue.VisualValue != null)
                    {
                        individualAnimalFeedingResultRow.ParameterValues.Add(overwriteParameterValue);
                        continue;
                    }

                    var originalParameterValue = animalValues.GetByDomainKey(domainKey)?.ParameterValues.GetParameterValue(parameterId);

                    if (originalParameterValue != null && originalParameterValue.VisualValue != null)
                    {
                        individualAnimalFeedingResultRow.ParameterValues.Add(originalParameterValue);
                        continue;
                    }

                    var rationParameterValue = rationDomainObject.ParameterValues?.GetParameterValue(parameterId);

                    if (rationParameterValue != null && rationParameterValue.VisualValue != null)
                    {
                        individualAnimalFeedingResultRow.ParameterValues.Add(rationParameterValue);
                        continue;
                    }

                    individualAnimalFeedingResultRow.ParameterValues.Add(new ParameterValue(parameterId));
                }
            }
        }
        else
        {
            // Average mode replaces the per-animal rows with one row per livestock stage. The
            // server's averaged result values serve as the second fallback for parameters.
            var animalAverageResult =
                (await _viewModelBase.ApiClient.ExecuteFunction(
                    ApiFunction.CalculateLivestockAnimalAverageResultParameterValues, configuration))
                .Result.Json.FromJson<List<LivestockAnimalParameterValue>>();

            var averageResultTempRows = new List<IndividualAnimalFeedingResultRow>();

            foreach (var group in result.GroupBy(r => r.CurrentLivestockStageId))
            {
                int rationId = rationDomainObject.Id;

                var averageTempRow = new IndividualAnimalFeedingResultRow
                {
                    CurrentLivestockStageId = group.Key,
                    RationId = rationId
                };

                // Stage rows are matched by DomainKeyForLivestock, which is built here from the
                // stage id alone.
                var domainKey = new LivestockAnimalParameterValue{CurrentLivestockStageId = averageTempRow.CurrentLivestockStageId}.DomainKeyForLivestock;

                // The weight basis is averaged only over rows that have one: weights 60, 80 and
                // null give 140 / 2 = 70. With no weights at all the quotient is not finite, so it
                // is reset to null.
                var weights = group.Where(r => r.TotalWeightBasis != null).ToList();

                averageTempRow.TotalWeightBasis = weights.Sum(r => r.TotalWeightBasis) / weights.Count;

                if ((averageTempRow.TotalWeightBasis != null) &&
                    (averageTempRow.TotalWeightBasis.Value.IsNaNOrInfinity()))
                {
                    averageTempRow.TotalWeightBasis = null;
                }

                foreach (var parameterId in visibleParameterIds)
                {
                    // A stage parameter takes the freshly calculated value first, then the
                    // server's averaged result, and otherwise an empty ParameterValue.
                    var overwriteParameterValue = newCollection.FirstOrDefault(w => w.DomainKeyForLivestock == domainKey)
                        ?.ParameterValues.GetParameterValue(parameterId);

                    if (overwriteParameterValue != null && overwriteParameterValue.VisualValue != null)
                    {
                        averageTempRow.ParameterValues.Add(overwriteParameterValue);
                        continue;
                    }

                    var averagedResultValue = animalAverageResult.FirstOrDefault(w => w.DomainKeyForLivestock == domainKey)
                        ?.ParameterValues.GetParameterValue(parameterId);

                    if (averagedResultValue != null && averagedResultValue.VisualValue != null)
                    {
                        averageTempRow.ParameterValues.Add(averagedResultValue);
                        continue;
                    }

                    averageTempRow.ParameterValues.Add(new ParameterValue(parameterId));
                }

                // Nutrient rows are grouped by nutrient id across all animals of the stage. The
                // first row object of each group is reused and overwritten with the averages of
                // the non-null targets and values. A group with no non-null target or value ends
                // up with null there.
                var groupedNutrients = group
                    .SelectMany(g => g.NutrientRows)
                    .GroupBy(r => r.NutrientId);

                var averagedNutrients = new List<IndividualAnimalFeedingResultRow.IndividualAnimalFeedingResultNutrientRow>();

                foreach (var nutrientGroup in groupedNutrients)
                {
                    var targets = nutrientGroup.Where(v => v.Target != null).ToList();
                    var values = nutrientGroup.Where(v => v.Value != null).ToList();

                    var first = nutrientGroup.First();

                    first.Target = targets.Sum(g => g.Target) / targets.Count;
                    first.Value = values.Sum(g => g.Value) / values.Count;

                    if (first.Target != null && first.Target.Value.IsNaNOrInfinity())
                    {
                        first.Target = null;
                    }

                    if (first.Value != null && first.Value.Value.IsNaNOrInfinity())
                    {
                        first.Value = null;
                    }

                    averagedNutrients.Add(first);
                }
                
                // Nutrients are sorted by their constraint's display sequence. A constraint
                // without one sorts as TargetPriority1.
                averageTempRow.NutrientRows.AddRange(averagedNutrients.OrderBy(n => n.BestmixFeedingSheetNutrientConstraint.DisplaySequence ??
                                                                             BestmixFeedingSheetNutrientConstraint.TargetPriority1.DisplaySequence));

                // Material rows are grouped by typed id. A real row is preferred as the group's
                // representative, and a placeholder is used only when every animal of the stage
                // lacked the material.
                var groupedMaterials = group
                    .SelectMany(g => g.MaterialRows)
                    .GroupBy(m => m.MaterialTypedId);

                var averagedMaterials = new List<IndividualAnimalFeedingResultRow.IndividualAnimalFeedingResultMaterialRow>();

                foreach (var materialGroup in groupedMaterials)
                {
                    var materials = materialGroup.ToList();

                    var first = materials.FirstOrDefault(r => !r.IsPlaceHolder) ?? materials.First();

                    // Placeholders are left out of the average, so animals that do not get a
                    // material do not pull it down. For example, amounts 4 and 2 plus a
                    // placeholder give 3, not 2. A group made only of placeholders ends up with a
                    // null amount.
                    var validAmounts = materials.Where(r => (!r.IsPlaceHolder) && (r.VisualAmountAbsolute != null)).ToList();

                    first.VisualAmountAbsolute = validAmounts.Sum(g => g.VisualAmountAbsolute) / validAmounts.Count;

                    if (first.VisualAmountAbsolute != null && first.VisualAmountAbsolute.Value.IsNaNOrInfinity())
                    {
                        first.VisualAmountAbsolute = null;
                    }

                    averagedMaterials.Add(first);
                }

                // Ordering by position in the column list keeps the stage rows in the same
                // material order as the per-animal rows.
                averageTempRow.MaterialRows.AddRange(averagedMaterials.OrderBy(m => balanceMaterials.FindIndex(b => b.GetTypedId().Equals(m.MaterialTypedId))));

                averageResultTempRows.Add(averageTempRow);
            }
            
            // From here on only the stage rows are returned. The per-animal rows are dropped,
            // though some of their nutrient and material row objects were reused above.
            result = averageResultTempRows;
        }

        return result;
    }
}
