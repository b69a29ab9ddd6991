using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Newtonsoft.Json;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.Blobs
{
    public class RecipeDeclarationSettings : BlobValueCollection<RecipeDeclarationValue>, IHasCustomBlobReferences
    {
        public RecipeDeclarationSettings() : base()
        {
        }

        public RecipeDeclarationSettings(IEnumerable<RecipeDeclarationValue> content) : base(content)
        {
        }

        /// <summary>
        /// Removes, from every <see cref="RecipeDeclarationValue"/>, the <see cref="RecipeDeclarationCompositionValue"/>s that hold no data
        /// </summary>
        /// <returns>The current <see cref="RecipeDeclarationSettings"/></returns>
        public override BlobValueCollection<RecipeDeclarationValue> WithoutEmpty()
        {
            // The entries are changed in place and the same instance is returned; no copy is made.
            foreach (RecipeDeclarationValue recipeDeclarationValue in this)
            {
                // Create the new child values blob
                OverwritableCollection<RecipeDeclarationCompositionValue> childRecipeDeclarationValues = new OverwritableCollection<RecipeDeclarationCompositionValue>();
                foreach (RecipeDeclarationCompositionValue compositionValue in recipeDeclarationValue.RecipeDeclarationCompositionValues)
                {
                    // If there are values in the child declaration value
                    if (compositionValue.HasData)
                    {
                        // Order of the kept entries follows the original collection.
                        childRecipeDeclarationValues.Add(compositionValue);
                    }
                }
                // And write it to the child declaration value
                recipeDeclarationValue.RecipeDeclarationCompositionValues = childRecipeDeclarationValues;
            }
            return this;
        }

        /// <summary>
        /// Gets all custom referenced blobs for the current RecipeDeclarationSettings
        /// </summary>
        /// <param name="blobFieldName">The name of the field that holds the <see cref="RecipeDeclarationSettings"/>.</param>
        /// <returns>All related references for the current <see cref="RecipeDeclarationSettings"/></returns>
        public EntityBlobReferenceCollection GetCustomBlobReferences(string blobFieldName)
        {
            EntityBlobReferenceCollection references = new EntityBlobReferenceCollection();
            foreach (RecipeDeclarationValue recipeDeclarationValue in this)
            {
                // Each declaration set entry is registered with DoNothing, so the set cannot be
                // deleted while this blob still points to it.
                references.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.DeclarationSet, new[] { recipeDeclarationValue.DeclarationSetId }, NorrorelForeignKeyDeleteAction.DoNothing));

                foreach (RecipeDeclarationCompositionValue compositionValue in recipeDeclarationValue.RecipeDeclarationCompositionValues)
                {
                    // Matched by exact, case-sensitive name; any other material type adds no
                    // reference for its Id, though its declaration ingredient and overwritten
                    // values below are still recorded.
                    switch (compositionValue.MaterialTypeName)
                    {
                        case "Ingredient":
                            references.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.Ingredient, new[] { compositionValue.Id }, NorrorelForeignKeyDeleteAction.DoNothing));
                            break;
                        case "Recipe":
                            references.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.Recipe, new[] { compositionValue.Id }, NorrorelForeignKeyDeleteAction.DoNothing));
                            break;
                        case "Product":
                            references.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.Product, new[] { compositionValue.Id }, NorrorelForeignKeyDeleteAction.DoNothing));
                            break;
                        case "ProductMaster":
                            references.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.ProductMaster, new[] { compositionValue.Id }, NorrorelForeignKeyDeleteAction.DoNothing));
                            break;
                    }

                    // Add a reference towards declaration ingredients
                    if (compositionValue.DeclarationIngredientId != null && compositionValue.DeclarationIngredientId != 0)
                    {
                        references.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.DeclarationIngredient, new[] { compositionValue.DeclarationIngredientId.Value }, NorrorelForeignKeyDeleteAction.DoNothing));
                    }


                    // A null list of overwritten values is read as empty instead of throwing.
                    foreach (IngredientDeclarationValue ingredientDeclarationValue in compositionValue.OverwrittenDeclarationValues ?? new List<IngredientDeclarationValue>())
                    {
                        // Add a reference towards declaration ingredients
                        references.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.DeclarationIngredient, new[] { ingredientDeclarationValue.DeclarationIngredientId }, NorrorelForeignKeyDeleteAction.DoNothing));


                        if (ingredientDeclarationValue.DefaultCategoryId != null)
                        {
                            references.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.DeclarationCategory, new[] { ingredientDeclarationValue.DefaultCategoryId.Value }, NorrorelForeignKeyDeleteAction.DoNothing));
                        }

                        if (ingredientDeclarationValue.DeclarationMethodId != null)
                        {
                            references.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.DeclarationMethod, new[] { ingredientDeclarationValue.DeclarationMethodId.Value }, NorrorelForeignKeyDeleteAction.DoNothing));
                        }

                        // An overwritten value can name a declaration set other than its parent
                        // entry, so it is registered separately.
                        references.Merge(new EntityBlobReferenceCollection(blobFieldName, BestmixDomainType.DeclarationSet, new[] { ingredientDeclarationValue.DeclarationSetId }, NorrorelForeignKeyDeleteAction.DoNothing));
                    }
                }
            }
            return references;
        }

        /// <summary>
        /// Removing a reference is not supported; this always throws
        /// </summary>
        /// <param name="domainType">The norrorel domaintype which references should be removed.</param>
        /// <param name="id">The domain type id to be removed.</param>
        /// <exception cref="NorrorelException"></exception>
        public int RemoveCustomBlobReference(NorrorelDomainType domainType, int id)
        {
            // Every reference from this blob blocks deletion, so callers that try to unlink one
            // always get an exception.
            throw new NorrorelException(NorrorelExceptionCode.Database, "Cannot remove a blocking relation on RecipeDeclarationSettings.");
        }

        /// <summary>
        /// Trys to get a <see cref="RecipeDeclarationCompositionValue"/> from a <see cref="RecipeDeclarationValue"/>
        /// given a declaration set id from the current blob value.
        /// </summary>
        /// <param name="declarationSetId">The id of the <see cref="DeclarationSet"/> to get the <see cref="RecipeDeclarationCompositionValue"/> from.</param>
        /// <param name="recipeDeclarationCompositionValueDomainKey">The domain key of the <see cref="RecipeDeclarationCompositionValue"/> values to get.</param>
        /// <param name="recipeDeclarationCompositionValue">The <see cref="RecipeDeclarationCompositionValue"/> to get if it exists.</param>
        public bool TryGetRecipeDeclarationCompositionValue(int declarationSetId, string recipeDeclarationCompositionValueDomainKey, out RecipeDeclarationCompositionValue recipeDeclarationCompositionValue)
        {
            // The lookup key comes from a throwaway entry so it is built exactly as the stored
            // entries build theirs.
            string recipeDeclarationKey = new RecipeDeclarationValue(declarationSetId).DomainKey;
            RecipeDeclarationValue recipeDeclarationValue = GetByDomainKey(recipeDeclarationKey);

            // If there is no recipe declaration value we return a new empty value and let the caller handle it.
            if (recipeDeclarationValue == null)
            {
                // A non-null empty value is still handed out on failure, so callers that ignore
                // the result do not get null.
                recipeDeclarationCompositionValue = new RecipeDeclarationCompositionValue();
                return false;
            }

            // A set that is present but has no matching composition gives the same false and empty
            // result as a missing set.
            recipeDeclarationCompositionValue = recipeDeclarationValue.RecipeDeclarationCompositionValues.GetByDomainKey(recipeDeclarationCompositionValueDomainKey);

            // If there is no composition value we return a new empty value and let the caller handle it.
            if (recipeDeclarationCompositionValue == null)
            {
                recipeDeclarationCompositionValue = new RecipeDeclarationCompositionValue();
                return false;
            }

            return true;
        }
    }
}
