/*
 * Builds and saves the rows that remove selected materials from rations during batch processing.
 * GetCompositionRows pairs each selected material in the shared state with each ration in the
 * shared configuration, and it keeps only the pairs that the per-ration material map marks for
 * removal. SaveChanges sends the Remove rows to a back-end save function in groups of rations and
 * stops at the first failed call. Both methods read the shared state object given at construction,
 * so its configuration, map and concentrate type must be filled before either is called.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Ration;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.ChangeComposition;

namespace Bestmix.Frontend.ViewModels.Helpers.BatchProcessingPerf.ChangeComposition.RationComposition;

public class BatchProcessingRationRemoveCompositionHelper
{
    private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;
    private readonly SharedBatchProcessingFormulaRemoveComposition _sharedState;

    public BatchProcessingRationRemoveCompositionHelper(
        ISharedBusinessServices sharedBusinessServices,
        SharedBatchProcessingFormulaRemoveComposition sharedState)
    {
        _bestmixSharedBusinessServices = new BestmixSharedBusinessServices(sharedBusinessServices);
        _sharedState = sharedState;
    }

    public List<BatchProcessingRationRemoveCompositionRow> GetCompositionRows()
    {
        // Every ration of the main configuration object is checked against every selected
        // material.
        var listRations = _sharedState.Configuration.GetEntities<ListRation>(ConfigurationObjectIndex.Main);

        var selectedMaterialTypedIds = _sharedState.CompositionRows
            .Select(x => x.MaterialTypedId)
            .ToList();

        var compositionRows = new List<BatchProcessingRationRemoveCompositionRow>();

        // True only when the chosen composition type's name equals the Concentrate name.
        var isConcentrate = _sharedState.ConcentrateRationCompositionType ==
                            BestmixConcentratedRationType.Concentrate.Name;

        foreach (var selectedMaterialTypedId in selectedMaterialTypedIds)
        {
            foreach (var selectedListRation in listRations)
            {
                // A pair becomes Remove only if the ration's map entry holds this material with
                // the expected concentrate flag. For example, if isConcentrate is true but the
                // ration is not formulated as concentrate, the expected flag is false. Rations
                // missing from the map give NoAction.
                var changeCompositionResultName =
                    (_sharedState.MaterialTypeIdsByRationId.TryGetValue(selectedListRation.Id,
                         out var materialDataPairSet)
                     && materialDataPairSet.Any(m =>
                         m.TypedMaterialId == selectedMaterialTypedId
                         && m.IsConcentrate == (isConcentrate && selectedListRation.FormulateAsConcentrate)))
                        ? BestmixChangeCompositionResult.Remove.Name
                        : BestmixChangeCompositionResult.NoAction.Name;

                // NoAction pairs are dropped, so the result holds one Remove row per matching
                // material and ration.
                if (changeCompositionResultName != BestmixChangeCompositionResult.NoAction.Name)
                {
                    var row = new BatchProcessingRationRemoveCompositionRow
                    {
                        MaterialId = selectedMaterialTypedId.Id,
                        MaterialTypeName = selectedMaterialTypedId.DomainTypeName,
                        RationId = selectedListRation.Id,
                        ChangeCompositionResultName = changeCompositionResultName
                    };

                    compositionRows.Add(row);
                }
            }
        }

        return compositionRows;
    }

    public async Task<bool> SaveChanges(List<BatchProcessingRationRemoveCompositionRow> processingRows)
    {
        // An empty list returns before any call is made.
        if (!processingRows.Any())
        {
            return FunctionResponse.Ok();
        }

        // Rows with any result other than Remove are not sent.
        var rowsToRemove = processingRows
            .Where(x => x.ChangeCompositionResultName == BestmixChangeCompositionResult.Remove.Name)
            .ToList();

        const int chunkSize = 400;

        // Chunking distinct ration ids keeps each call to at most 400 rations, and all rows of one
        // ration go in the same call.
        var processingRationIdsChunkList = rowsToRemove
            .Select(x => x.RationId)
            .Distinct()
            .ChunkList(chunkSize);

        var success = true;

        foreach (var processingRationIdsChunk in processingRationIdsChunkList)
        {
            var chunkRows = rowsToRemove
                .Where(x => processingRationIdsChunk.Contains(x.RationId))
                .ToList();

            if (chunkRows.Any())
            {
                // Sends the chunk's rows as JSON with a flag that is true when the concentrate
                // type is selected.
                var functionResponse = await _bestmixSharedBusinessServices.ExecuteFunction(
                    ApiFunction.BatchProcessingRationRemoveCompositionSave,
                    new Domain.DomainObjects.Configuration(),
                    new FunctionArgument()
                        .WithJsonObject(chunkRows)
                        .WithBool(_sharedState.ConcentrateRationCompositionType ==
                                  BestmixConcentratedRationType.Concentrate.Name));

                success = success && functionResponse.Success;

                // After a failed call, later chunks are not sent, and chunks already saved are not
                // rolled back here.
                if (!functionResponse.Success)
                {
                    break;
                }
            }
        }

        // True only if every chunk that was sent succeeded, or if there were no Remove rows.
        return success;
    }
}
