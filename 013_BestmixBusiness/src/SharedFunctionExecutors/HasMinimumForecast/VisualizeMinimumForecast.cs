/*
 * Sets the entity's visual minimum forecast by converting its base MinimumForecast into the user's
 * unit system with the unit consumption converter.
 */
namespace Bestmix.Business.SharedFunctionExecutors.HasMinimumForecast
{
	using Norrorel.Framework.Attributes;
	using Norrorel.Framework.Core;
	using global::Bestmix.Business.Calculation;
	using global::Bestmix.Domain.DomainObjectInterfaces;
	using System.Collections.Generic;
	using System.Threading.Tasks;

	[ExecutesSharedFunction("VisualizeMinimumForecast", false)]
	public class VisualizeMinimumForecast : BestmixSharedFunctionExecutor<IHasMinimumForecast>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			List<IHasMinimumForecast> entities = new List<IHasMinimumForecast>() { this.Entity };

			var converter = await UnitConverterFactory.BuildUnitConsumptionConverter(this.BusinessServices);

			// The list holds only this.Entity, so the loop runs exactly once.
			foreach (IHasMinimumForecast entity in entities)
			{
				entity.VisualMinimumForecast =
					converter.ConvertValueFromBaseToUnitSystem(this.Entity.MinimumForecast);
			}

			return FunctionResponse.Ok();
		}
	}
}
