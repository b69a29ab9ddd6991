/*
 * Carries the keys of model animal group parameter values that are to be removed.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.CustomerTemplates
{
    public class RemoveModelAnimalGroupParameterValuesArg : CustomFunctionArgument
    {
        /// <summary>
        /// Leaves ValuesToRemove null. A serializer or caller must assign it before it is used.
        /// </summary>
        public RemoveModelAnimalGroupParameterValuesArg() { }
        public RemoveModelAnimalGroupParameterValuesArg(IEnumerable<ModelAnimalGroupParameterValueKey> valuesToRemove)
        {
            // Copies the given keys into a new OverwritableCollection. Adding to or removing from
            // the source sequence later does not change this list, but the key objects themselves
            // are shared.
            ValuesToRemove = new OverwritableCollection<ModelAnimalGroupParameterValueKey>();
            ValuesToRemove.AddRange(valuesToRemove);
        }

        public OverwritableCollection<ModelAnimalGroupParameterValueKey> ValuesToRemove { get; set; }
    }
}
