/*
 * Validates recipe project templates on top of the formula project template rules. The nutrient
 * selection table rules depend on the NST selection type and the MandatoryNST flag. The
 * default-table rule also requires at least one default tab. The bin allocation minimum is checked
 * locally for presence, then by an API function.
 */
namespace Bestmix.Business.Validators
{
    using Norrorel.Framework.ApiInterfaces;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.Extensions;
    using Bestmix.Domain;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.ApiFunctions;
    using Bestmix.Domain.DomainObjects.Formulas;
    using Bestmix.Domain.ListObjects;
    using Bestmix.Domain.TranslateTokens;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class RecipeProjectTemplateValidator : FormulaProjectTemplateValidator<RecipeProjectTemplate>
    {
        public RecipeProjectTemplateValidator(ICanExecuteApiFunction canExecuteApiFunction, IList<ListParameter> allParameters) : base(canExecuteApiFunction, allParameters)
        {
            AddRule(x => x.MandatoryNST, ValidateNutrientSelectionTable);
            AddRule(x => x.DefaultNutrientSelectionTableId, ValidateDefaultNutrientSelectionTable);

            AddRule(x => x.VisualMinimumAmountForBinAllocation, ValidateMinimumAmountForBinAllocation);
        }

        /// <summary>
        /// Two independent checks. With per-folder selection and MandatoryNST, a default table id
        /// is required. In every case, at least one tab setting must have IsDefault exactly true,
        /// or a RequiredValue token is reported on this property.
        /// </summary>
        private TokenWithParameters? ValidateDefaultNutrientSelectionTable(RecipeProjectTemplate entity)
        {
            if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name && entity.MandatoryNST)
            {
                if (!entity.DefaultNutrientSelectionTableId.HasValue)
                {
                    return new(NorrorelTranslateToken.RequiredValue);
                }
            }

            bool isATabDefined = entity.TemplateSettings.TabSettings.Any(x => x.IsDefault== true);
            if(!isATabDefined)
            {
                return new (NorrorelTranslateToken.RequiredValue);
            }

            return null;
        }


        /// <summary>
        /// A mandatory NST reports Field_MandatorySelectionTableNST. Per-table selection needs a
        /// selected default among the tables, and per-folder selection needs a default table id.
        /// Any other selection type passes.
        /// </summary>
        private TokenWithParameters? ValidateNutrientSelectionTable(RecipeProjectTemplate entity)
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
                else if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name)
                {
                    if (!entity.DefaultNutrientSelectionTableId.HasValue)
                    {
                        return new(BestmixToken.Field_MandatorySelectionTableNST);
                    }
                }
            }

            return null;
        }

        private async Task<TokenWithParameters?> ValidateMinimumAmountForBinAllocation(RecipeProjectTemplate entity)
        {
            // A null or false ApplyBinAllocation skips the rule. When it is true, a missing
            // minimum is reported locally, and a present one goes to the same API function the
            // multiblend validator calls.
            if (entity.ApplyBinAllocation.HasValue)
            {
                if (entity.ApplyBinAllocation.Value)
                {
                    if (!entity.VisualMinimumAmountForBinAllocation.HasValue)
                    {
                        return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                    }
                    else
                    {
                        return (await CanExecuteApiFunction.ExecuteFunction(ApiFunction.ValidateMinimumBinAllocation, entity)).Result.Json.FromJson<TokenWithParameters>();
                    }
                }
            }
            return null;
        }
    }
}
