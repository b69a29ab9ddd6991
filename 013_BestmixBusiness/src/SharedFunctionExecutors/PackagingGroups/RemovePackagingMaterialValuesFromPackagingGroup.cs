/*
 * Marks the packaging group's material values whose domain keys appear in args.DomainKeyList as
 * deleted instead of removing them from the collection. Keys that match no value are ignored.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs.Packaging;
using Bestmix.Domain.DomainObjects.Packaging;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.PackagingGroups;

[ExecutesSharedFunction(nameof(SharedFunction.RemovePackagingMaterialValuesFromPackagingGroup))]
public class RemovePackagingMaterialValuesFromPackagingGroup : BestmixSharedFunctionExecutor<PackagingGroup>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var packagingMaterialValueDomainKeysToRemove = args.DomainKeyList;
        
        // Marking instead of removing keeps the rows in place, so the add function can later
        // restore them through ShouldBeDeleted.
        Entity.PackagingMaterialValues.Where(x => 
        packagingMaterialValueDomainKeysToRemove.Contains(x.DomainKey)).ForEach(x=> x.MarkAsDeleted());
        
        return await FunctionResponse.OkTask();
    }
}
