/*
 * Adds three rules for ration project templates on top of the formula project template rules. The
 * composition type must be set, and a mandatory nutrient selection table must have a default. The
 * default-table rule also requires a default tab. Which nutrient selection check applies depends
 * on NstSelectionTypeName.
 */
using System.Linq.Expressions;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Bestmix.Business.Validators.Common;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Validators
{
    public class RationProjectTemplateValidator : FormulaProjectTemplateValidator<RationProjectTemplate>
    {
        /// <summary>
        /// allParameters goes only to the base class, and these rules are added after whatever the
        /// base constructor registers.
        /// </summary>
        public RationProjectTemplateValidator(ICanExecuteApiFunction canExecuteApiFunction, IList<ListParameter> allParameters) : base(canExecuteApiFunction, allParameters)
        {
            AddRule(x => x.CompositionTypeName, ValidateCompositionType);
            AddRule(x => x.MandatoryNST, ValidateNutrientSelectionTable);
            AddRule(x => x.DefaultNutrientSelectionTableId, ValidateDefaultNutrientSelectionTable);
        }

        /// <summary>
        /// With PerFolder selection and MandatoryNST, a missing DefaultNutrientSelectionTableId
        /// fails here and in ValidateNutrientSelectionTable, each under its own property and token.
        /// Separately, this rule fails when no tab setting is marked default, including when there
        /// are no tab settings at all.
        /// </summary>
        private TokenWithParameters? ValidateDefaultNutrientSelectionTable(RationProjectTemplate entity)
        {
            if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name)
            {
                if (entity.MandatoryNST)
                {
                    if (!entity.DefaultNutrientSelectionTableId.HasValue)
                    {
                        return new(NorrorelTranslateToken.RequiredValue);
                    }
                }
            }

            if (!entity.TemplateSettings.TabSettings.Any(x => x.IsDefault))
            {
                return new(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        private TokenWithParameters? ValidateCompositionType(RationProjectTemplate entity)
        {
            if (entity.CompositionTypeName == null)
            {
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }

        /// <summary>
        /// Applies only when MandatoryNST is set. PerNutrientSelectionTable needs a selected
        /// default among NutrientSelectionTables, PerFolder needs DefaultNutrientSelectionTableId,
        /// and any other selection type passes.
        /// </summary>
        private TokenWithParameters? ValidateNutrientSelectionTable(RationProjectTemplate entity)
        {
            if (entity.MandatoryNST)
            {
                if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerNutrientSelectionTable.Name)
                {
                    if (!entity.NutrientSelectionTables.HasSelectedDefault())
                    {
                        return new(BestmixToken.Field_MandatorySelectionTableNST);
                    }
                }

                if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name)
                {
                    if (!entity.DefaultNutrientSelectionTableId.HasValue)
                    {
                        return new(BestmixToken.Field_MandatorySelectionTableNST);
                    }
                }
            }

            return null;
        }
    }
}
