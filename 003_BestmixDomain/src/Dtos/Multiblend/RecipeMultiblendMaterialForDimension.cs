/*
 * Holds, for one material, the first dimension and project material it was found with, plus the
 * sets of main recipes and includes, with their site ids, that use it. HasMainLevelOccurrence is
 * computed from FirstProjectMaterial and is not stored. Clone gives a copy with its own sets, so
 * callers can change the copy's sets without touching the original.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Multiblend
{
    public class RecipeMultiblendMaterialForDimension
    {
        public RecipeMultiblendMaterialForDimension(NorrorelTypedId materialTypedId,
                                                    int firstDimensionId,
                                                    FormulaProjectMaterial firstProjectMaterial,
                                                    HashSet<RecipeIdWithSiteId> participatingMainRecipeIdsWithSiteId,
                                                    HashSet<FormulaTypedIdWithSiteId> participatingIncludeTypedIdsWithSiteId)
        {
            MaterialTypedId = materialTypedId;
            FirstDimensionId = firstDimensionId;
            FirstProjectMaterial = firstProjectMaterial;
            ParticipatingMainRecipeIdsWithSiteId = participatingMainRecipeIdsWithSiteId;
            ParticipatingIncludeTypedIdsWithSiteId = participatingIncludeTypedIdsWithSiteId;
        }

        public NorrorelTypedId MaterialTypedId { get; }

        /// <summary>
        /// Computed on every read: true exactly when the constructor received a non-null first
        /// project material.
        /// </summary>
        public bool HasMainLevelOccurrence => FirstProjectMaterial != null;

        public int FirstDimensionId { get; }

        public FormulaProjectMaterial FirstProjectMaterial { get; }


        /// <summary>
        /// Settable and may be null. Clone keeps a null set as null instead of making an empty one.
        /// </summary>
        public HashSet<RecipeIdWithSiteId> ParticipatingMainRecipeIdsWithSiteId { get; set; }

        public HashSet<FormulaTypedIdWithSiteId> ParticipatingIncludeTypedIdsWithSiteId { get; set; }

        /// <summary>
        /// The typed id, dimension id and project material are shared with the original. Only the
        /// two sets are new instances, so adding or removing ids on the copy leaves this instance's
        /// sets as they were.
        /// </summary>
        public RecipeMultiblendMaterialForDimension Clone()
        {
            return new RecipeMultiblendMaterialForDimension(MaterialTypedId,
                                                            FirstDimensionId,
                                                            FirstProjectMaterial,
                                                            CloneNullableSet(ParticipatingMainRecipeIdsWithSiteId),
                                                            CloneNullableSet(ParticipatingIncludeTypedIdsWithSiteId));
        }

        /// <summary>
        /// Returns null for null input. Otherwise it returns a new set holding the same element
        /// references, so the copy is shallow.
        /// </summary>
        private static HashSet<T> CloneNullableSet<T>(HashSet<T> recipeIdWithSiteIds) where T : class
        {
            if (recipeIdWithSiteIds != null)
            {
                return new HashSet<T>(recipeIdWithSiteIds);
            }

            return null;
        }
    }
}
