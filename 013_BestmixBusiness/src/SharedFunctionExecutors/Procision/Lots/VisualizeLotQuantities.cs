/*
 * Recomputes a lot's visual quantities. It builds a unit converter and a working data set over the
 * current context, then the lot visual-values helper updates the entity in place. The
 * unlimited-quantity function calls this after it resets a lot to a limited quantity.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Procision.Lots;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.Trackers.Procision;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.Lots
{
	[ExecutesSharedFunction(nameof(SharedFunction.VisualizeLotQuantities))]
	public class VisualizeLotQuantities : BestmixSharedFunctionExecutor<Lot>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			var unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);
			var wds = new WorkingDataSet(BusinessServices.Context);

			LotCalculateVisualValuesHelper.CalculateVisualQuantities(Entity, unitConverter, wds);

			return FunctionResponse.Ok();
		}
	}
}
