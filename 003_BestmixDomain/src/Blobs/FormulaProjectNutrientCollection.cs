/*
 * Holds the nutrient constraints of a formula project and finds one by nutrient Id and constraint
 * type name.
 */
using Norrorel.Framework.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.Blobs
{
	public class FormulaProjectNutrientCollection : BlobValueCollection<FormulaProjectNutrient>
	{
		public FormulaProjectNutrientCollection()
		{
		}

		public FormulaProjectNutrientCollection(IEnumerable<FormulaProjectNutrient> content)
		{
			AddRange(content);
		}

		public FormulaProjectNutrient Find(int id, string constraintTypeName)
		{
			// A temporary nutrient builds the key, so the lookup uses the same key format as the
			// stored items.
			string domainKey = new FormulaProjectNutrient(id, constraintTypeName).DomainKey;
			return GetByDomainKey(domainKey);
		}
	}
}
