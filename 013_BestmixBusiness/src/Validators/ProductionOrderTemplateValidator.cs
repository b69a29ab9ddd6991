/*
 * Checks a production order template through two rules added in the constructor after the default
 * rules, each returning a translate token on failure or null. The nutrient selection table rule
 * follows the selection type: per-table mode needs a selected default table, per-folder mode needs
 * DefaultNutrientSelectionTableId. It applies only when MandatoryNST is set.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Validators;

public class ProductionOrderTemplateValidator : Norrorel.Framework.Validation.Validator<ProductionOrderTemplate>
{
  public ProductionOrderTemplateValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
  {
    base.AddDefaultRules(true);
    base.AddRule((System.Linq.Expressions.Expression<Func<ProductionOrderTemplate, object>>)(x => (object)x.MandatoryNST), new Func<ProductionOrderTemplate, TokenWithParameters>(ValidateNutrientSelectionTable));
    base.AddRule((System.Linq.Expressions.Expression<Func<ProductionOrderTemplate, object>>)(x => (object)x.DefaultNutrientSelectionTableId), new Func<ProductionOrderTemplate, TokenWithParameters>(ValidateDefaultNutrientSelectionTable));
  }

  /// <summary>
  /// Fails with RequiredValue in per-folder mode when MandatoryNST is set and no default table id
  /// exists, or when no tab setting is marked as default, including when the tab list is empty.
  /// </summary>
  private TokenWithParameters ValidateDefaultNutrientSelectionTable(ProductionOrderTemplate entity)
  {
    if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name && entity.MandatoryNST && !entity.DefaultNutrientSelectionTableId.HasValue)
    {
      return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
    }

    if (!entity.TemplateSettings.TabSettings.Any((x => x.IsDefault)))
    {
      return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
    }

    return null;
  }

  /// <summary>
  /// Skipped entirely when MandatoryNST is false; a selection type name matching neither mode
  /// passes.
  /// </summary>
  private TokenWithParameters ValidateNutrientSelectionTable(ProductionOrderTemplate entity)
  {
    if (entity.MandatoryNST)
    {
      if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerNutrientSelectionTable.Name && !entity.NutrientSelectionTables.HasSelectedDefault())
      {
        return new TokenWithParameters(BestmixToken.Field_MandatorySelectionTableNST);
      }

      if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name && !entity.DefaultNutrientSelectionTableId.HasValue)
      {
        return new TokenWithParameters(BestmixToken.Field_MandatorySelectionTableNST);
      }
    }

    return null;
  }
}
