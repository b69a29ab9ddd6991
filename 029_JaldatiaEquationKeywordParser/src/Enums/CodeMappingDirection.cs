/*
 * Two directions for translating between ids and codes; FromIdToCode has value 0, so it is the
 * default.
 */
namespace Jaldatia.EquationKeywordParser.Enums
{
	public enum CodeMappingDirection
	{
		FromIdToCode,
		FromCodeToId
	}
}
