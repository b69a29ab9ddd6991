/*
 * Carries the identifiers whose library ids are to be looked up.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Texts
{
    public class GetLibraryIdsByExessIdentifiersArg : CustomFunctionArgument
    {
        public string[] ExesIdentifiers { get; set; }
    }
}
