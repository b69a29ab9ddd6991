/*
 * Clears Value and FixedCostValue on every price value of the list whose MaterialTypeName appears
 * in args.StringList; values of other material types keep their numbers.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.MaterialPriceLists;

[ExecutesSharedFunction(nameof(ClearMaterialPriceValues))]
public class ClearMaterialPriceValues : BestmixSharedFunctionExecutor<MaterialPriceList>
{
  public override Task<FunctionResponse> Execute(FunctionArgument args)
  {
    // A null args or StringList is rejected here, before any value changes.
    Ensure.NotNull(args?.StringList, "Missing materialTypeNamesToClear argument for the function executor!");

    // A name that matches nothing clears nothing; a repeated name clears the same values again,
    // with the same outcome.
    foreach (MaterialPriceValue value in args.StringList.SelectMany(materialTypeName => Entity.MaterialPriceValues.Where(x => x.MaterialTypeName == materialTypeName)))
    {
      value.Value = null;
      value.FixedCostValue = null;
    }

    return FunctionResponse.OkTask();
  }
}
