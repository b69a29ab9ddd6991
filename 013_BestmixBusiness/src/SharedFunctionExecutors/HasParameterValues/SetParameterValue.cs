/*
 * Sets one parameter value on an entity from a JSON argument. A ParameterCalculator built over the
 * entity's ParameterValues finds or creates the value for the given parameter id. The serialized
 * visual value is then deserialized according to the named data type. The calculator stores it,
 * recalculating expressions when the argument asks for it.
 */
namespace Bestmix.Business.SharedFunctionExecutors.HasParameterValues
{
	using Norrorel.Framework.NorrorelEnums;
	using Norrorel.Framework.Attributes;
	using Norrorel.Framework.Core;
	using global::Bestmix.Business.Calculation;
	using global::Bestmix.Business.Helpers;
	using global::Bestmix.Domain.NorrorelEnums;
	using global::Bestmix.Domain.DomainObjectInterfaces;
	using global::Bestmix.Domain.FunctionArguments.Parameters;
	using Norrorel.Framework.Extensions;
	using Newtonsoft.Json;
	using System.Threading.Tasks;

	[ExecutesSharedFunction("SetParameterValue", false)]
	public class SetParameterValue : BestmixSharedFunctionExecutor<IHasParameterValues>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			var customArg = args.Json.FromJson<ParameterSetValueArg>();
			ParameterValueHelper parameterValueHelper = await ParameterValueHelperFactory.Create(this.BusinessServices);
			ParameterCalculator calculator = await ParameterCalculatorFactory.BuildParameterCalculator(
				this.Entity.ParameterValues,
				this.BusinessServices,
				parameterValueHelper);

			var value = calculator.GetOrCreateParameterValue(customArg.ParameterId);
			var serializedVisualValue = customArg.SerializedVisualValue;

			var dataType = NorrorelDataType.GetByName(customArg.DataTypeName);
			// An unknown data type name stops here, before dataType is dereferenced below.
			this.RequireCondition(dataType != null, "dataType cannot be null when setting a parameter value");

			object visualValue;
			
			// split on fields list or normal, no difference to default serialize function possible at the moment
			if (!dataType.IsFieldList)
			{
				// for table type, deserialize raw values first
				if (dataType.Name == NorrorelDataType.Table.Name)
				{
					visualValue = serializedVisualValue.FromJson<Bestmix.Domain.Blobs.TableParameterValue>();
				}
				else
				{
					// Other non-list types go through the FromJson overload that takes the data
					// type.
					visualValue = serializedVisualValue.FromJson(dataType, null);
				}
			}
			else
			{
				// Every field-list type is read as ParameterListValue, whatever its specific data
				// type.
				visualValue = serializedVisualValue.FromJson<Bestmix.Domain.Blobs.ParameterListValue>();
			}

			calculator.SetVisualValue(value, visualValue, customArg.ShouldCalculateExpressions, customArg.ParameterType);

			return FunctionResponse.Ok();
		}
	}
}
