/*
 * Observable collection of comparison rows. It is created either empty or already filled from a
 * sequence through AddRange, which adds the items in the order the sequence gives them.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe {
    public class CompareRecipeDimensionConsolidatedCompositionRowCollection : NorrorelObservableCollection<CompareRecipeDimensionConsolidatedCompositionRow> {
        public CompareRecipeDimensionConsolidatedCompositionRowCollection() {
        }
        public CompareRecipeDimensionConsolidatedCompositionRowCollection(IEnumerable<CompareRecipeDimensionConsolidatedCompositionRow> items) {
            AddRange(items);
        }
    }
}
