/*
 * Contract for a settable, nullable collection of parameter selections.
 */
using Bestmix.Domain.Blobs;

#nullable enable

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasParameterSelectionValues
{
    ParameterSelectionValueCollection? ParameterSelections { get; set; }
}
