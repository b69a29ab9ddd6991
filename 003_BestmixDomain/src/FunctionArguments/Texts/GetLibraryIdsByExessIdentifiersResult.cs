/*
 * Returns pairs of an identifier and its library id, as named tuple elements.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Texts
{
    public class GetLibraryIdsByExessIdentifiersResult : CustomFunctionArgument
    {
        public (string ExesId, int LibraryId)[] LibraryIdsByIdentifier { get; set; }
    }
}
