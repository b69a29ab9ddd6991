/*
 * Contract for an error at a keyword occurrence; redeclaring ToString with new makes calls through
 * the interface bind to this member.
 */
using Jaldatia.EquationKeywordParser.Helpers;

namespace Jaldatia.EquationKeywordParser.Interfaces
{
	public interface IEquationKeywordError
	{
		string Error { get; }
		EquationKeywordOccurrence Occurrence { get; }
		string InvalidArgument { get; }
		string CreateErrorMessageWithParameters(string extraInfo);
		new string ToString();
	}
}
