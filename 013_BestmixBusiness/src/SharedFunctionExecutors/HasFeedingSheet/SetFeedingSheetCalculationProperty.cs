/*
 * Stores one of a ration's feeding sheet range values: from, till or step. The field is named by
 * the string argument, and the double argument holds the value as shown to the user. That value is
 * converted to the base unit of the linked feeding sheet parameter before it is stored. Three
 * conditions must hold first: the ration type allows a feeding sheet, a parameter range is
 * allowed, and a field name is given.
 */
namespace Bestmix.Business.SharedFunctionExecutors.HasFeedingSheet
{
	using Norrorel.Framework.NorrorelEnums;
	using Norrorel.Framework.Attributes;
	using Norrorel.Framework.Core;
	using Norrorel.Framework.Exceptions;
	using global::Bestmix.Business.Calculation;
	using global::Bestmix.Business.Helpers;
	using global::Bestmix.Domain.DomainObjects.Formulas;
	using System.Linq;
	using System.Threading.Tasks;

	[ExecutesSharedFunction("SetFeedingSheetCalculationProperty", false)]
	public class SetFeedingSheetCalculationProperty : BestmixSharedFunctionExecutor<Ration>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			string field = args.String;
			double? visualValue = args.Double;
			this.RequireCondition(!this.Entity.FeedingSheetNotApplicableForType, "Cannot set feedingsheet calculation properties because of invalid type");
			this.RequireCondition(!this.Entity.FeedingSheetParameterRangeNotAllowed, "Feeding sheet parameter range cannot be set when no parameter has been linked yet.");
			this.RequireCondition(field != null, "No field found to set the value for. Please provide a field as string with the arguments");

			HasFeedingSheetHelper feedingSheetHelper = await HasFeedingSheetHelperFactory.Create(this.BusinessServices);

			// Awaits an already completed task, so nothing actually waits here.
			await Task.FromResult(true);

			// Cases match the Visual property names, but each converted value goes into the
			// corresponding base property; any other name throws a NorrorelException.
			switch (field)
			{
				case nameof(Ration.VisualFeedingSheetFrom):
					double? from = visualValue;
					// FeedingSheetParameterId.Value throws InvalidOperationException if the id is
					// null.
					double? baseFrom = feedingSheetHelper.ConvertRangeValueToBase(from, this.Entity.FeedingSheetParameterId.Value);
					this.Entity.FeedingSheetFrom = baseFrom;
					break;

				case nameof(Ration.VisualFeedingSheetTill):
					double? till = visualValue;
					double? baseTill = feedingSheetHelper.ConvertRangeValueToBase(till, this.Entity.FeedingSheetParameterId.Value);
					this.Entity.FeedingSheetTill = baseTill;
					break;

				case nameof(Ration.VisualFeedingSheetStep):
					double? step = visualValue;
					double? baseStep = feedingSheetHelper.ConvertRangeValueToBase(step, this.Entity.FeedingSheetParameterId.Value);
					this.Entity.FeedingSheetStep = baseStep;
					break;

				default:
					throw new NorrorelException(
						NorrorelExceptionCode.ApiFunction,
						"Could not find the feeding sheet field given in the arguments.");
			}

			return FunctionResponse.Ok();
		}
	}
}
