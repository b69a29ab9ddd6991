/*
 * Carries the libraries to save as an array. The enumerable constructor copies the sequence into a
 * new array, so later changes to the source do not show here.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.FunctionArguments.Texts
{
    public class SaveExessLibrariesArg : CustomFunctionArgument
    {
        public SaveExessLibrariesArg()
        {
        }

        public SaveExessLibrariesArg(IEnumerable<Library> texts)
        {
            TextsToSave = texts.ToArray();
        }

        public Library[] TextsToSave { get; set; }
    }
}
