/*
 * Carries a formula master Guid, a nullable product master id and two recipe ids. The two
 * constructors fill different members.
 */
using System;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaMasterGuidWithNewPmInfo
    {
        public FormulaMasterGuidWithNewPmInfo()
        {
        }

        public Guid FormulaMasterGuid { get; set; }

        public int? ProductMasterId { get; set; }

        public int RecipeIdToSkip { get; set; }

        public int UpdatedRecipeId { get; set; }

        /// <summary>
        /// Leaves UpdatedRecipeId at 0.
        /// </summary>
        public FormulaMasterGuidWithNewPmInfo(Guid formulaMasterGuid, int? productMasterId, int recipeIdToSkip)
        {
            this.FormulaMasterGuid = formulaMasterGuid;
            this.ProductMasterId = productMasterId;
            this.RecipeIdToSkip = recipeIdToSkip;
        }

        /// <summary>
        /// Leaves FormulaMasterGuid as Guid.Empty and RecipeIdToSkip at 0.
        /// </summary>
        public FormulaMasterGuidWithNewPmInfo(int? productMasterId, int updatedRecipeId)
        {
            this.ProductMasterId = productMasterId;
            this.UpdatedRecipeId = updatedRecipeId;
        }
    }
}
