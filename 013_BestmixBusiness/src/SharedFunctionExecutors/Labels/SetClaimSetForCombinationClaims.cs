/*
 * Writes args.Int, possibly null, into the ClaimSetId foreign key of the layout component whose
 * domain key is args.String, looked up among all components of the entity's
 * LayoutSettingsCombination rather than on the entity itself.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Labels;

[ExecutesSharedFunction(nameof(SetClaimSetForCombinationClaims))]
public class SetClaimSetForCombinationClaims : BestmixSharedFunctionExecutor<LayoutComponent>
{
  public override async Task<FunctionResponse> Execute(FunctionArgument args)
  {
    int? claimSetId = args.Int;
    string claimTypeName = args.String;
    var blobItem = Entity.LayoutSettingsCombination.LayoutComponents.GetByDomainKey(claimTypeName);
    await SetBlobValueForeignKey(blobItem, x => x.ClaimSetId, claimSetId);
    return FunctionResponse.Ok();
  }
}
