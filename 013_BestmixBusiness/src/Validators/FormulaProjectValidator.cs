/*
 * Base validator for FormulaProject types whose required fields come from a
 * FormulaProjectTemplate, so the template must be known when the validator is built. The
 * constructor adds default rules, then a rule checking the project's parameter values against the
 * template. It then adds a required rule for each intermediate-screen setting the template marks
 * as user-mandatory. Before each validation, a CustomerId of -1 removes the rules on
 * AnimalGroupCode and LocationCode.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Validation;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Business.Validators.Common;

namespace Bestmix.Business.Validators
{
    public abstract class FormulaProjectValidator<TFormulaProject> : Validator<TFormulaProject> where TFormulaProject : FormulaProject, new()
    {
        protected FormulaProjectValidator(ICanExecuteApiFunction canExecuteApiFunction, FormulaProjectTemplate template, int? dataLanguageId) : base(
            canExecuteApiFunction)
        {
            AddDefaultRules();

            AddRequiredParameterByTemplateRule(template, dataLanguageId);

            AddRequiredByTemplateRules(template);
        }

        private void AddRequiredParameterByTemplateRule(FormulaProjectTemplate template, int? dataLanguageId)
        {
            var parDictionaryTemplate = template.ParameterSelections.ToDictionary(x => x.ParameterId);

            // The closure captures template and dataLanguageId. The rule is keyed on
            // FormulaParameterValues but passes ParameterValues to ParameterValuesValidator, and
            // reports any failure as RequiredValue.
            AddRule(x => ((FormulaProject)x).FormulaParameterValues, entity =>
            {
                if(!ParameterValuesValidator.AreParametersValidAccordingToTemplate(template, ((FormulaProject)entity).ParameterValues, dataLanguageId))
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
                return null;
            });
        }

        private void AddRequiredByTemplateRules(FormulaProjectTemplate template)
        {
            // Maps each foreign object property name to the id property whose
            // ForeignKeyIdAttribute names it. Single() requires exactly one such attribute per
            // property, and ToDictionary throws if two id properties name the same object
            // property.
            var foreignKeyProperties = typeof(TFormulaProject).GetPropertiesWithAttribute<ForeignKeyIdAttribute>().ToDictionary(x => x.Value.Single().ForeignObjectPropertyName, x => x.Key);

            foreach(var property in template.TemplateSettings.IntermediateScreenSettings.Where(x => x.IsUserMandatory))
            {
                var fieldKey = FormulaProjectFormFieldKey.GetByName(property.PropertyName);

                // Settings whose PropertyName is not a known FormulaProjectFormFieldKey are
                // skipped.
                if(fieldKey != null)
                {
                    var propertyName = fieldKey.RepresentsProperty.PropertyName;

                    string foreignKeyPropertyName;
                    // Example: if the field key represents property Foo and id property FooId
                    // carries ForeignKeyIdAttribute naming Foo, the required rule goes on FooId
                    // instead of Foo.
                    if(foreignKeyProperties.TryGetValue(propertyName, out foreignKeyPropertyName))
                    {
                        propertyName = foreignKeyPropertyName;
                    }

                    // Reached when no attribute mapping renamed the template navigation property;
                    // the requirement then falls on ProjectTemplateId.
                    if(propertyName == nameof(FormulaProject.FormulaProjectTemplate))
                    {
                        propertyName = nameof(FormulaProject.ProjectTemplateId);
                    }

                    AddRequiredRule(propertyName);
                }
            }
        }

        protected override Task OnBeforeValidate(TFormulaProject entity)
        {
            if(entity.CustomerId == -1)
            {
                RemoveRules(nameof(entity.AnimalGroupCode));
                RemoveRules(nameof(entity.LocationCode));
            }

            return base.OnBeforeValidate(entity);
        }
    }
}
