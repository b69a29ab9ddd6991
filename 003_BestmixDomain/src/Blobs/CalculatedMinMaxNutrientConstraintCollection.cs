/*
 * Typed collection of calculated nutrient constraints, created empty or filled from a sequence
 * through AddRange in the second constructor.
 */
using Norrorel.Framework.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs
{
	public class CalculatedMinMaxNutrientConstraintCollection : BlobValueCollection<CalculatedMinMaxNutrientConstraint>
	{
		public CalculatedMinMaxNutrientConstraintCollection()
		{
		}

		public CalculatedMinMaxNutrientConstraintCollection(IEnumerable<CalculatedMinMaxNutrientConstraint> content)
		{
			AddRange(content);
		}
	}
}
