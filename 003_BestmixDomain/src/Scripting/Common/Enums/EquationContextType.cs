/*
 * Six equation contexts with values 1 to 6, Undefined being the last.
 */
namespace Bestmix.Domain.Scripting.Common.Enums
{
	public enum EquationContextType
	{
		Requirements = 1,
		Evaluation = 2,
		Financial = 3,
		Optimization = 4,
		FeedingSheet = 5,
		Undefined = 6
	}
}
