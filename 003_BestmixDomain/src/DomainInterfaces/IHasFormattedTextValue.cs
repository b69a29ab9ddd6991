/*
 * Exposes the unformatted form of a text value as a read-only string.
 */
namespace Bestmix.Domain.DomainInterfaces;

public interface IHasFormattedTextValue
{
    string UnformattedTextValue { get; }        
}
