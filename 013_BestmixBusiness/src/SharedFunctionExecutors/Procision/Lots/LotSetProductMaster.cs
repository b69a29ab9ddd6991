/*
 * Sets a lot's product master from the integer argument through the linked-material helper. It
 * returns the product versions the helper reports, serialized as a JSON object in the response
 * argument.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Procision.Lots;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.Lots
{
	[ExecutesSharedFunction(nameof(SharedFunction.LotSetProductMaster))]
	public class LotSetProductMaster : BestmixSharedFunctionExecutor<Lot>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			var helper = new LotLinkedMaterialHelper(BusinessServices);
			var productVersions = await helper.SetProductMasterAndReturnLinkedProducts(Entity, args.Int);

			return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(productVersions));
		}
	}
}
