/*
 * Exposes the unformatted text of an extra text value, read-only.
 */
namespace Bestmix.Domain.DomainInterfaces;

public interface IHasExtraFormattedTextValue
{
    string ExtraUnformattedTextValue { get; }        
}
