/*
 * Builds the rules for validating a Product from a ProductMasterTemplate: default rules, a
 * required rule per user-mandatory product screen setting, and a parameter check against the
 * template. It reads ProductIntermediateScreenSettings and looks fields up as FormulaFormFieldKey.
 * Some property names are redirected to the properties the required rule must actually check.
 */
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators.Common;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Business.Validators
{
    public class ProductValidator : Validator<Product>
    {
        /// <summary>
        /// addDomainKeyRules is passed straight to AddDefaultRules and defaults to true.
        /// </summary>
        public ProductValidator(ICanExecuteApiFunction canExecuteApiFunction, ProductMasterTemplate template, int? dataLanguageId, bool addDomainKeyRules = true) : base(canExecuteApiFunction)
        {
            AddDefaultRules(addDomainKeyRules);
            AddRequiredByTemplateRules(template);
            AddRequiredParameterByTemplateRule(template, dataLanguageId);
        }

        private void AddRequiredByTemplateRules(ProductMasterTemplate template)
        {
            var foreignKeysDict = typeof(Product)
                .GetPropertiesWithAttribute<ForeignKeyIdAttribute>()
                .ToDictionary(x => x.Value.Single().ForeignObjectPropertyName, x => x.Key);

            // Zet alle mandatory velden in de template onder required
            var mandatoryPropertySettings = template.TemplateSettings
                                                    .ProductIntermediateScreenSettings
                                                    .Where(x => x.IsUserMandatory);

            foreach (var property in mandatoryPropertySettings)
            {
                // Settings with no FormulaFormFieldKey of that name add no rule.
                var formFieldKey = FormulaFormFieldKey.GetByName(property.PropertyName);

                if (formFieldKey != null)
                {
                    var propertyName = formFieldKey.RepresentsProperty.PropertyName;


                    // An object property is replaced by the key property whose
                    // ForeignKeyIdAttribute names it, so the required check runs on the stored id.
                    if (foreignKeysDict.TryGetValue(propertyName, out var fkProperty))
                    {
                        propertyName = fkProperty;
                    }

                    // ProductTags, ValidFrom and ValidTill are swapped for LinkedTagCodes,
                    // ValidFromLocal and ValidTillLocal, so the required check runs on those
                    // properties instead.
                    if (propertyName == nameof(Product.ProductTags))
                    {
                        propertyName = nameof(Product.LinkedTagCodes);
                    }

                    if (propertyName == nameof(Product.ValidFrom))
                    {
                        propertyName = nameof(Product.ValidFromLocal);
                    }

                    if (propertyName == nameof(Product.ValidTill))
                    {
                        propertyName = nameof(Product.ValidTillLocal);
                    }

                    AddRequiredRule(propertyName);
                }
            }
        }

        private void AddRequiredParameterByTemplateRule(ProductMasterTemplate template, int? dataLanguageId)
        {
            var parameterSelectionsDict = template.ParameterSelections.ToDictionary(x => x.ParameterId);

            AddRule(x => x.ParameterValues, (Product entity) =>
            {
                // The entity is cast to Formula to read ParameterValues. A failing check yields
                // one RequiredValue token on ParameterValues.
                var valid = ParameterValuesValidator.AreParametersValidAccordingToTemplate(template, ((Formula)entity).ParameterValues, dataLanguageId);

                if (!valid)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }

                return null;
            });
        }
    }
}
