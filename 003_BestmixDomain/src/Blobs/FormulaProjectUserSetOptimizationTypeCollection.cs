/*
 * Holds a formula project's user-set optimization types, optionally filled from an existing
 * sequence at construction.
 */
using Norrorel.Framework.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs
{
	public class FormulaProjectUserSetOptimizationTypeCollection : BlobValueCollection<FormulaProjectUserSetOptimizationType>
	{
		public FormulaProjectUserSetOptimizationTypeCollection()
		{
		}

		public FormulaProjectUserSetOptimizationTypeCollection(IEnumerable<FormulaProjectUserSetOptimizationType> content)
		{
			AddRange(content);
		}
	}
}
