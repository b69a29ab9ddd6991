/*
 * TrackerChanged payload for IngredientChanges flags, holding the current and previous masks.
 */
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Ingredient
{
    public class IngredientChangedEventArgs : ChangesTrackerEventArgsBase<IngredientChanges>
    {
               public IngredientChangedEventArgs()
            : base()
        {
        }  
    }
}
