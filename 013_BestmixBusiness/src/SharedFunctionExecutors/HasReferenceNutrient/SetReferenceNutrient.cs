/*
 * Two shared functions for an entity's reference nutrient. SetReferenceNutrient computes the
 * current visual reference value before switching the nutrient foreign key. If that value is not
 * null, it then runs SetReferenceNutrientValue with it, so the same visual number is stored again
 * for the new nutrient. SetReferenceNutrientValue stores the value as given when no nutrient is
 * set; otherwise it converts the value from the unit system to base units and keeps the input as
 * the visual value.
 */
namespace Bestmix.Business.SharedFunctionExecutors.HasReferenceNutrient
{
	using Norrorel.Framework.Attributes;
	using Norrorel.Framework.Core;
	using global::Bestmix.Business.Helpers;
	using global::Bestmix.Domain.DomainObjectInterfaces;
	using System.Threading.Tasks;

	[ExecutesSharedFunction("SetReferenceNutrient", false)]
	public class SetReferenceNutrient : BestmixSharedFunctionExecutor<IHasReferenceNutrient>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			int? nutrientId = args.Int;
			
			ReferenceNutrientHelper helper = new ReferenceNutrientHelper(this.BusinessServices);
			// Computed while the previous nutrient id is still on the entity, ahead of
			// SetForeignKey.
			double? visualReferenceNutrientValue = await helper.CalculateVisualReferenceNutrientValue(this.Entity);

			FunctionResponse result = await this.SetForeignKey(x => x.ReferenceNutrientId, nutrientId);
			
			if (visualReferenceNutrientValue != null)
			{
				await this.ExecuteSharedFunction(global::Bestmix.Domain.SharedFunctions.SharedFunction.SetReferenceNutrientValue,
					new FunctionArgument().WithDouble(visualReferenceNutrientValue)
				);
			}

			// The foreign-key response is returned; the nested call's response is discarded.
			return result;
		}
	}

	[ExecutesSharedFunction("SetReferenceNutrientValue", false)]
	public class SetReferenceNutrientValue : BestmixSharedFunctionExecutor<IHasReferenceNutrient>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			double? editValue = args.Double;

			if (this.Entity.ReferenceNutrientId == null)
			{
				// Without a nutrient nothing is converted, and VisualReferenceNutrientValue is
				// left as it was.
				this.Entity.ReferenceNutrientValue = editValue;
			}
			else
			{
				var converter = await Calculation.UnitConverterFactory.BuildUnitNutrientConverter(this.BusinessServices);
				
				this.Entity.ReferenceNutrientValue =
					converter.ConvertValueFromUnitSystemWeightBaseToBase(editValue, this.Entity.ReferenceNutrientId.Value);
				this.Entity.VisualReferenceNutrientValue = editValue;
			}

			return FunctionResponse.Ok();
		}
	}
}
