/*
 * Builds NorrorelDomainKey values from positional arguments. CreateDomainKey orders T's properties
 * marked with DomainKeyFieldAttribute by the attribute's Sequence. It then pairs the n-th property
 * with the n-th argument, so each public factory must pass its arguments in exactly that sequence
 * order.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Extensions;
using System;
using System.Linq;

namespace Bestmix.Domain.Helpers
{
    public class DomainKeyFactory
    {
        private static NorrorelDomainKey CreateDomainKey<T>(params object[] propValues)
        {
            var index = 0;

            // Single throws if a property carries the attribute more than once.
            var props = typeof(T).GetPropertiesWithAttribute<DomainKeyFieldAttribute>()
                .OrderBy(x => x.Value.Single().Sequence);

            // ToDictionary runs the value selector once per property in sorted order, so the
            // shared index steps through propValues in step. Fewer arguments than key properties
            // throw IndexOutOfRangeException, and extra arguments are ignored.
            return new NorrorelDomainKey(props.ToDictionary(
                    prop => prop.Key,
                    _ =>
                    {
                        var val = propValues[index];
                        index++;
                        return val;
                    }), typeof(T));
        }

        public static NorrorelDomainKey CreateIngredientDomainKey(string code, int customerId)
            => CreateDomainKey<DomainObjects.Ingredient>(code, customerId);

        public static NorrorelDomainKey CreateRecipeDomainKey(string code, int siteId, int customerId, int version)
            => CreateDomainKey<DomainObjects.Formulas.Recipe>(code, siteId, customerId, version);

        public static NorrorelDomainKey CreateIngredientTemplateDomainKey(string code)
            => CreateDomainKey<DomainObjects.IngredientTemplate>(code);

        public static NorrorelDomainKey CreateRecipeTemplateDomainKey(string code)
            => CreateDomainKey<DomainObjects.Formulas.RecipeTemplate>(code);

        /// <summary>
        /// The domain type enters the key by its Name, not as the object.
        /// </summary>
        public static NorrorelDomainKey CreateFolderDomainKey(string code, NorrorelDomainType domainType)
            => CreateDomainKey<DomainObjects.Folder>(code, domainType.Name);
       
        public static NorrorelDomainKey CreateSiteDomainKey(string code)
            => CreateDomainKey<DomainObjects.Site>(code);

        public static NorrorelDomainKey CreateIngredientProductionPropertyDomainKey(int ingredientId, int siteId)
            => CreateDomainKey<DomainObjects.IngredientProductionProperty>(ingredientId, siteId);

        public static NorrorelDomainKey CreateRecipeProductionPropertyDomainKey(int recipeId, int siteId)
            => CreateDomainKey<DomainObjects.RecipeProductionProperty>(recipeId, siteId);

        public static NorrorelDomainKey CreateExtraConstraintValueDomainKey(int materialId, string materialTypeName, bool isConcentrate)
            => CreateDomainKey<Blobs.ExtraConstraintValue>(materialId, materialTypeName, isConcentrate);
    }
}
