/*
 * Typed collection of concentrate ratio constraints; the second constructor fills it from any
 * sequence through AddRange, and the first leaves it empty.
 */
using Norrorel.Framework.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs
{
	public class CalculatedMinMaxConcentrateRatioConstraintCollection : BlobValueCollection<CalculatedMinMaxConcentrateRatioConstraint>
	{
		public CalculatedMinMaxConcentrateRatioConstraintCollection()
		{
		}

		public CalculatedMinMaxConcentrateRatioConstraintCollection(IEnumerable<CalculatedMinMaxConcentrateRatioConstraint> content)
		{
			AddRange(content);
		}
	}
}
