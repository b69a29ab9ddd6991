/*
 * Validates production order project templates: nutrient selection table (NST) requirements that
 * depend on the mandatory flag and the selection type, PerFolder or PerNutrientSelectionTable,
 * plus a check that one tab is the default.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Validation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Validators
{
    public class ProductionOrderProjectTemplateValidator : Validator<ProductionOrderProjectTemplate>
    {
        public ProductionOrderProjectTemplateValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
        {
            AddDefaultRules();
            AddRule(x => x.MandatoryNST, ValidateNutrientSelectionTable);
            AddRule(x => x.DefaultNutrientSelectionTableId, ValidateDefaultNutrientSelectionTable);
        }
        /// <summary>
        /// Returns the first failure only, so a template missing both the default table Id and a
        /// default tab reports just the Id. The default-tab check runs whatever the NST settings
        /// are, and its error appears on DefaultNutrientSelectionTableId.
        /// </summary>
        private TokenWithParameters? ValidateDefaultNutrientSelectionTable(ProductionOrderProjectTemplate entity)
        {
            if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name && entity.MandatoryNST)
            {
                if (!entity.DefaultNutrientSelectionTableId.HasValue)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            bool hasDefaultTab = entity.TemplateSettings.TabSettings.Any(x => x.IsDefault);
            if (!hasDefaultTab)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        private TokenWithParameters? ValidateNutrientSelectionTable(ProductionOrderProjectTemplate entity)
        {
            // A template whose NST is not mandatory always passes this rule.
            if (entity.MandatoryNST)
            {
                if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerNutrientSelectionTable.Name && !entity.NutrientSelectionTables.HasSelectedDefault())
                {
                    return new TokenWithParameters(BestmixToken.Field_MandatorySelectionTableNST);
                }

                // A mandatory PerFolder template without a default Id also fails the
                // DefaultNutrientSelectionTableId rule above, with RequiredValue there and this
                // Bestmix token here.
                if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name)
                {
                    if (!entity.DefaultNutrientSelectionTableId.HasValue)
                    {
                        return new TokenWithParameters(BestmixToken.Field_MandatorySelectionTableNST);
                    }
                }
            }
            return null;
        }
    }
}
