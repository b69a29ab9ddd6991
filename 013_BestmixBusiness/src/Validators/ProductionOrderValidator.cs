/*
 * Validates a production order against the template it was created from, so each validator
 * instance is tied to one template and data language. The constructor adds the default rules, then
 * a required rule for each form field the template marks as user mandatory, then a parameter
 * check. It also links the quantity properties with their visual counterparts and requires a
 * positive batch count.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators.Common;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Validators;

public sealed class ProductionOrderValidator : Norrorel.Framework.Validation.Validator<ProductionOrder>
{
  public ProductionOrderValidator(ICanExecuteApiFunction canExecuteApiFunction, ProductionOrderTemplate template, int? dataLanguageId) : base(canExecuteApiFunction)
  {
    base.AddDefaultRules(true);
    this.AddRequiredByTemplateRules(template);
    this.AddRequiredParameterByTemplateRule(template, dataLanguageId);
    base.AddSynchronization((System.Linq.Expressions.Expression<Func<ProductionOrder, object>>)(x => x.IngoingQuantity), (System.Linq.Expressions.Expression<Func<ProductionOrder, object>>)(x => x.VisualIngoingQuantity));
    base.AddSynchronization((System.Linq.Expressions.Expression<Func<ProductionOrder, object>>)(x => x.Quantity), (System.Linq.Expressions.Expression<Func<ProductionOrder, object>>)(x => x.VisualQuantity));
    base.AddRule((System.Linq.Expressions.Expression<Func<ProductionOrder, object>>)(x => x.NrOfBatches), new Func<ProductionOrder, TokenWithParameters>(ValidateNumberOfBatches));
  }

  private static TokenWithParameters ValidateNumberOfBatches(ProductionOrder entity)
  {
    // A null NrOfBatches makes the lifted comparison false, so null passes; 0 or -1.5 returns
    // ErrMsg_PositiveValue.
    if ((double?)entity.NrOfBatches <= 0.0)
    {
      return new TokenWithParameters(BestmixToken.ErrMsg_PositiveValue);
    }

    return null;
  }

  public void AddRequiredByTemplateRules(ProductionOrderTemplate template)
  {
    // Maps each foreign object property name to the property carrying its ForeignKeyId attribute;
    // Single throws if a property carries more than one such attribute, and ToDictionary throws if
    // two properties name the same foreign object.
    Dictionary<string, string> foreignKeyPropertyMap = 
        typeof(ProductionOrder)
            .GetPropertiesWithAttribute<Norrorel.Framework.Attributes.DomainPropertyAttributes.ForeignKeyIdAttribute>()
            .ToDictionary(
                kvp => kvp.Value.Single().ForeignObjectPropertyName,
                kvp => kvp.Key
            );

    foreach (Bestmix.Domain.Blobs.FormPropertySetting formPropertyScreenSetting in template.TemplateSettings.FormPropertyScreenSettings.Where(x => x.IsUserMandatory))
    {
      // Setting names that match no form field key return null and are skipped without a rule.
      ProductionOrderFormFieldKey formFieldKey = ProductionOrderFormFieldKey.GetByName(formPropertyScreenSetting.PropertyName);
      if (formFieldKey != null)
      {
        string propertyName = formFieldKey.RepresentsProperty.PropertyName;

        // A mandatory field that represents a foreign object gets its required rule on the foreign
        // key id property instead.
        if (foreignKeyPropertyMap.TryGetValue(propertyName, out var foreignObjectPropertyName))
        {
          propertyName = foreignObjectPropertyName;
        }

        this.AddRequiredRule(propertyName);
      }
    }
  }

  public void AddRequiredParameterByTemplateRule(ProductionOrderTemplate template, int? dataLanguageId)
  {
    // The lambda captures template and dataLanguageId, so the template check runs against the
    // current ParameterValues each time validation runs.
    this.AddRule((System.Linq.Expressions.Expression<Func<ProductionOrder, object>>)(x => x.ParameterValues), (Func<ProductionOrder, TokenWithParameters>)((entity) => {
      if (!ParameterValuesValidator.AreParametersValidAccordingToTemplate(template, entity.ParameterValues, dataLanguageId))
      {
        return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
      }

      return null;
    }));
  }
}
