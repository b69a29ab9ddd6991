/*
 * Carries two lists of alternative set ids, one selected and one unselected, into a custom
 * function. The setters are private, so both lists are fixed when the object is built.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.AlternativeSets
{
    public class AlternativeSetsArg : CustomFunctionArgument
    {
        public AlternativeSetsArg(List<int> selectedAlternativeSets, List<int> unselectedAlternativeSets)
        {
            SelectedAlternativeSets = selectedAlternativeSets;
            UnselectedAlternativeSets = unselectedAlternativeSets;
        }

        public List<int> SelectedAlternativeSets { get; private set; }
        public List<int> UnselectedAlternativeSets { get; private set; }
    }
}
