/*
 * Switches a lot between an unlimited and a limited available quantity, based on the nullable
 * boolean argument.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.Lots
{
	[ExecutesSharedFunction(nameof(SharedFunction.LotSetUnlimitedQuantity))]
	public class LotSetUnlimitedQuantity : BestmixSharedFunctionExecutor<Lot>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			// True marks the lot unlimited with a null available quantity and infinite visual
			// values. False sets zero and reruns the lot visualization function so the visual
			// values are recomputed. Null changes nothing but still succeeds.
			if (args.Bool == true)
			{
				Entity.AvailableQuantity = null;
				Entity.VisualAvailableQuantity = double.PositiveInfinity;
				Entity.VisualQuantity = double.PositiveInfinity;
			}
			else if (args.Bool == false)
			{
				Entity.AvailableQuantity = 0;
				await ExecuteSharedFunction(SharedFunction.VisualizeLotQuantities, Entity, null);
			}

			return FunctionResponse.Ok();
		}
	}
}
