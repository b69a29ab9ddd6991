/*
 * An observable collection of formula message rows, either empty or filled from a given sequence
 * through AddRange.
 */
namespace Bestmix.Domain.Dtos.Procision.Rows
{
	using Norrorel.Framework.Core;
	using System.Collections.Generic;

	public class ProductionOrderFormulaMessageRowCollection : NorrorelObservableCollection<ProductionOrderFormulaMessageRow>
	{
		public ProductionOrderFormulaMessageRowCollection()
		{
		}

		public ProductionOrderFormulaMessageRowCollection(IEnumerable<ProductionOrderFormulaMessageRow> items)
		{
			this.AddRange(items);
		}
	}
}
