/*
 * Runs API functions one after another. The i-th name in StringList is paired with the i-th
 * FunctionArgument deserialized from Json. The chain stops at the first unsuccessful response and
 * returns it unchanged. Otherwise it returns every response keyed by function name.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;



namespace Norrorel.Framework.Backend.FunctionExecutors.Common;

[ExecutesFunction("ChainFunctionExecutors", false)]
public class ChainFunctionExecutors : FunctionExecutor<IDomainObject>
{
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		List<string> listOfFunctions = args.StringList ?? new List<string>();
		List<FunctionArgument> listOfArguments = args.Json.FromJson<List<FunctionArgument>>();

		// A null StringList was turned into an empty list, so a missing list only passes if the
		// argument list is also empty.
		RequireCondition(
			listOfArguments.Count == listOfFunctions.Count,
			"Inconsistent number of functions/arguments");

		Dictionary<string, FunctionResponse> responsesByApiFunctionName = new Dictionary<string, FunctionResponse>();

		for (int i = 0; i < listOfFunctions.Count; i++)
		{
			string apiFunctionName = listOfFunctions[i];
			NorrorelApiFunction apiFunction = NorrorelApiFunction.GetByName(apiFunctionName);
			FunctionArgument arguments = listOfArguments[i];

			FunctionResponse response = await ExecuteFunction(apiFunction, arguments);

			if (!response.Success)
			{
				return response;
			}

			// If a name appears twice, only its later response is kept in the result.
			responsesByApiFunctionName[apiFunctionName] = response;
		}

		return FunctionResponse.Ok(responsesByApiFunctionName);
	}
}
