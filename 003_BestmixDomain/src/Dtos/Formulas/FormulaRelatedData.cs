using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Formulas
{
    /// <summary>
    /// Carries everything one formula calculation needs; the JSON-ignored template properties below
    /// are views over the three concrete template properties, so only those are serialized.
    /// </summary>
    public class FormulaRelatedData : IRelatedData
    {
        // All ingredient data necessary for the formula/recipe calculation. The key rductions are on optimizations (new fixation, new...)
        public Dictionary<int, ProductionProperties> IngredientProductionPropertiesForFormulaSite { get; set; }

        // All production property values for recipes regarding the formula/recipe site
        public Dictionary<int, ProductionProperties> RecipeProductionPropertiesForFormulaSite { get; set; }

        // All production property values for products regarding the formula/recipe site
        public Dictionary<int, ProductionProperties> ProductProductionPropertiesForFormulaSite { get; set; }

        // All production property values for customers regarding the formula customer
        public Dictionary<string, ProductionProperties> CustomerProductionProperties { get; set; }

        // Complete discounts collection of interest regarding the formula customer
        public MaterialDiscountsCollection MaterialDiscountsForFormulaCustomer { get; set; }

        // The assembled cache of a formula
        public FormulaCache FormulaCache { get; set; }
        /// <summary>
        /// Outer key is the declaration set id, inner key the declaration ingredient id; starts
        /// empty rather than null so lookups need no null check.
        /// </summary>
        public Dictionary<int, Dictionary<int, DeclarationIngredient>> DeclarationIngredientsByIdByDeclarationSetId { get; set; } = new Dictionary<int, Dictionary<int, DeclarationIngredient>>();
        public Dictionary<int, Dictionary<int, DeclarationCategory>> DeclarationCategoriesByIdByDeclarationSetId { get; set; } = new Dictionary<int, Dictionary<int, DeclarationCategory>>();
        /// <summary>
        /// Like the declaration maps above, these start empty instead of null.
        /// </summary>
        public Dictionary<int, DeclarationSet> DeclarationSetsById { get; set; } = new Dictionary<int, DeclarationSet>();
        public Dictionary<int, LayoutComponent> LayoutComponentsById { get; set; } = new Dictionary<int, LayoutComponent>();

        public RationTemplate RationTemplate { get; set; }
        public RecipeTemplate RecipeTemplate { get; set; }
        public ProductMasterTemplate ProductMasterTemplate { get; set; }

        /// <summary>
        /// Not serialized because it only reads and writes RationTemplate or RecipeTemplate.
        /// </summary>
        [JsonIgnore]
        public IFormulaTemplate Template
        {
            // A ration template wins when both are set; returns null when neither is set, even if
            // a product master template is present.
            get { return RationTemplate ?? (IFormulaTemplate)RecipeTemplate; }
            // A value of any other type, including null, is ignored, so this setter can never
            // clear a template.
            set
            {
                if (value is RationTemplate)
                    RationTemplate = (RationTemplate)value;
                else if (value is RecipeTemplate)
                    RecipeTemplate = (RecipeTemplate)value;
            }
        }

        [JsonIgnore]
        public IFormulaRelatedTemplate FormulaRelatedTemplate
        {
            // Precedence is ration, then recipe, then product master template.
            get { return RationTemplate ?? (IFormulaRelatedTemplate)RecipeTemplate ?? ProductMasterTemplate; }
            set
            {
                // Setting one kind does not clear the others, so an already set ration template
                // keeps hiding a newly set recipe or product master template.
                if (value is RationTemplate)
                    RationTemplate = (RationTemplate)value;
                else if (value is RecipeTemplate)
                    RecipeTemplate = (RecipeTemplate)value;
                else if (value is ProductMasterTemplate)
                    ProductMasterTemplate = (ProductMasterTemplate)value;
            }
        }

        // We want to have better performance + less erros at storing product data at FormulaRelatedData
        public FormulaRelatedProductData ProductData { get; set; }

        /// <summary>
        /// The copy shares every dictionary, collection and template with this instance, so
        /// changing their contents shows up in both.
        /// </summary>
        public FormulaRelatedData ShallowCopy()
        {
            return (FormulaRelatedData)this.MemberwiseClone();
        }
    }
}
