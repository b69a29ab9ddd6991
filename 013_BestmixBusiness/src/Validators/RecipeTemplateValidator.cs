/*
 * Checks a recipe template's selection-table settings on top of the formula-template rules of the
 * base class. The constructor ties each check to one template property, so any error token shows
 * on that field, and each check returns null when it passes. Nutrient selection tables are checked
 * by selection type: the per-nutrient-selection-table type needs a selected default in the table
 * list, and the per-folder type needs a default table id. Allergen and claim tables need a
 * selected default only when they are marked mandatory.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Validation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Validators;

public class RecipeTemplateValidator : FormulaTemplateValidator<RecipeTemplate>
{
    public RecipeTemplateValidator(ICanExecuteApiFunction canExecuteApiFunction, IList<ListParameter> allParameters)
        : base(canExecuteApiFunction, allParameters)
    {
        AddRule(x => x.MandatoryNST, ValidateNutrientSelectionTable);
        // With per-folder selection, MandatoryNST set and no default id, both this rule and the
        // MandatoryNST rule fail, each with its own token.
        AddRule(x => x.DefaultNutrientSelectionTableId, ValidateDefaultNutrientSelectionTable);
        AddRule(x => x.MandatoryAllergenSelectionTable, ValidateAllergenSelectionTable);
        AddRule(x => x.MandatoryClaimSelectionTable, ValidateClaimSelectionTable);
    }

    private TokenWithParameters ValidateDefaultNutrientSelectionTable(RecipeTemplate entity)
    {
        if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name && entity.MandatoryNST)
        {
            if (!entity.DefaultNutrientSelectionTableId.HasValue)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }
        }

        // This tab check runs whatever MandatoryNST or the selection type is. A template with no
        // default tab fails even when nutrient tables are optional, and the error shows on the
        // default table id field.
        if (!entity.TemplateSettings.TabSettings.Any(x => x.IsDefault))
        {
            return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
        }

        return null;
    }

    private TokenWithParameters ValidateNutrientSelectionTable(RecipeTemplate entity)
    {
        if (entity.MandatoryNST)
        {
            // A selection type other than the two checked here passes even when MandatoryNST is
            // set.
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

    private TokenWithParameters ValidateAllergenSelectionTable(RecipeTemplate entity)
    {
        if (entity.MandatoryAllergenSelectionTable && !entity.AllergenSelectionTables.HasSelectedDefault())
        {
            return new TokenWithParameters(BestmixToken.Field_MandatorySelectionTableAllergens);
        }

        return null;
    }

    private TokenWithParameters ValidateClaimSelectionTable(RecipeTemplate entity)
    {
        if (entity.MandatoryClaimSelectionTable && !entity.ClaimSelectionTables.HasSelectedDefault())
        {
            return new TokenWithParameters(BestmixToken.Field_MandatorySelectionTableClaims);
        }

        return null;
    }
}
