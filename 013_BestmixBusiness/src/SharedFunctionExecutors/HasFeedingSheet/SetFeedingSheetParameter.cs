/*
 * Links a feeding sheet parameter to a ration and fills its range. With a parameter id, the
 * ration's template is fetched through FormulaGetTemplate, and its ParameterSelectionFeedingSheet
 * entry for that parameter supplies the base from, till and step values. The helper then sets the
 * visual values from them. With a null id, the helper clears the range values instead.
 */
namespace Bestmix.Business.SharedFunctionExecutors.HasFeedingSheet
{
	using Norrorel.Framework.Attributes;
	using Norrorel.Framework.Core;
	using Norrorel.Framework.Exceptions;
	using Norrorel.Framework.Extensions;
	using global::Bestmix.Business.Helpers;
	using global::Bestmix.Domain.ApiFunctions;
	using global::Bestmix.Domain.Blobs.RationTemplate;
	using global::Bestmix.Domain.DomainObjects.Formulas;
	using System.Linq;
	using System.Threading.Tasks;

	[ExecutesSharedFunction("SetFeedingSheetParameter", false)]
	public class SetFeedingSheetParameter : BestmixSharedFunctionExecutor<Ration>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			Ensure.Not(this.Entity.FeedingSheetNotApplicableForType, "Cannot set feedingsheet parameter for incompatible type");

			// The foreign key is set before the template lookup, so the helper calls below see the
			// new parameter id.
			await this.SetForeignKey(t => t.FeedingSheetParameterId, args.Int);

			HasFeedingSheetHelper feedingSheetHelper = await HasFeedingSheetHelperFactory.Create(this.BusinessServices);
			if (args.Int != null)
			{
				ParameterSelectionFeedingSheetValue calculatorSettings = (await BusinessServices.ExecuteFunction(
					ApiFunction.FormulaGetTemplate,
					this.Entity,
					new FunctionArgument().WithTypedId(this.Entity.GetTemplateTypedId()))).Result.Json.FromJson<Bestmix.Domain.DomainObjects.Formulas.RationTemplate>()
					.ParameterSelectionFeedingSheet
					.FirstOrDefault(x => x.ParameterId == args.Int);
				// If the template has no entry for the parameter, FirstOrDefault gives null and
				// all three range values become null.
				this.Entity.FeedingSheetFrom = calculatorSettings?.FeedingSheetFrom;
				this.Entity.FeedingSheetTill = calculatorSettings?.FeedingSheetTill;
				this.Entity.FeedingSheetStep = calculatorSettings?.FeedingSheetStep;
				await feedingSheetHelper.SetParameterVisualRangeValues(this.Entity);
			}
			else
			{
				await feedingSheetHelper.ClearParameterRangeValues(this.Entity);
			}

			return FunctionResponse.Ok();
		}
	}
}
