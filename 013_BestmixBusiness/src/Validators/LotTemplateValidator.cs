/*
 * Validates a LotTemplate's nutrient selection table settings and requires a default tab. Both
 * rules return null on success and a token on failure, and both depend on MandatoryNST and
 * NstSelectionTypeName.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Validation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using System.Linq;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Validators
{
    public class LotTemplateValidator : Validator<LotTemplate>
    {
        public LotTemplateValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
        {
            AddDefaultRules(true);

            AddRule(x => x.MandatoryNST, ValidateNutrientSelectionTable);
            AddRule(x => x.DefaultNutrientSelectionTableId, ValidateDefaultNutrientSelectionTable);
        }

        /// <summary>
        /// A mandatory PerFolder template needs a default table id. Separately, at least one tab
        /// setting must be marked IsDefault whatever the NST settings are, so an empty TabSettings
        /// list fails.
        /// </summary>
        private TokenWithParameters ValidateDefaultNutrientSelectionTable(LotTemplate entity)
        {
            if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name && entity.MandatoryNST)
            {
                if (!entity.DefaultNutrientSelectionTableId.HasValue)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            if (!entity.TemplateSettings.TabSettings.Any(x => x.IsDefault))
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Applies only when MandatoryNST is set. PerNutrientSelectionTable needs a selected
        /// default among its tables, PerFolder needs a default table id, and any other selection
        /// type passes. The PerFolder case shares its condition with the default table rule but
        /// reports Field_MandatorySelectionTableNST against MandatoryNST.
        /// </summary>
        private TokenWithParameters ValidateNutrientSelectionTable(LotTemplate entity)
        {
            if (entity.MandatoryNST)
            {
                if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerNutrientSelectionTable.Name && !entity.NutrientSelectionTables.HasSelectedDefault())
            {
                    return new TokenWithParameters(BestmixToken.Field_MandatorySelectionTableNST);
            }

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
