/*
 * An observable collection of declaration ingredient rows that starts either empty or filled from
 * a given sequence through AddRange.
 */
namespace Bestmix.Domain.Dtos.Procision.Rows
{
	using Norrorel.Framework.Core;
	using System.Collections.Generic;

	public class ProductionOrderDeclarationListIngredientsRowCollection : NorrorelObservableCollection<ProductionOrderDeclarationListIngredientsRow>
	{
		public ProductionOrderDeclarationListIngredientsRowCollection()
		{
		}

		public ProductionOrderDeclarationListIngredientsRowCollection(IEnumerable<ProductionOrderDeclarationListIngredientsRow> items)
		{
			this.AddRange(items);
		}
	}
}
