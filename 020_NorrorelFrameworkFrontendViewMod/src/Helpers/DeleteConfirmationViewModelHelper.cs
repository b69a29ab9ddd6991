/*
 * Rewrites delete-blocking references whose source is a production order so they name that order's
 * main production order instead. The method picks the matching references from all lists and asks
 * the API once for the main order id of every distinct source id. It then loads the list of
 * production orders and replaces each reference that resolves in both lookups, changing the
 * caller's dictionary in place. When no reference matches or the API call fails, the dictionary is
 * left as it was.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Procision;

namespace Norrorel.Framework.Frontend.ViewModels.Helpers;

public class DeleteConfirmationViewModelHelper
{
    /// <summary>
    /// Foreign keys from targets like ProductionOrderOperations cannot be included to the main ProductionOrder. 
    /// The delete confirm dialog will try to map those references manually
    /// </summary>
    /// <param name="targetDomainType">The target domain type</param>
    /// <param name="referencesPerEntityId">Found references per target entity id</param>
    /// <param name="apiClient">ApiClient</param>
    /// <returns></returns>
    public static async Task MapIncludedProductionOrdersToMainProductionOrders(NorrorelDomainType targetDomainType
        , Dictionary<int, List<RefMapRelationDto>> referencesPerEntityId
        , INorrorelApiClient apiClient)
    {
        // Keeps only references blocked by a delete action but not by cascade delete or security,
        // pointing from a production order to the given target type.
        List<RefMapRelationDto> possibleIncludeReferences = referencesPerEntityId.Values
            .SelectMany(x => x)
            .Where(x => x.IsBlocked && x.IsBlockedByDeleteAction 
                                    && !x.IsBlockedByCascadeDelete 
                                    && !x.IsBlockedBySecurity 
                                    && x.SourceDomainTypeName == BestmixDomainType.ProductionOrder.Name
                                    && x.TargetDomainTypeName == targetDomainType.Name)
            .ToList();
        
        if (possibleIncludeReferences.Any())
        {
            // Distinct source ids, so an order referenced by several targets is sent to the API
            // once.
            HashSet<int> sourceEntityIds = possibleIncludeReferences.Select(x => x.SourceEntityId).ToHashSet();

            FunctionResponse response = await apiClient.ExecuteFunction(
                ApiFunction.ProductionOrderGetMainProductionOrderIdsForIds, 
                new ProductionOrder(), 
                new FunctionArgument().WithJsonObject(sourceEntityIds));
            
            if (response.Success)
            {
                // poId => mainPOId
                Dictionary<int, int> mainPOIdById = response.Result.Json.FromJson<Dictionary<int, int>>();
                // mainPOId => mainPO
                Dictionary<int, ListProductionOrder> mainPOsById = (await apiClient.GetListObjects<ListProductionOrder>()).ToDictionary(x => x.Id);

                foreach (RefMapRelationDto reference in possibleIncludeReferences)
                {
                    // A reference is rewritten only when the API mapped its source to an id other
                    // than 0 or -1 and that id is a listed production order. Example: source 12
                    // mapped to 5, with order 5 in the list, yields a new reference with source 5;
                    // a mapping to 0, -1 or an unlisted id keeps the original reference.
                    if (mainPOIdById.TryGetValue(reference.SourceEntityId, out int mainPOId) && mainPOId != 0 
                                                                                              && mainPOId != -1 
                                                                                              && mainPOsById.TryGetValue(mainPOId, out ListProductionOrder mainPO))
                    {
                        // The list is found by target entity id; the replacement is appended, so
                        // it moves to the end of that list.
                        List<RefMapRelationDto> references = referencesPerEntityId[reference.TargetEntityId];
                        references.Remove(reference);
                        // recreate reference by main PO
                        references.Add(new RefMapRelationDto(
                            mainPO.Id, 
                            reference.SourceDomainTypeName,
                            reference.FieldName, 
                            reference.TargetEntityId,
                            reference.TargetDomainTypeName, 
                            reference.IsDatabaseForeignKey, 
                            reference.IsCascadeDelete,
                            reference.IsBlockedByDeleteAction, 
                            reference.IsBlockedByCascadeDelete,
                            reference.IsBlockedBySecurity)
                        {
                            Reason = reference.Reason
                        });
                    }
                }
            }
        }
    }
}
