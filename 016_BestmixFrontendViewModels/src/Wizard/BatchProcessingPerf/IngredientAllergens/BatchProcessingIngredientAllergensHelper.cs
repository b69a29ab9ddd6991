/*
 * Loads and saves ingredient allergen rows for batch processing by calling two server API
 * functions with the shared wizard configuration. GetRows builds its argument from the two
 * entity-id selections and deserializes the JSON result into rows, while SaveChanges sends only
 * the rows flagged as changed, together with a reason text.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System.Threading.Tasks;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.ApiFunctions;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientAllergens;

public class BatchProcessingIngredientAllergensHelper
{
    private readonly ISharedConfiguration _sharedState;
    private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;

    /// <summary>
    /// The raw shared services are wrapped once here, and both calls below go through this wrapper.
    /// </summary>
    public BatchProcessingIngredientAllergensHelper(ISharedBusinessServices sharedBusinessServices, ISharedConfiguration sharedState)
    {
        _sharedState = sharedState;
        _bestmixSharedBusinessServices = new BestmixSharedBusinessServices(sharedBusinessServices);
    }

     public async Task<List<BatchProcessingIngredientAllergensRow>> GetRows()
    {
        // The first selection is passed as a list, keeping order and duplicates, and the second as
        // a set, so duplicate ids there collapse; a null configuration, selection or collection
        // throws here.
        CalculateBatchProcessingIngredientAllergensRowsArg functionArg = 
            new(_sharedState.Configuration!.Selections!.ObjectCollection1!.EntityIds.ToList(),
                _sharedState.Configuration.Selections.ObjectCollection2!.EntityIds.ToHashSet());

        var functionResult = await _bestmixSharedBusinessServices.ExecuteFunction(
            ApiFunction.CalculateBatchProcessingIngredientAllergensRows, _sharedState.Configuration!,
            functionArg);
        
        return functionResult.Result.Json.FromJson<List<BatchProcessingIngredientAllergensRow>>()!;
    }
    
    public async Task SaveChanges(List<BatchProcessingIngredientAllergensRow> processingRows, string reasonForChange)
    {
        var changedValues = processingRows.Where(x => x.HasChanges);
        // With no changed rows, including an empty list, no server call is made.
        if (changedValues.Any())
        {
            await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.ExecuteBatchProcessingIngredientAllergensRows,_sharedState.Configuration!,
                new FunctionArgument().WithJsonObject(changedValues).WithString(reasonForChange));
        }
    }
}
