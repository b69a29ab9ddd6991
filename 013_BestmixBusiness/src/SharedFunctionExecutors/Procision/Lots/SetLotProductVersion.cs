/*
 * Sets a lot's product version from the integer argument through the linked-material helper.
 * Nothing is awaited, so the response is an already completed successful task.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Helpers.Procision.Lots;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.Lots
{
	[ExecutesSharedFunction(nameof(SharedFunction.LotSetProductVersion))]
	public class SetLotProductVersion : BestmixSharedFunctionExecutor<Lot>
	{
		public override Task<FunctionResponse> Execute(FunctionArgument args)
		{
			var helper = new LotLinkedMaterialHelper(BusinessServices);
			helper.SetProductVersion(Entity, args.Int);

			return FunctionResponse.OkTask();
		}
	}
}
