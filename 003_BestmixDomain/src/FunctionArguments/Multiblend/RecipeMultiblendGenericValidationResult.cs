/*
 * Reports validation failures as error token names, each optionally paired with string parameters
 * looked up by token name.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendGenericValidationResult : CustomFunctionArgument
    {
        public RecipeMultiblendGenericValidationResult(List<string> errorTokenNames) : this(errorTokenNames, null)
        {
        }

        [JsonConstructor]
        public RecipeMultiblendGenericValidationResult(List<string> errorTokenNames, Dictionary<string, List<string>> errorParametersByTokenName)
        {
            // A null token list throws here, so HasErrors can read Count without a null check.
            ErrorTokenNames = errorTokenNames ?? throw new ArgumentNullException(nameof(errorTokenNames));
            // A missing map becomes an empty dictionary, which is what the one-argument
            // constructor produces.
            ErrorParametersByTokenName = errorParametersByTokenName ?? new Dictionary<string, List<string>>();
        }

        public List<string> ErrorTokenNames { get; }
        public Dictionary<string, List<string>> ErrorParametersByTokenName { get; }

        /// <summary>
        /// Computed and left out of JSON; two tokens give true, an empty list gives false.
        /// </summary>
        [JsonIgnore]
        public bool HasErrors => ErrorTokenNames.Count > 0;
    }
}
