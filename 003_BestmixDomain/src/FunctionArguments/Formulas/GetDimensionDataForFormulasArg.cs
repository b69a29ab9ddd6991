/*
 * Asks for dimension data on a set of formulas for one dimension id and domain type name.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class GetDimensionDataForFormulasArg : CustomFunctionArgument
	{
		public GetDimensionDataForFormulasArg(int dimensionId, List<int> formulaIds, string domainTypeName)
		{
			DimensionId = dimensionId;
			// A null formula list becomes an empty one, so FormulaIds is never null, since only
			// the constructor can set it.
			FormulaIds = formulaIds ?? new List<int>();
			DomainTypeName = domainTypeName;
		}

		public int DimensionId { get; private set; }
		public List<int> FormulaIds { get; private set; }
		public string DomainTypeName { get; private set; }
	}
}
