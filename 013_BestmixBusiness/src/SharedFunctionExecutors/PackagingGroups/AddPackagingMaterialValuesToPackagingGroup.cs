/*
 * Links packaging materials to the packaging group by id and skips materials already linked. A
 * link marked as deleted is restored instead of being duplicated. The group's material values are
 * then visualized through PackagingGroupHelper.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs.Packaging;
using Bestmix.Domain.DomainObjects.Packaging;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.PackagingGroups;

[ExecutesSharedFunction(nameof(SharedFunction.AddPackagingMaterialValuesToPackagingGroup))]
public class AddPackagingMaterialValuesToPackagingGroup : BestmixSharedFunctionExecutor<PackagingGroup>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // Ids are turned into new value objects up front, but only those that have no existing
        // match are actually added.
        foreach (var packagingMaterial in args.IntListNonNullable
                                              .Select(id => new PackagingGroupMaterialValue { PackagingMaterialId = id })
                                              .ToList())
        {
            var existingValue =
                Entity.PackagingMaterialValues.FirstOrDefault(x => x.PackagingMaterialId == packagingMaterial.PackagingMaterialId);
            // An existing link that is not deleted is left untouched, which keeps repeated ids or
            // repeated calls from creating duplicate rows.
            if (existingValue != null)
            {
                if (existingValue.IsDeleted)
                {
                    // If the value already exists, but is marked as deleted.
                    existingValue.ShouldBeDeleted = false;
                }
            }
            else
            {
                Entity.PackagingMaterialValues.Add(packagingMaterial);
            }
        }

        // Runs after every add or restore so the visual state covers the whole updated collection.
        await PackagingGroupHelper.VisualizePackagingMaterialValues(new() { Entity }, BusinessServices);

        return FunctionResponse.Ok();
    }
}
