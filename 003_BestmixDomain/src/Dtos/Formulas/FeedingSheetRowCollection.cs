/*
 * Observable collection of feeding sheet rows that can be created empty or filled from an existing
 * sequence.
 */
using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FeedingSheetRowCollection : NorrorelObservableCollection<FeedingSheetRow>
    {
        public FeedingSheetRowCollection() : base()
        {
        }

        public FeedingSheetRowCollection(IEnumerable<FeedingSheetRow> items) : base(items)
        {
        }
    }
}
