/*
 * Validates contract templates: on top of the framework's default rules, two custom rules tie the
 * mandatory nutrient selection table flag and the default table id to the chosen selection type.
 * Each rule returns a translation token when it fails and null when it passes. In PerFolder mode,
 * with the flag set and no default id, both rules fail, each on its own property and with its own
 * token.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Validation;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using System.Linq;

namespace Bestmix.Business.Validators;

/// <summary>
/// Validator for ContractTemplate domain object.
/// </summary>
public sealed class ContractTemplateValidator : Validator<ContractTemplate>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContractTemplateValidator"/> class.
    /// </summary>
    /// <param name="canExecuteApiFunction"><see cref="ICanExecuteApiFunction"/></param>
    public ContractTemplateValidator(ICanExecuteApiFunction canExecuteApiFunction)
        : base(canExecuteApiFunction)
    {
        this.AddDefaultRules(true);

        this.AddRule(x => x.MandatoryNST, ValidateNutrientSelectionTable);

        this.AddRule(x => x.DefaultNutrientSelectionTableId, ValidateDefaultNutrientSelectionTable);
    }

    private static TokenWithParameters? ValidateDefaultNutrientSelectionTable(ContractTemplate entity)
    {
        // Because && binds tighter than ||, the tab-settings check stands alone: when no tab
        // setting is default, this fails whatever the selection type or flag.
        if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name
            && entity.MandatoryNST
            && !entity.DefaultNutrientSelectionTableId.HasValue
            || !entity.TemplateSettings.TabSettings.Any(x => x.IsDefault))
        {
            return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
        }

        return null;
    }

    private static TokenWithParameters? ValidateNutrientSelectionTable(ContractTemplate entity)
    {
        // When the flag is off, no selection type needs a default table.
        if (!entity.MandatoryNST)
        {
            return null;
        }

        // PerNutrientSelectionTable mode needs a selected default among the template's tables,
        // while PerFolder mode needs the single default id. Any other selection type name passes.
        if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerNutrientSelectionTable.Name && entity.NutrientSelectionTables.HasSelectedDefault() == false
            || entity.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name && entity.DefaultNutrientSelectionTableId.HasValue == false)
        {
            return new TokenWithParameters(BestmixToken.Field_MandatorySelectionTableNST);
        }

        return null;
    }
}
