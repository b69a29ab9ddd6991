/*
 * Builds the livestock-feeding section of a report from side-loaded data and appends it to the
 * report source list. Stage ids, animals and ration ids are wrapped in their report row types, and
 * the calculation result is attached. Each result row gets the report parameter indexes, and each
 * of its material rows gets an overlay description looked up by material id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Report;

namespace Bestmix.Business.Helpers.Reports
{
    /// <summary>
    /// Helper class for extracting the live stock results to the report
    /// </summary>
    public class GetReportLiveStockDataHelper
    {
        private readonly IBestmixSharedBusinessServices _services;

        public GetReportLiveStockDataHelper(IBestmixSharedBusinessServices services)
        {
            _services = services;
        }

        public async Task FillRationLivestockFeedingReportSource(List<ReportDataDto> source, ReportLivestockFeedingSideLoadedData? data, Dictionary<int, string> overlayDictionary)
        {
            // If the data or its CustomerId is null, nothing is added to the source.
            if (data?.CustomerId is { } customerId)
            {
                var customerData = new ReportLivestockFeeding { CustomerId = customerId };
                data.LivestockStageIds.ForEach(x =>
                {
                    customerData.LivestockStages.Add(new ReportLivestockFeedingLivestockStage{LivestockStageId = x});
                });
                data.LivestockAnimalParameterValues.ForEach(x =>
                {
                    customerData.Animals.Add(new ReportLivestockFeedingAnimal(){Code = x.AnimalCode, LivestockStageId = x.CurrentLivestockStageId});
                });
                data.RationIds.ForEach(x =>
                {
                    customerData.Rations.Add(new ReportLivestockFeedingRation { RationId = x });
                });
                
                customerData.CalculationResult = data.CalculationResult;
                // Rows are changed in place, so the caller's data also carries the indexes and
                // overlay descriptions afterwards.
                foreach (var row in data.CalculationResult)
                {
                    row.ParametersShowInReportIndexes = data.ParametersShowInReportIndexes;
                    row.MaterialRows.ForEach(x =>
                    {
                        x.IngredientOverlayDescription = overlayDictionary.GetValueForKey(x.Id);
                    });
                }
                
                source.Add(new ReportDataDto("Livestock Feeding", typeof(ReportLivestockFeeding), customerData));
            }

            // Nothing is awaited before this, so the method runs synchronously and returns an
            // already completed task.
            await Task.CompletedTask;
        }
    }
}
