/*
 * Keeps an ordered list of function-and-argument pairs that can be folded into a single argument
 * describing a chain of calls.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Norrorel.Framework.Core
{
    public class ApiFunctionWithArgumentCollection : Collection<ApiFunctionWithArgument>
    {
        public ApiFunctionWithArgumentCollection() { }

        public ApiFunctionWithArgumentCollection(IEnumerable<ApiFunctionWithArgument> functionsWithArguments)
        {
            this.AddRange(functionsWithArguments);
        }

        /// <summary>
        /// Copies the array into a list and defers to the sequence constructor, which adds the
        /// items in order.
        /// </summary>
        public ApiFunctionWithArgumentCollection(params ApiFunctionWithArgument[] functionsWithArguments)
            :this(functionsWithArguments.ToList())
        {
        }

        public void Add(NorrorelApiFunction function, FunctionArgument argument)
        {
            Add(new ApiFunctionWithArgument(function, argument));
        }

        /// <summary>
        /// Names and arguments go into two lists in collection order, so index i in each belongs to
        /// the same call. Example: pairs (F, a) and (G, b) give names [F, G] and arguments [a, b].
        /// An empty collection passes two empty lists.
        /// </summary>
        public FunctionArgument ComposeChainedFunctionArgument()
        {
            List<string> functionNames = new List<string>();
            List<FunctionArgument> functionArguments = new List<FunctionArgument>();

            foreach (ApiFunctionWithArgument funWithArg in this)
            {
                functionNames.Add(funWithArg.Function.Name);
                functionArguments.Add(funWithArg.Argument);
            }

            return new FunctionArgument().WithStringList(functionNames).WithJsonObject(functionArguments);
        }
    }
}
