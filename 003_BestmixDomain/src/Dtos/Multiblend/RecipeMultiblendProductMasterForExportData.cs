/*
 * Carries one product master's data for export: id, code, two descriptions, site, customer,
 * recipe, and extra ingredient values with an action name, all set by the constructor. Only the
 * two descriptions can be replaced later, and every other value stays as built.
 */
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Dtos.Multiblend
{
    public class RecipeMultiblendProductMasterForExportData
    {
        /// <summary>
        /// Arguments are stored as passed, without null checks, so a null code, text or collection
        /// stays null.
        /// </summary>
        public RecipeMultiblendProductMasterForExportData(int id, string code, MultiLanguageTextDto description, MultiLanguageTextDto extendedDescription, int siteId, int customerId, int recipeId, ExtraIngredientValueCollection extraIngredientValues, string extraIngredientActionName)
        {
            Id = id;
            Code = code;
            Description = description;
            ExtendedDescription = extendedDescription;
            SiteId = siteId;
            CustomerId = customerId;
            RecipeId = recipeId;
            ExtraIngredientValues = extraIngredientValues;
            ExtraIngredientActionName = extraIngredientActionName;
        }

        public int Id { get; }

        public string Code { get; }

        public MultiLanguageTextDto Description { get; set; }

        public MultiLanguageTextDto ExtendedDescription { get; set; }

        public int SiteId { get; }

        public int CustomerId { get; }

        public int RecipeId { get; }

        public ExtraIngredientValueCollection ExtraIngredientValues { get; }

        public string ExtraIngredientActionName { get; }
    }
}
