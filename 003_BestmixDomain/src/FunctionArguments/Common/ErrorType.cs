/*
 * Error kinds with explicit values 0 to 4; None (0) is the default value.
 */
namespace Bestmix.Domain.FunctionArguments.Common
{
	public enum ErrorType
	{
		None = 0,
		Warning = 1,
		ContractExpired = 2,
		NoMatchingAvailable = 3,
		ApplicationException = 4
	}
}
