/*
 * Filter holding a settable group of filters joined by a logical operator.
 */
namespace Bestmix.Domain.Dtos.QueryDefinitions;

public interface IFilter
{
    IFilterGroup FilterGroup { get; set; }
}
