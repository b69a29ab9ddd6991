using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Validation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Business.Validators.Common;
using Bestmix.Business.Helpers;
using System.Linq;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;

namespace Bestmix.Business.Validators
{
    /// <summary>
    /// Validator for the <see cref="Ingredient"/> domain object
    /// </summary>
    public class IngredientValidator : Validator<Ingredient>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IngredientValidator"/> class
        /// </summary>
        /// <param name="canExecuteApiFunction"><see cref="ICanExecuteApiFunction"/> for Validation</param>
        /// <param name="template">The Ingredient Template</param>
        /// <param name="nameSystemHelper">The Name System Unicity Helper</param>
        /// <param name="dataLanguageId">Selected DataLanguageId</param>
        public IngredientValidator(ICanExecuteApiFunction canExecuteApiFunction, IngredientTemplate template, NameSystemUnicityHelper nameSystemHelper, int? dataLanguageId)
            : base(canExecuteApiFunction)
        {
            // The template rules are built from the given template. Validate each ingredient with
            // the template it is saved against.
            this.AddDefaultRules();
            this.AddRequiredByTemplateRules(template);
            this.AddRequiredParameterByTemplateRule(template, dataLanguageId);
            this.AddNameSystemsUnicityRule(nameSystemHelper);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IngredientValidator"/> class
        /// </summary>
        /// <param name="canExecuteApiFunction"><see cref="ICanExecuteApiFunction"/> for Validation</param>
        public IngredientValidator(ICanExecuteApiFunction canExecuteApiFunction)
           : base(canExecuteApiFunction)
        {
            // Without a template only the default rules apply. The template and code rules can
            // still be added through the public methods.
            this.AddDefaultRules();
        }

        /// <summary>
        /// Adds a rule that reports an error token when the Name System code is conflicting
        /// </summary>
        /// <param name="nameSystemHelper">The Ingredient Unicity Helper</param>
        /// <returns>Self</returns>
        public IngredientValidator AddNameSystemsUnicityRule(NameSystemUnicityHelper nameSystemHelper)
        {
            this.AddRule(x => x.Code, (entity) =>
            {
                // Only ingredients with CustomerId -1 are checked for conflicting codes. Any other
                // value passes this rule.
                if (entity.CustomerId != -1)
                {
                    return null;
                }

                // The ingredient's own Id is passed so that its stored record is not counted
                // against it.
                var conflictingCodes = nameSystemHelper.GetConflictingNameSystemCodes(entity.Code, entity.Id);
                if (conflictingCodes.IsNotNullOrEmpty())
                {
                    // The conflicting codes go into the token so the message can list them.
                    return nameSystemHelper.GetParametrizedErrorToken(entity.Code, false, conflictingCodes);
                }

                return null;
            });

            // Returns the validator so further calls can be chained.
            return this;
        }

        /// <summary>
        /// Adds a 'Required' rule for all Properties based on the Stamm component Template
        /// </summary>
        /// <param name="template">The Stamm component Template instance</param>
        public void AddRequiredByTemplateRules(IngredientTemplate template)
        {
            // Maps each foreign object property name to its id property, so a mandatory reference
            // is checked on the stored id. Single throws if a property has more than one such
            // attribute. ToDictionary throws if two ids name the same foreign object.
            var propertyMappingTable = typeof(Ingredient)
               .GetPropertiesWithAttribute<ForeignKeyIdAttribute>()
               .ToDictionary(x => x.Value.Single().ForeignObjectPropertyName, x => x.Key);
            var mandatoryFormFields = template.TemplateSettings.IntermediateScreenSettings.Where(x => x.IsUserMandatory);
            foreach (var mandatoryFormField in mandatoryFormFields)
            {
                // Template settings name fields by string. A name with no matching form field key
                // adds no rule.
                NorrorelFormFieldKey formFieldKey = Bestmix.Domain.NorrorelEnums.FormFieldKeys.IngredientFormFieldKey.GetByName(mandatoryFormField.PropertyName);
                if ((object)formFieldKey != null)
                {
                    string propertyName = formFieldKey.RepresentsProperty.PropertyName;
                    string foreignObjectIdPropertyName;
                    if (propertyMappingTable.TryGetValue(propertyName, out foreignObjectIdPropertyName))
                    {
                        propertyName = foreignObjectIdPropertyName;
                    }
                    // The required check for the validity dates is placed on their local variants
                    // instead.
                    if (propertyName == nameof(Ingredient.ValidFrom))
                    {
                        propertyName = nameof(Ingredient.ValidFromLocal);
                    }
                    if (propertyName == nameof(Ingredient.ValidTill))
                    {
                        propertyName = nameof(Ingredient.ValidTillLocal);
                    }
                    this.AddRequiredRule(propertyName);
                }
            }
        }

        /// <summary>
        /// Adds a rule for parameters to test if they match the template`s settings
        /// </summary>
        /// <param name="template">The ingredient template</param>
        /// <param name="dataLanguageId">The data language of the save command</param>
        public void AddRequiredParameterByTemplateRule(IngredientTemplate template, int? dataLanguageId)
        {
            var parameterSelectionValueMappings = template.ParameterSelections.ToDictionary(x => x.ParameterId);
            this.AddRule(x => x.ParameterValues, (entity) =>
            {
                // A single RequiredValue token is reported on ParameterValues, whichever parameter
                // fails. The data language of the save is passed on to the check.
                if (!ParameterValuesValidator.AreParametersValidAccordingToTemplate(template, entity.ParameterValues, dataLanguageId))
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }

                return null;
            });
        }
    }
}
