/*
 * Declares two constraint-carrying types that add nothing to their shared WithConstraint base.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Dtos.Solver
{
	public class ConcentrateRatioWithConstraint : WithConstraint {}

	public class ConsolidatedMaterialWithConstraint : WithConstraint {}
}
