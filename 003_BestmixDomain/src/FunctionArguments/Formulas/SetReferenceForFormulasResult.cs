/*
 * Reports whether setting references aborted because of locked sub-recipes and which lock groups
 * conflicted; the list starts null.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class SetReferenceForFormulasResult : CustomFunctionArgument
	{
		public bool AbortedBecauseOfLockedSubRecipes { get; set; }

		public List<EntityLockGroup> ConflictingLockGroups { get; set; }
	}
}
