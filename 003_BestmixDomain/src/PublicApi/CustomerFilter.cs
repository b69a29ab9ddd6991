/*
 * Three customer filter choices; General (0) is the default value.
 */
namespace Bestmix.Domain.PublicApi
{
	public enum CustomerFilter
	{
		General,
		CustomerSpecific,
		GeneralAndCustomerSpecific
	}
}
