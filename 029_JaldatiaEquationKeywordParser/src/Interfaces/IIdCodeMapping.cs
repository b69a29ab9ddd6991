/*
 * Contract for building, asynchronously from an IdCodeMappingModel, a dictionary of
 * string-to-string dictionaries keyed by string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Jaldatia.EquationKeywordParser.Helpers;

namespace Jaldatia.EquationKeywordParser.Interfaces
{
	public interface IIdCodeMapping
	{
		Task<Dictionary<string, Dictionary<string, string>>> CreateIdCodeMapping(IdCodeMappingModel mappingModel);
	}
}
