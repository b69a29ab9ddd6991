/*
 * Names a customer-specific filter through a settable string.
 */
namespace Bestmix.Domain.Dtos.QueryDefinitions;

public interface ICustomerSpecificFilter
{
	string CustomerSpecificFilterName { get; set; }
}
