/*
 * IngredientChanges dirty-bit tracker whose behaviour comes entirely from the generic base; it is
 * also an IMetaModelObject.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.Trackers.Ingredient
{
    public class IngredientChangesTracker : ChangesTrackerBase<IngredientChanges, IngredientChangedEventArgs>, IMetaModelObject
    {
    }
}
