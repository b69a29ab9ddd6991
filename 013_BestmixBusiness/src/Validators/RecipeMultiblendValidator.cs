/*
 * Validates a recipe multiblend against its recipe project template. The constructor registers one
 * rule per checked property; each rule returns a RequiredValue token, or a token from an API call,
 * when the entity fails and null when it passes. Several list rules apply only when the template
 * enables stock or contract stock and the multiblend takes its lists from the multiblend project.
 * Template-driven rules then add required checks for the fields the template marks user-mandatory.
 * OnBeforeValidate removes the animal group and location code rules for customer id -1 before the
 * base validation runs.
 */
namespace Bestmix.Business.Validators
{
    using Norrorel.Framework.ApiInterfaces;
    using Norrorel.Framework.NorrorelEnums;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Norrorel.Framework.Extensions;
    using Norrorel.Framework.Validation;
    using Bestmix.Business.Validators.Common;
    using Bestmix.Domain;
    using Bestmix.Domain.NorrorelEnums;
    using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
    using Bestmix.Domain.ApiFunctions;
    using Bestmix.Domain.Blobs;
    using Bestmix.Domain.DomainObjects.Formulas;
    using Bestmix.Domain.DomainObjects.Multiblend;
    using Bestmix.Domain.DomainTypes;
    using Bestmix.Domain.TranslateTokens;
    using Newtonsoft.Json;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    public class RecipeMultiblendValidator : Validator<RecipeMultiblend>
    {
        public RecipeMultiblendValidator(ICanExecuteApiFunction canExecuteApiFunction, RecipeProjectTemplate template, int? dataLanguageId) : base(canExecuteApiFunction)
        {
            AddDefaultRules(true);

            // The template is captured in each closure, so every check reads the template passed
            // to this constructor.
            AddRule(x => x.StocklistId, (mb) => ValidateStocklistId(mb, template));

            AddRule(x => x.StockPricelistId, (mb) => ValidateStockPricelistId(mb, template));

            AddRule(x => x.ContractStocklistId, (mb) => ValidateContractStocklistId(mb, template));

            AddRule(x => x.ContractStockPricelistId, (mb) => ValidateContractStockPricelistId(mb, template));

            AddRule(x => x.VisualMinimumAmountForBinAllocation, ValidateMinimumAmountForBinAllocation);

            AddRule(x => x.VisualBatchWeight, (mb) => ValidateBatchWeight(mb, template));

            // Both template-driven rule sets are built here from the template's current settings,
            // so later changes to the template do not change which fields are required.
            AddRequiredParameterByTemplateRule(template, dataLanguageId);
            AddRequiredByTemplateRules(template);
            AddSynchronization(BestmixDomainType.RecipeProject);
        }

        /// <summary>
        /// StocklistId is required only when ApplyStock is exactly true (null or false skips it),
        /// the multiblend calculates with stock, and the lists source is MultiblendProject. For
        /// example, ApplyStock true and CalculateWithStock true with another lists source gives
        /// null.
        /// </summary>
        private TokenWithParameters? ValidateStocklistId(RecipeMultiblend multiblend, RecipeProjectTemplate template)
        {
            if (template.ApplyStock == true && multiblend.CalculateWithStock)
            {
                if (!multiblend.StocklistId.HasValue && multiblend.ListsSourceName == BestmixMultiblendListsSource.MultiblendProject.Name)
                {
                    return new(NorrorelTranslateToken.RequiredValue);
                }
            }
            return null;
        }

        /// <summary>
        /// Same conditions as the stocklist rule, but multi-dimension multiblends are exempt, so
        /// they never need a stock pricelist.
        /// </summary>
        private TokenWithParameters? ValidateStockPricelistId(RecipeMultiblend multiblend, RecipeProjectTemplate template)
        {
            if (template.ApplyStock == true && multiblend.CalculateWithStock && !multiblend.IsMultiDimension)
            {
                if (!multiblend.StockPricelistId.HasValue && multiblend.ListsSourceName == BestmixMultiblendListsSource.MultiblendProject.Name)
                {
                    return new(NorrorelTranslateToken.RequiredValue);
                }
            }
            return null;
        }

        /// <summary>
        /// Contract-stock counterpart of the stocklist rule, driven by ApplyContractStock and
        /// CalculateWithContractStock.
        /// </summary>
        private TokenWithParameters? ValidateContractStocklistId(RecipeMultiblend multiblend, RecipeProjectTemplate template)
        {
            if (template.ApplyContractStock == true && multiblend.CalculateWithContractStock)
            {
                if (!multiblend.ContractStocklistId.HasValue && multiblend.ListsSourceName == BestmixMultiblendListsSource.MultiblendProject.Name)
                {
                    return new(NorrorelTranslateToken.RequiredValue);
                }
            }
            return null;
        }

        /// <summary>
        /// Contract-stock counterpart of the stock pricelist rule, again exempting multi-dimension
        /// multiblends.
        /// </summary>
        private TokenWithParameters? ValidateContractStockPricelistId(RecipeMultiblend multiblend, RecipeProjectTemplate template)
        {
            if (template.ApplyContractStock == true && multiblend.CalculateWithContractStock && !multiblend.IsMultiDimension)
            {
                if (!multiblend.ContractStockPricelistId.HasValue && multiblend.ListsSourceName == BestmixMultiblendListsSource.MultiblendProject.Name)
                {
                    return new(NorrorelTranslateToken.RequiredValue);
                }
            }
            return null;
        }

        private void AddRequiredParameterByTemplateRule(FormulaProjectTemplate template, int? dataLanguageId)
        {
            var selectedParameterIndex = template.ParameterSelections.ToDictionary(x => x.ParameterId);

            // The rule is attached to FormulaParameterValues but checks entity.ParameterValues
            // against the template and data language. Any failure is reported as a single
            // RequiredValue token.
            AddRule(x => x.FormulaParameterValues, (entity) =>
            {
                if (!ParameterValuesValidator.AreParametersValidAccordingToTemplate(template, entity.ParameterValues, dataLanguageId))
                {
                    return new(NorrorelTranslateToken.RequiredValue);
                }

                return null;
            });
        }

        private void AddRequiredByTemplateRules(FormulaProjectTemplate template)
        {
            // Fields for which validation has to be done on the foreign object instead of the id (like Customer.Description instead of Customer.Id)
            var foreignObjectValidationIndex = typeof(RecipeMultiblend).GetPropertiesWithAttribute<ForeignKeyIdAttribute>()
                .ToDictionary(x => x.Value.Single().ForeignObjectPropertyName, x => x.Key);

            // Only settings whose IsUserMandatory is exactly true are used; null counts as not
            // mandatory. Property names unknown to FormulaProjectFormFieldKey are skipped.
            foreach (var field in template.TemplateSettings.IntermediateScreenSettings.Where(x => x.IsUserMandatory == true))
            {
                var formField = FormulaProjectFormFieldKey.GetByName(field.PropertyName);
                if (formField != null)
                {
                    // When the form field names a foreign object property, the rule moves to the
                    // property whose ForeignKeyId attribute points at it. For example, a field
                    // representing the foreign object is checked on that attributed property.
                    // Single throws if a property carries more than one such attribute, and
                    // ToDictionary throws if two properties name the same foreign object.
                    var fieldName = formField.RepresentsProperty.PropertyName;
                    if (foreignObjectValidationIndex.TryGetValue(fieldName, out var realFieldName))
                    {
                        fieldName = realFieldName;
                    }

                    // Template is a DomainObject
                    if (fieldName == "FormulaProjectTemplate")
                    {
                        fieldName = "ProjectTemplateId";
                    }

                    // SiteId is an Id nullable: only for multiblend projects
                    if (fieldName == "SiteId")
                    {
                        // A mandatory SiteId gets no rule at all for the batch, multi-site and
                        // multi-dimension multiblend project types. Any other template falls
                        // through to the required rule.
                        if (template is RecipeProjectTemplate rpt) 
                        {
                            if (rpt.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectBatch.Name ||
                                rpt.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectMultiSite.Name ||
                                rpt.ProjectTypeName == BestmixFormulaProjectSpecificType.MultiblendProjectMultiDimension.Name
                            )
                            {
                                continue;
                            }
                        }
                    }

                    // Nullable
                    if (fieldName == "IngredientPricelistId" || fieldName == "ForecastListId")
                    {
                        // These two lists are required only when the lists source is
                        // MultiblendProject; every other mandatory field gets an unconditional
                        // required rule.
                        AddDimensionDependingRule(fieldName);
                    }
                    else
                    {
                        AddRequiredRule(fieldName);
                    }
                }
            }
        }

        private Validator<RecipeMultiblend> AddDimensionDependingRule(string fieldName)
        {
            // The PropertyInfo is resolved once, when the rule is added, and reused on every
            // validation. GetProperty returns null when no public property has that name.
            var property = typeof(RecipeMultiblend).GetProperty(fieldName);
            return AddRule(fieldName, (x) => ValidateDimensionDependingField(x, property));
        }

        private TokenWithParameters? ValidateDimensionDependingField(RecipeMultiblend multiblend, System.Reflection.PropertyInfo? property)
        {
            // For any other lists source the field is not checked at all.
            if (multiblend.ListsSourceName != BestmixMultiblendListsSource.MultiblendProject.Name)
            {
                return null;
            }

            return ValidateRequiredField(multiblend, property);
        }

        protected override Task OnBeforeValidate(RecipeMultiblend entity)
        {
            // A customer id of -1 takes the animal group and location code rules out before the
            // base validation runs.
            if (entity.CustomerId == -1)
            {
                RemoveRules(nameof(entity.AnimalGroupCode));
                RemoveRules(nameof(entity.LocationCode));
            }

            return base.OnBeforeValidate(entity);
        }

        private async Task<TokenWithParameters?> ValidateMinimumAmountForBinAllocation(RecipeMultiblend entity)
        {
            // Without bin allocation, the minimum amount is never checked.
            if (entity.CalculateWithBinAllocation)
            {
                if (!entity.VisualMinimumAmountForBinAllocation.HasValue)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
                else
                {
                    // A present minimum is checked by the ValidateMinimumBinAllocation API
                    // function. Its JSON result is deserialized into the returned token.
                    return (await CanExecuteApiFunction.ExecuteFunction(ApiFunction.ValidateMinimumBinAllocation, entity)).Result.Json.FromJson<TokenWithParameters>();
                }
            }
            return null;
        }

        private TokenWithParameters? ValidateBatchWeight(RecipeMultiblend mb, FormulaProjectTemplate template)
        {
            // First throws if the template has no intermediate screen setting for
            // UseBatchWeightFrom.
            var setting = template.TemplateSettings.IntermediateScreenSettings.First(x => x.PropertyName == FormulaProjectFormFieldKey.UseBatchWeightFrom.Name);
            // Visibility is taken from the new-entity or edit-entity flag. Batch weight is
            // required only when the field is visible and the batch weight source is Multiblend.
            if (mb.IsNew ? setting.IsVisibleNew : setting.IsVisibleEdit)
            {
                if (!mb.VisualBatchWeight.HasValue && mb.BatchWeightSourceName == BestmixBatchWeightSource.Multiblend.Name)
                {
                    return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);
                }
            }

            return null;
        }
    }
}
