/*
 * Validates PackagingMaterial entities, optionally driven by a PackagingMaterialTemplate. The
 * template constructor indexes the template's intermediate-screen settings by property name and
 * adds the default rules. It turns each user-mandatory setting into a required rule on the
 * represented property, or on its foreign key id. It also adds one rule on ParameterValues that
 * checks them against the template for a given data language.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Validation;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Validators.Common;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Packaging;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Validators
{
    public class PackagingMaterialValidator : Validator<PackagingMaterial>
    {
        private readonly Dictionary<string, Domain.Blobs.FormPropertySetting> _intermediateScreenSettingsByName;

        /// <summary>
        /// Without a template only the default rules apply, and the settings dictionary stays null.
        /// </summary>
        public PackagingMaterialValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
        {
            AddDefaultRules();
        }

        public PackagingMaterialValidator(ICanExecuteApiFunction canExecuteApiFunction, PackagingMaterialTemplate template, int? dataLanguageId)
            : base(canExecuteApiFunction)
        {
            // ToDictionary throws if two settings share a PropertyName.
            _intermediateScreenSettingsByName = template.TemplateSettings.IntermediateScreenSettings.ToDictionary(x => x.PropertyName);

            AddDefaultRules();
            AddRequiredByTemplateRules(template);
            AddRequiredParameterByTemplateRule(template, dataLanguageId);
        }

        private void AddRequiredByTemplateRules(PackagingMaterialTemplate template)
        {
            // Maps each navigation property name to the name of the property carrying its
            // ForeignKeyIdAttribute; Single throws if a property has more than one such attribute.
            Dictionary<string, string> foreignKeyNameByPropertyName = typeof(PackagingMaterial).GetPropertiesWithAttribute<ForeignKeyIdAttribute>().ToDictionary(
                x => x.Value.Single().ForeignObjectPropertyName,
                x => x.Key);

            var requiredFormPropSetting = template.TemplateSettings.IntermediateScreenSettings.Where(x => x.IsUserMandatory).ToList();
            foreach (var requiredFormProp in requiredFormPropSetting)
            {
                // Names without a matching PackagingMaterialFormFieldKey are skipped.
                PackagingMaterialFormFieldKey requiredFormFieldKey = PackagingMaterialFormFieldKey.GetByName(requiredFormProp.PropertyName);
                if (requiredFormFieldKey != null)
                {
                    string validatedPropertyName = requiredFormFieldKey.RepresentsProperty.PropertyName;
                    // Required rules for navigation properties are placed on their foreign key id
                    // property instead.
                    if (foreignKeyNameByPropertyName.TryGetValue(validatedPropertyName, out string replacementPropertyName))
                    {
                        validatedPropertyName = replacementPropertyName;
                    }
                    AddRequiredRule(validatedPropertyName);
                }
            }
        }


        public void AddRequiredParameterByTemplateRule(PackagingMaterialTemplate template, int? dataLanguageId)
        {
            template.ParameterSelections.ToDictionary(x => x.ParameterId);
            // The lambda captures the template and data language, so ParameterValuesValidator
            // decides validity when the rule runs; a false result becomes RequiredValue on
            // ParameterValues.
            AddRule(x => x.ParameterValues, (PackagingMaterial entity) =>
            {
                if (ParameterValuesValidator.AreParametersValidAccordingToTemplate(template, entity.ParameterValues, dataLanguageId) == false)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
                return null;
            });
        }
    }
}
