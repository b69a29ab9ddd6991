/*
 * Observable collection of input-parameter comparison rows that can be created empty or filled
 * from a sequence of rows.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    /// <summary>
    /// Collection of items in <see cref="CompareRecipeInputParametersRow" />
    /// </summary>
    public class CompareRecipeInputParametersRowCollection : NorrorelObservableCollection<CompareRecipeInputParametersRow>
    {
        public CompareRecipeInputParametersRowCollection()
        {

        }
        /// <summary>
        /// Fills the new collection from items through the base AddRange.
        /// </summary>
        public CompareRecipeInputParametersRowCollection(IEnumerable<CompareRecipeInputParametersRow> items)
        {
            this.AddRange(items);
        }
    }
}
