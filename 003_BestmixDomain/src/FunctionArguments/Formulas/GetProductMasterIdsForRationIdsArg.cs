/*
 * Asks for product master ids for a set of ration ids, with a concentrate flag and an optional
 * dimension id.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class GetProductMasterIdsForRationIdsArg : CustomFunctionArgument
	{
		public GetProductMasterIdsForRationIdsArg()
		{
		}

		/// <summary>
		/// Chains to the full constructor with a null dimension, and stores the set passed as
		/// recipeIds in RationIds.
		/// </summary>
		public GetProductMasterIdsForRationIdsArg(HashSet<int> recipeIds, bool forConcentrate)
			: this(null, recipeIds, forConcentrate)
		{

		}

		/// <summary>
		/// The set is kept by reference, and null is stored as it is.
		/// </summary>
		public GetProductMasterIdsForRationIdsArg(int? dimensionId, HashSet<int> rationIds, bool forConcentrate)
		{
			DimensionId = dimensionId;
			RationIds = rationIds;
			ForConcentrate = forConcentrate;
		}

		public int? DimensionId { get; set; }
		public HashSet<int> RationIds { get; set; }
		public bool ForConcentrate { get; set; }
	}
}
