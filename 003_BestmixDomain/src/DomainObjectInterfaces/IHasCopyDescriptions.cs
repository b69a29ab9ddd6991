/*
 * Optional description and extended description texts held for copying.
 */
namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IHasCopyDescriptions
{
    string? DescriptionTextForCopy { get; set; }
    string? ExtendedDescriptionTextForCopy { get; set; }
}
