/*
 * Validates ration templates on top of the formula-template checks. Each registered rule reads the
 * whole template and returns a translate token when a requirement fails, or null when it holds.
 * The rules cover the feeding sheet equation, whether the user settings table type matches the
 * concentrate mode, and the nutrient selection table setup. The per-folder and per-table modes
 * each demand a different kind of default. The rules share no state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Validators
{
    public class RationTemplateValidator : FormulaTemplateValidator<RationTemplate>
    {
        public RationTemplateValidator(ICanExecuteApiFunction canExecuteApiFunction, IList<ListParameter> allParameters) : base(canExecuteApiFunction, allParameters)
        {
            AddRule(x => x.FeedingSheetEquationId, ValidateFeedingSheetEquation);
            AddRule(x => x.UserSettingsTable, ValidateUserSettingsTable);
            // The same check is tied to the concentrate flag too, since a mismatch depends on both
            // the flag and the chosen table.
            AddRule(x => x.FormulateRationsAsConcentrates, ValidateUserSettingsTable);
            AddRule(x => x.MandatoryNST, ValidateNutrientSelectionTable);
            AddRule(x => x.DefaultNutrientSelectionTableId, ValidateDefaultNutrientSelectionTable);
        }

        private TokenWithParameters ValidateDefaultNutrientSelectionTable(RationTemplate entity)
        {
            // A missing default table id only counts here in per-folder mode with a mandatory
            // table; other selection types fall through to the tab check.
            if(entity.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name && entity.MandatoryNST)
            {
                if(!entity.DefaultNutrientSelectionTableId.HasValue)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            // This check applies to every template regardless of selection type: at least one tab
            // setting must be marked default, so an empty tab list also fails.
            if (!entity.TemplateSettings.TabSettings.Any(x => x.IsDefault))
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        private TokenWithParameters ValidateFeedingSheetEquation(RationTemplate entity)
        {
            // The equation id is required only when the feeding sheet applies to this type and the
            // template demands an equation.
            if (!entity.FeedingSheetNotApplicableForType && entity.FeedingSheetEquationRequired)
            {
                if (!entity.FeedingSheetEquationId.HasValue)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }

        private TokenWithParameters ValidateUserSettingsTable(RationTemplate entity)
        {
            // if no UST is defined then skip validation
            if (!entity.UserSettingsTableId.HasValue)
            {
                return null;
            }

            // For example, with concentrate mode on, an absolute or percentual ration-template
            // table is rejected while the two concentrate variants pass; with the mode off this
            // reverses. Subtypes outside these four are never rejected.
            if (entity.FormulateRationsAsConcentrates)
            {
                if (entity.UserSettingsTable.DomainSubTypeName == BestmixUserSettingsTableType.RationTemplateAbsoluteUserSettingsTable.Name || entity.UserSettingsTable.DomainSubTypeName == BestmixUserSettingsTableType.RationTemplatePercentualUserSettingsTable.Name)
                {
                    return new TokenWithParameters(BestmixToken.ErrMsg_WrongTypeSelected);
                }
            }

            if (!entity.FormulateRationsAsConcentrates)
            {
                if (entity.UserSettingsTable.DomainSubTypeName == BestmixUserSettingsTableType.RationTemplateAbsoluteConcentrateUserSettingsTable.Name || entity.UserSettingsTable.DomainSubTypeName == BestmixUserSettingsTableType.RationTemplatePercConcentrateUserSettingsTable.Name)
                {
                    return new TokenWithParameters(BestmixToken.ErrMsg_WrongTypeSelected);
                }
            }

            return null;
        }

        private TokenWithParameters ValidateNutrientSelectionTable(RationTemplate entity)
        {
            if (entity.MandatoryNST)
            {
                // Per-table mode requires the selection tables to have a default chosen, while
                // per-folder mode below needs the template's own default id; both report the
                // mandatory-table token, unlike the generic required-value token of
                // ValidateDefaultNutrientSelectionTable.
                if(entity.NstSelectionTypeName == BestmixNstSelectionType.PerNutrientSelectionTable.Name && !entity.NutrientSelectionTables.HasSelectedDefault())
                {
                    return new TokenWithParameters(BestmixToken.Field_MandatorySelectionTableNST);
                }

                if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name)
                {
                    if(!entity.DefaultNutrientSelectionTableId.HasValue)
                    {
                        return new TokenWithParameters(BestmixToken.Field_MandatorySelectionTableNST);
                    }
                }
            }

            return null;
        }
    }
}
