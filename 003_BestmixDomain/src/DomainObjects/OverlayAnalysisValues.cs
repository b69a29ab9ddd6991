/*
 * Collection of one overlay type that can also be enumerated as plain IngredientOverlay items by
 * reusing the base enumerator.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.DomainObjects
{
    public class OverlayAnalysisValues<TOverlay> : OverwritableCollection<TOverlay>, IOverlayAnalysisValues, IEnumerable<IngredientOverlay> where TOverlay : IngredientOverlay, IIngredientOverlay,new()
    { 
        IEnumerator<IngredientOverlay> IEnumerable<IngredientOverlay>.GetEnumerator()
        {
            return base.GetEnumerator();
        }
    }
}
