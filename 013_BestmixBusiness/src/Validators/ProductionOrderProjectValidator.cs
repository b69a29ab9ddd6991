/*
 * Validates a production order project with the default rules plus a required rule for each form
 * property that the given template marks as user-mandatory. Template property names are mapped to
 * form field keys, then to entity properties, with foreign-object properties replaced by their Id
 * properties.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Validation;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Business.Validators
{
    public class ProductionOrderProjectValidator : Validator<ProductionOrderProject>
    {
        public ProductionOrderProjectValidator(ICanExecuteApiFunction canExecuteApiFunction, ProductionOrderProjectTemplate template) : base(canExecuteApiFunction)
        {
            AddDefaultRules();
            AddRequiredByTemplateRules(template);
        }

        public void AddRequiredByTemplateRules(ProductionOrderProjectTemplate template)
        {
            // Maps each foreign-object property name to the Id property that carries its
            // ForeignKeyIdAttribute, so a mandatory navigation property is enforced on its Id.
            // Single throws if a property has several such attributes, and ToDictionary throws if
            // two Ids name the same foreign property.
            Dictionary<string, string> fkReplacements = typeof(ProductionOrderProject).GetPropertiesWithAttribute<ForeignKeyIdAttribute>()
                .ToDictionary(x => x.Value.Single().ForeignObjectPropertyName, x => x.Key);
            IEnumerable<FormPropertySetting> screenSttings = template.TemplateSettings.FormPropertyScreenSettings
                .Where(x => x.IsUserMandatory);
            foreach (FormPropertySetting propertySetting in screenSttings)
            {
                ProductionOrderProjectFormFieldKey fieldKey = ProductionOrderProjectFormFieldKey.GetByName(propertySetting.PropertyName);
                // Mandatory settings whose name matches no form field key add no rule.
                if (fieldKey != null)
                {
                    string propertyName = fieldKey.RepresentsProperty.PropertyName;
                    if (fkReplacements.TryGetValue(propertyName, out var replacement))
                    {
                        propertyName = replacement;
                    }

                    AddRequiredRule(propertyName);
                }
            }
        }
    }
}
