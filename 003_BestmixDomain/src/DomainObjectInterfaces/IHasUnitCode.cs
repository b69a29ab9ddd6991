/*
 * A single settable UnitCode string.
 */
namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasUnitCode
    {
        string UnitCode { get; set; }
    }
}
