/*
 * Validates an ingredient template's selection-table settings. The constructor registers the
 * default rules plus four checks, each bound to one property. Each check reads the whole entity
 * and returns a translate token when it fails or null when it passes. The nutrient checks depend
 * on the selection type name: the per-nutrient-selection-table type needs a selected default among
 * its tables, and the per-folder type needs a default table id. The allergen and claim checks
 * apply only when their mandatory flag is set.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Validation;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Business.Validators;
using System.Linq;

namespace Bestmix.Business.Validators
{
    /// <summary>
    /// Validator for IngredientTemplate
    /// </summary>
    public class IngredientTemplateValidator : Validator<IngredientTemplate>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IngredientTemplateValidator"/> class
        /// </summary>
        /// <param name="canExecuteApiFunction">Can execute api Function</param>
        public IngredientTemplateValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
        {
            this.AddDefaultRules();
            this.AddRule(x => x.MandatoryNST, this.ValidateNutrientSelectionTable);
            // This rule also checks the template's tab settings, so a template with no default tab
            // is reported on this property even when NST is not mandatory.
            this.AddRule(x => x.DefaultNutrientSelectionTableId, this.ValidateDefaultNutrientSelectionTable);
            this.AddRule(x => x.MandatoryAllergenSelectionTable, this.ValidateAllergenSelectionTable);
            this.AddRule(x => x.MandatoryClaimSelectionTable, this.ValidateClaimSelectionTable);
        }

        #region Validations

        private TokenWithParameters ValidateDefaultNutrientSelectionTable(IngredientTemplate entity)
        {
            // Example: a PerFolder template with MandatoryNST true and a null id returns
            // RequiredValue. With the PerNutrientSelectionTable type, the check falls through to
            // the tab test.
            if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name && entity.MandatoryNST)
            {
                if (entity.DefaultNutrientSelectionTableId == null)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }
            // This test runs whatever the NST settings are, and an empty TabSettings collection
            // fails because Any returns false.
            if (!entity.TemplateSettings.TabSettings.Any(x => x.IsDefault))
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }
            return null;
        }

        private TokenWithParameters ValidateNutrientSelectionTable(IngredientTemplate entity)
        {
            if (entity.MandatoryNST)
            {
                // Only this selection type inspects the NutrientSelectionTables collection.
                if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerNutrientSelectionTable.Name
                    && !entity.NutrientSelectionTables.HasSelectedDefault())
                {
                    return new TokenWithParameters(BestmixToken.Field_MandatorySelectionTableNST);
                }
                // A PerFolder template with a missing id fails here with the field-specific token
                // and also fails the default-table rule with RequiredValue.
                if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name)
                {
                    if (entity.DefaultNutrientSelectionTableId == null)
                    {
                        return new TokenWithParameters(BestmixToken.Field_MandatorySelectionTableNST);
                    }
                }

            }
            // The check passes when MandatoryNST is false or the type name matches neither branch.
            return null;
        }

        private TokenWithParameters ValidateAllergenSelectionTable(IngredientTemplate entity)
        {
            // The allergen tables are inspected only when the mandatory flag is set.
            if (entity.MandatoryAllergenSelectionTable
                && !entity.AllergenSelectionTables.HasSelectedDefault())
            {
                return new TokenWithParameters(BestmixToken.Field_MandatorySelectionTableAllergens);
            }
            return null;
        }

        private TokenWithParameters ValidateClaimSelectionTable(IngredientTemplate entity)
        {
            if (entity.MandatoryClaimSelectionTable
                && !entity.ClaimSelectionTables.HasSelectedDefault())
            {
                return new TokenWithParameters(BestmixToken.Field_MandatorySelectionTableClaims);
            }
            return null;
        }
        #endregion
    }
}
