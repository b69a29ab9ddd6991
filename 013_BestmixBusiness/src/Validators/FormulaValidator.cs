/*
 * Base validator for Formula types whose required fields depend on a FormulaTemplate and on
 * whether the user may see prices. The constructor adds default rules (with domain-key rules when
 * requested) and a rule shared by Evaporation and VisualEvaporation. It also adds a parameter
 * check against the template and a required rule for each user-mandatory intermediate-screen
 * field. Price fields become required only when hasFunctionShowPrices is true, and the pricelist
 * field goes through the virtual AddPricelistRule. Before each validation, a CustomerId of -1
 * removes the AnimalGroupCode and LocationCode rules.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Validation;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Business.Validators.Common;

namespace Bestmix.Business.Validators
{
    public abstract class FormulaValidator<TFormula> : Validator<TFormula> where TFormula : Formula, new()
    {
        protected FormulaValidator(ICanExecuteApiFunction canExecuteApiFunction, FormulaTemplate template, int? dataLanguageId, bool hasFunctionShowPrices,
            bool addDomainKeyRules) : base(canExecuteApiFunction)
        {
            AddDefaultRules(addDomainKeyRules);

            // One rule method is attached to both properties through this expression list.
            var onlyRequiredExpressions = new List<System.Linq.Expressions.Expression<System.Func<TFormula, object>>>
            {
                x => x.Evaporation,
                x => x.VisualEvaporation
            };
            AddRule(onlyRequiredExpressions, ValidateEvaporation);

            AddRequiredParameterByTemplateRule(template, dataLanguageId);

            AddRequiredByTemplateRules(template, hasFunctionShowPrices);
        }

        private TokenWithParameters ValidateEvaporation(TFormula entity)
        {
            return null;
        }

        private void AddRequiredParameterByTemplateRule(FormulaTemplate template, int? dataLanguageId)
        {
            var parDictionaryTemplate = template.ParameterSelections.ToDictionary(x => x.ParameterId);

            // The closure captures template and dataLanguageId and reports any
            // ParameterValuesValidator failure as RequiredValue on FormulaParameterValues.
            AddRule(x => x.FormulaParameterValues, (TFormula entity) =>
            {
                if(!ParameterValuesValidator.AreParametersValidAccordingToTemplate(template, ((Formula)entity).ParameterValues, dataLanguageId))
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
                return null;
            });
        }

        private void AddRequiredByTemplateRules(FormulaTemplate template, bool hasFunctionShowPrices)
        {
            // Maps each foreign object property name to its ForeignKeyIdAttribute id property, so
            // requirements land on the stored id rather than the navigation object. Single() and
            // ToDictionary throw on zero or several attributes per property, or when two ids name
            // the same object.
            var foreignKeyProperties = typeof(TFormula).GetPropertiesWithAttribute<ForeignKeyIdAttribute>().ToDictionary(x => x.Value.Single().ForeignObjectPropertyName, x => x.Key);

            foreach(var property in template.TemplateSettings.IntermediateScreenSettings.Where(x => x.IsUserMandatory))
            {
                var fieldKey = FormulaFormFieldKey.GetByName(property.PropertyName);

                // A null key is always skipped. Without the show-prices function the five price
                // fields are skipped even when marked mandatory; e.g. a mandatory Margin adds no
                // rule when hasFunctionShowPrices is false, but does when it is true.
                if(fieldKey != null && (hasFunctionShowPrices
                    || (fieldKey != FormulaFormFieldKey.Pricelist
                        && fieldKey != FormulaFormFieldKey.ConcPricelist
                        && fieldKey != FormulaFormFieldKey.ProductionCost
                        && fieldKey != FormulaFormFieldKey.Margin
                        && fieldKey != FormulaFormFieldKey.AddedCost)))
                {
                    var propertyName = fieldKey.RepresentsProperty.PropertyName;

                    string foreignKeyPropertyName;
                    if(foreignKeyProperties.TryGetValue(propertyName, out foreignKeyPropertyName))
                    {
                        propertyName = foreignKeyPropertyName;
                    }

                    // Reached when no attribute mapping renamed the template navigation property;
                    // the requirement then falls on TemplateId.
                    if(propertyName == nameof(Formula.FormulaTemplate))
                    {
                        propertyName = nameof(Formula.TemplateId);
                    }

                    // This test runs after the foreign-key mapping, so it compares the mapped id
                    // name.
                    if(propertyName == nameof(Formula.FormulaIngredientPricelistId))
                    {
                        AddPricelistRule(propertyName);
                    }
                    else
                    {
                        // A mandatory reference nutrient also requires
                        // VisualReferenceNutrientValue, so both the id and its value must be
                        // filled.
                        if(propertyName == nameof(Formula.ReferenceNutrientId))
                        {
                            AddRequiredRule(nameof(Formula.VisualReferenceNutrientValue));
                        }
                        AddRequiredRule(propertyName);
                    }
                }
            }
        }

        /// <summary>
        /// The default is a plain required rule. Overrides receive the already-mapped property name
        /// and can register a different rule for the pricelist field.
        /// </summary>
        protected virtual Validator<TFormula> AddPricelistRule(string fieldName)
        {
            return AddRequiredRule(fieldName);
        }

        protected override Task OnBeforeValidate(TFormula entity)
        {
            // With CustomerId -1 the AnimalGroupCode and LocationCode requirements are dropped
            // before the base hook runs, even if the template marked them mandatory.
            if(entity.CustomerId == -1)
            {
                RemoveRules(nameof(entity.AnimalGroupCode));
                RemoveRules(nameof(entity.LocationCode));
            }

            return base.OnBeforeValidate(entity);
        }
    }
}
