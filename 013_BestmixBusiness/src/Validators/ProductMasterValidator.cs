/*
 * Builds the rules for validating a ProductMaster: the default rules, a required rule per
 * template-mandatory field, a parameter check against the template and a check on extra ingredient
 * values. All rules are registered in the constructor, so the template and data language stay
 * fixed for the validator's lifetime. Each rule returns a TokenWithParameters to report a failure
 * and null to pass.
 */
using System.Linq.Expressions;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators.Common;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Business.Validators
{
    public class ProductMasterValidator : Validator<ProductMaster>
    {
        /// <summary>
        /// The template is read during construction, so a null template throws here rather than
        /// during validation.
        /// </summary>
        public ProductMasterValidator(ICanExecuteApiFunction canExecuteApiFunction, ProductMasterTemplate template, int? dataLanguageId)
            : base(canExecuteApiFunction)
        {
            AddDefaultRules();
            AddRequiredByTemplateRules(template);
            AddRequiredParameterByTemplateRule(template, dataLanguageId);
            AddExtraIngredientsRules();
        }

        private void AddRequiredByTemplateRules(ProductMasterTemplate template)
        {
            // Maps each foreign object property name to the property whose ForeignKeyIdAttribute
            // points at it. Single() requires exactly one such attribute per key property, and
            // ToDictionary throws if two key properties name the same object property.
            var foreignKeysDict = typeof(ProductMaster)
                .GetPropertiesWithAttribute<ForeignKeyIdAttribute>()
                .ToDictionary(x => x.Value.Single().ForeignObjectPropertyName, x => x.Key);

            // Zet alle mandatory velden in de template onder required
            var mandatoryPropertySettings = template.TemplateSettings
                                                    .ProductMasterIntermediateScreenSettings
                                                    .Where(x => x.IsUserMandatory);

            foreach (var property in mandatoryPropertySettings)
            {
                // Settings whose PropertyName has no matching ProductMasterFormFieldKey are
                // skipped and add no rule.
                var formFieldKey = ProductMasterFormFieldKey.GetByName(property.PropertyName);

                if (formFieldKey != null)
                {
                    var propertyName = formFieldKey.RepresentsProperty.PropertyName;

                    // When the field stands for a foreign object, the required rule moves to its
                    // key property, so the stored id is what must be filled in.
                    if (foreignKeysDict.TryGetValue(propertyName, out var fkProperty))
                    {
                        propertyName = fkProperty;
                    }

                    AddRequiredRule(propertyName);
                }
            }
        }

        private void AddRequiredParameterByTemplateRule(ProductMasterTemplate template, int? dataLanguageId)
        {
            var parameterSelectionsDict = template.ParameterSelections.ToDictionary(x => x.ParameterId);

            // The check is delegated to ParameterValuesValidator with the captured template and
            // data language. Any invalid result is reported as a single RequiredValue token on
            // ParameterValues.
            AddRule(x => x.ParameterValues, (ProductMaster entity) =>
            {
                var valid = ParameterValuesValidator.AreParametersValidAccordingToTemplate(template, entity.ParameterValues, dataLanguageId);

                if (!valid)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }

                return null;
            });
        }

        private void AddExtraIngredientsRules()
        {
            AddRule(
                x => x.ExtraIngredientValues,
                entity =>
                {
                    // These checks read SubscriptionEntity, not the lambda's entity, and when it
                    // is null all of them are skipped and the rule passes. Under the nutrient
                    // floater action, any nutrient row without a Value fails.
                    if (SubscriptionEntity != null && SubscriptionEntity.ExtraIngredientActionName == BestmixExtraIngredientAction.AddAsPartViaNutrientValueFloaterOrHighestAmountMaterialIsAdjusted.Name)
                    {
                        if (SubscriptionEntity.ExtraIngredientValues.Any(x => x.IsNutrient && !x.Value.HasValue))
                        {
                            return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                        }
                    }

                    // Under the selected-ingredient action, a row that names an ingredient to
                    // replace must carry a Value.
                    if (SubscriptionEntity != null && SubscriptionEntity.ExtraIngredientActionName == BestmixExtraIngredientAction.AddAsPartSelectedIngredientIsAdjusted.Name)
                    {
                        if (SubscriptionEntity.ExtraIngredientValues.Any(x => x.IngredientToReplaceId.HasValue && !x.Value.HasValue))
                        {
                            return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                        }
                    }

                    // Under the same action, a row with a Value but no ingredient to replace also
                    // fails, so each row ends up with both or neither.
                    if (SubscriptionEntity != null && SubscriptionEntity.ExtraIngredientActionName == BestmixExtraIngredientAction.AddAsPartSelectedIngredientIsAdjusted.Name)
                    {
                        if (SubscriptionEntity.ExtraIngredientValues.Any(x => !x.IngredientToReplaceId.HasValue && x.Value.HasValue))
                        {
                            return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                        }
                    }

                    return null;
                });
        }
    }
}
