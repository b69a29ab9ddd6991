/*
 * Checks a product master template before it is accepted, by registering per-property rules on the
 * framework validator in the constructor, next to the default rules. Each rule reads the whole
 * entity and returns a translate token on the first failed check, or null when nothing fails. The
 * nutrient selection table rules depend on NstSelectionTypeName: per-table mode needs a selected
 * default among NutrientSelectionTables, while per-folder mode needs
 * DefaultNutrientSelectionTableId. Allergen and claim tables are checked only when their mandatory
 * flag is set.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Validators;

public class ProductMasterTemplateValidator : Norrorel.Framework.Validation.Validator<ProductMasterTemplate>
{
  public ProductMasterTemplateValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
  {
    base.AddDefaultRules(true);
    // Each rule is bound to the property in its expression, and its check reads that property
    // together with other fields of the entity.
    base.AddRule((System.Linq.Expressions.Expression<Func<ProductMasterTemplate, object>>)(x => (object)x.MandatoryNST), new Func<ProductMasterTemplate, TokenWithParameters>(ValidateNutrientSelectionTable));
    base.AddRule((System.Linq.Expressions.Expression<Func<ProductMasterTemplate, object>>)(x => (object)x.DefaultNutrientSelectionTableId), new Func<ProductMasterTemplate, TokenWithParameters>(ValidateDefaultNutrientSelectionTable));
    base.AddRule((System.Linq.Expressions.Expression<Func<ProductMasterTemplate, object>>)(x => (object)x.RecipeLabelSettings), new Func<ProductMasterTemplate, TokenWithParameters>(ValidateRecipeLabelSettings));
    base.AddRule((System.Linq.Expressions.Expression<Func<ProductMasterTemplate, object>>)(x => (object)x.MandatoryAllergenSelectionTable), new Func<ProductMasterTemplate, TokenWithParameters>(ValidateAllergenSelectionTable));
    base.AddRule((System.Linq.Expressions.Expression<Func<ProductMasterTemplate, object>>)(x => (object)x.MandatoryClaimSelectionTable), new Func<ProductMasterTemplate, TokenWithParameters>(ValidateClaimSelectionTable));
  }

  /// <summary>
  /// Returns RequiredValue for two separate cases: per-folder mode with MandatoryNST set but no
  /// default table id, or template settings lacking a default tab among the product master tabs or
  /// the product tabs.
  /// </summary>
  private TokenWithParameters ValidateDefaultNutrientSelectionTable(ProductMasterTemplate entity)
  {
    if (entity.NstSelectionTypeName == BestmixNstSelectionType.PerFolder.Name && entity.MandatoryNST && !entity.DefaultNutrientSelectionTableId.HasValue)
    {
      return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
    }

    // Both tab lists must contain at least one IsDefault entry, whatever the selection mode or
    // flag; an empty list fails this check.
    if (!entity.TemplateSettings.ProductMasterTabSettings.Any((x => x.IsDefault)) || !entity.TemplateSettings.ProductTabSettings.Any((x => x.IsDefault)))
    {
      return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
    }

    return null;
  }

  /// <summary>
  /// Does nothing unless MandatoryNST is set; for example, per-folder mode with a null
  /// DefaultNutrientSelectionTableId fails, while an unknown selection type name passes.
  /// </summary>
  private TokenWithParameters ValidateNutrientSelectionTable(ProductMasterTemplate entity)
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

  /// <summary>
  /// A null or empty label list passes; otherwise every entry needs a folder, a label definition
  /// and a display declaration set id, and each missing part yields the same token.
  /// </summary>
  private TokenWithParameters ValidateRecipeLabelSettings(ProductMasterTemplate entity)
  {
    if (entity.RecipeLabelSettings.IsNotNullOrEmpty())
    {
      if (entity.RecipeLabelSettings.Any((x => x.Folder == null)))
      {
        return new TokenWithParameters(BestmixToken.Field_MandatorySelectionTableNST);
      }

      if (entity.RecipeLabelSettings.Any((x => x.LabelDefinition == null)))
      {
        return new TokenWithParameters(BestmixToken.Field_MandatorySelectionTableNST);
      }

      if (entity.RecipeLabelSettings.Any((x => !x.DisplayDeclarationSetId.HasValue)))
      {
        return new TokenWithParameters(BestmixToken.Field_MandatorySelectionTableNST);
      }
    }

    return null;
  }

  /// <summary>
  /// Same pattern as the claim check below: fails only when the flag is set and no default is
  /// selected in the table list.
  /// </summary>
  private TokenWithParameters ValidateAllergenSelectionTable(ProductMasterTemplate entity)
  {
    if (entity.MandatoryAllergenSelectionTable && !entity.AllergenSelectionTables.HasSelectedDefault())
    {
      return new TokenWithParameters(BestmixToken.Field_MandatorySelectionTableAllergens);
    }

    return null;
  }

  private TokenWithParameters ValidateClaimSelectionTable(ProductMasterTemplate entity)
  {
    if (entity.MandatoryClaimSelectionTable && !entity.ClaimSelectionTables.HasSelectedDefault())
    {
      return new TokenWithParameters(BestmixToken.Field_MandatorySelectionTableClaims);
    }

    return null;
  }
}
