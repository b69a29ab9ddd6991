/*
 * TrackerChanged payload for IngredientOverlayChanges, holding the current and previous masks.
 */
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Ingredient
{
    public class IngredientOverlayChangedEventArgs : ChangesTrackerEventArgsBase<IngredientOverlayChanges>
    {
        public IngredientOverlayChangedEventArgs()
            : base()
        {
        }
    }
}
