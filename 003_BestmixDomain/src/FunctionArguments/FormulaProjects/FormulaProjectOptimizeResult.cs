/*
 * Outcome of an optimize run: a flag for aborting on locked sub-recipes, the conflicting lock
 * groups and message rows for infeasible results.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.FormulaProjects
{
	public class FormulaProjectOptimizeResult : CustomFunctionArgument
	{
		public bool AbortedBecauseOfLockedSubRecipes { get; set; }

		public List<EntityLockGroup> ConflictingLockGroups { get; set; }

		/// <summary>
		/// Starts as an empty collection, so readers can add to it without a null check;
		/// ConflictingLockGroups has no initializer and starts null.
		/// </summary>
		public FormulaMessageRowCollection InfeasibleOptimizeResultRows { get; set; } = new FormulaMessageRowCollection();
	}
}
