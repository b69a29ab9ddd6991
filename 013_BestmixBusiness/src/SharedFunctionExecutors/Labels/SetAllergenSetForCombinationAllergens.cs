/*
 * Writes args.Int, possibly null, into the AllergenSetId foreign key of the layout component whose
 * domain key is args.String, looked up among all components of the entity's
 * LayoutSettingsCombination rather than on the entity itself.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Labels;

[ExecutesSharedFunction(nameof(SetAllergenSetForCombinationAllergens))]
public class SetAllergenSetForCombinationAllergens : BestmixSharedFunctionExecutor<LayoutComponent>
{
  public override async Task<FunctionResponse> Execute(FunctionArgument args)
  {
    int? allergenSetId = args.Int;
    string allergenTypeName = args.String;
    var blobItem = Entity.LayoutSettingsCombination.LayoutComponents.GetByDomainKey(allergenTypeName);
    await SetBlobValueForeignKey(blobItem, x => x.AllergenSetId, allergenSetId);
    return FunctionResponse.Ok();
  }
}
