/*
 * Names a domain key and a shared function by name, together with the argument to pass to that
 * function.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class RecipeProductExecuteFunctionArg : CustomFunctionArgument
	{
		public RecipeProductExecuteFunctionArg(string domainKey, string sharedFunctionName, FunctionArgument functionArgument)
		{
			DomainKey = domainKey;
			SharedFunctionName = sharedFunctionName;
			FunctionArgument = functionArgument;
		}

		public string DomainKey { get; }

		public string SharedFunctionName { get; }

		/// <summary>
		/// Resolved from SharedFunctionName through GetByName on every read, and JsonIgnore keeps
		/// it out of JSON, so only the name is written when the object is serialized.
		/// </summary>
		[JsonIgnore]
		public NorrorelSharedFunction NorrorelSharedFunction => NorrorelSharedFunction.GetByName(SharedFunctionName);

		public FunctionArgument FunctionArgument { get; }
	}
}
