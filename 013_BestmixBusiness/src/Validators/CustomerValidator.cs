/*
 * Registers every validation rule for a customer in the constructor: the default and supplier
 * rules, maximum-length rules for animal-group parameter values, length checks on location and
 * animal-group descriptions, priority checks on livestock criteria and stage selections, and rules
 * built from the customer template. The template and data language given to the constructor are
 * captured by the rule closures, so one validator instance enforces one template's requirements.
 * The priority checks only apply once a customer is no longer new. A rule delegate either returns
 * a token describing the error or null, or returns a bool alongside a token supplied when it is
 * registered.
 */
using System.Linq.Expressions;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Validation;

using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.Blobs.CustomerTemplate;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Validators;
public class CustomerValidator : Validator<Customer>
{
    public CustomerValidator(ICanExecuteApiFunction canExecuteApiFunction, IList<ListParameter> allParameters,
        CustomerTemplate template, int? dataLanguageId) : base(canExecuteApiFunction)
    {
        AddDefaultRules(true);

        this.AddSupplierRules();

        // Parameter values of all animal groups are flattened into one list, so the length rules
        // are checked across every group but reported on the single AnimalGroupsParameterValues
        // property.
        this.AddParameterValueMaxLengthRules(x => x.AnimalGroupsParameterValues, entity => entity.AnimalGroupsParameterValues.SelectMany(x => x.ParameterValues).ToList<IHasParameterValue>(), allParameters);

        // The location and animal-group description checks are attached to the customer's own
        // Description and ExtendedDescription properties.
        AddRule(x => x.Description, ValidateLocationAndAnimalGroupDescriptionLength);
        AddRule(x => x.ExtendedDescription, ValidationLocationAndAnimalGroupExtendedDescriptionLength);
        AddRule(x => x.LivestockData.CriteriaParameterValues.ValidationPriorityRequired, ValidateCriteriaPriorityRequired);
        AddRule(x => x.LivestockData.CriteriaParameterValues.ValidationPriorityUnique, ValidateCriteriaPriorityUnique);

        // These two rules return bool, so their error token is given here rather than by the
        // delegate.
        AddRule(x => x.LivestockData.LivestockStageSelection.ValidationPriorityRequired, ValidateLivestockStagePriorityRequired, new TokenWithParameters(BestmixToken.ErrMsg_LivestockStageMissingPriorities));
        AddRule(x => x.LivestockData.LivestockStageSelection.ValidationPriorityUnique, ValidateLivestockStagePriorityUnique, new TokenWithParameters(BestmixToken.ErrMsg_LivestockStagePrioritiesNotUnique));

        AddRequiredByTemplateRules(template);
        AddRequiredParameterByTemplateRule(template, dataLanguageId);
    }

    /// <summary>
    /// Turns each template field marked as user-mandatory into a required rule on the matching
    /// customer property.
    /// </summary>
    private void AddRequiredByTemplateRules(CustomerTemplate template)
    {
        // Maps a foreign object property name to the name of its id property; Single throws if one
        // property carries more than one ForeignKeyId attribute, and ToDictionary throws if two
        // properties name the same foreign object.
        var foreignKeyProperties = typeof(Customer)
            .GetPropertiesWithAttribute<ForeignKeyIdAttribute>()
            .ToDictionary(x => x.Value.Single().ForeignObjectPropertyName, x => x.Key);

        foreach (var property in template.TemplateSettings.IntermediateScreenSettings.Where(x => x.IsUserMandatory))
        {
            var fieldKey = CustomerFormFieldKey.GetByName(property.PropertyName);
            // Template properties without a matching form field key are ignored rather than
            // failing construction.
            if (fieldKey is null)
                continue;

            var name = fieldKey.RepresentsProperty.PropertyName;
            // When the field represents a foreign object, the required rule goes on its id
            // property instead of the object property.
            if (foreignKeyProperties.TryGetValue(name, out var foreignKeyProperty))
                name = foreignKeyProperty;

            AddRequiredRule(name);
        }
    }

    private void AddRequiredParameterByTemplateRule(CustomerTemplate template, int? dataLanguageId)
    {
        AddRule(x => x.ParameterValues, entity =>
        {
            if (!AreRequiredParametersFilled(template, entity.ParameterValues, dataLanguageId))
                return new TokenWithParameters(NorrorelTranslateToken.RequiredValue);

            return null;
        });
    }

    /// <summary>
    /// Checks only parameters the template marks as required and that are not blocked by security,
    /// and returns false at the first one that is unfilled.
    /// </summary>
    private bool AreRequiredParametersFilled(CustomerTemplate template, ParameterValueCollection parameterValues, int? dataLanguageId)
    {
        // ToDictionary throws if the template lists the same ParameterId twice.
        var templateParameterValuesById = template.ParameterValuesCustomerExtended.ToDictionary(p => p.ParameterId);

        foreach (var parameterValue in parameterValues.Where(x => !x.Parameter.BlockedBySecurity))
        {
            var templateParameterValue = templateParameterValuesById.GetValueForKey(parameterValue.ParameterId);
            if (templateParameterValue is null || !templateParameterValue.Required)
                continue;

            if (parameterValue.PersistedValue == null)
                return false;

            // For multi-language text a persisted value is not enough: the entry for the data
            // language must also have non-empty text, so text filled only in another language
            // fails.
            if (parameterValue.Value is MultiLanguageText multiLanguageText)
            {
                if (string.IsNullOrEmpty(multiLanguageText.FirstOrDefault(t => t.LanguageId == dataLanguageId)?.Text))
                    return false;
            }
        }

        return true;
    }

    private TokenWithParameters? ValidateCriteriaPriorityRequired(Customer entity)
    {
        if (entity.IsNotNew)
        {
            if (!(entity.LivestockData.CriteriaParameterValues.All(s => s.Priority.HasValue)))
            {
                return new TokenWithParameters(BestmixToken.ErrMsg_CustomerLiveStockCriteriaMissingPriority);
            }
        }

        return null;
    }

    private TokenWithParameters? ValidateCriteriaPriorityUnique(Customer entity)
    {
        if (entity.IsNotNew)
        {
            // Uniqueness is checked per livestock stage, so two stages may reuse the same
            // priority; for example, priorities 1, 2, 2 within one stage give two distinct values
            // against three entries and fail. Missing priorities are left to the required rule.
            var groups = entity.LivestockData.CriteriaParameterValues.GroupBy(x => x.LivestockStageId);

            foreach (var group in groups)
            {
                var priorities = group.Where(x => x.Priority != null).Select(x => x.Priority).ToList();
                if (priorities.Distinct().Count() != priorities.Count)
                    return new TokenWithParameters(BestmixToken.ErrMsg_LivestockCriteriaPrioritiesNotUnique);
            }
        }

        return null;
    }

    private bool ValidateLivestockStagePriorityRequired(Customer entity)
    {
        if (!entity.IsNew)
            return entity.LivestockData.LivestockStageSelection.All(s => s.Priority.HasValue);

        return true;
    }

    private bool ValidateLivestockStagePriorityUnique(Customer entity)
    {
        if (entity.IsNew) return true;

        List<LivestockStageSelectionValue> list = entity.LivestockData.LivestockStageSelection.Where(v => v.Priority.HasValue).ToList();
        // Priorities are compared across all stage selections together; GroupBy gives one group
        // per distinct priority, so any duplicate makes the group count smaller than the list
        // count.
        return list.Count == list.GroupBy(v => v.Priority).Count();
    }

    private TokenWithParameters? ValidateLocationAndAnimalGroupDescriptionLength(Customer entity)
    {
        // The limit comes from the metadata of Customer.Description and is applied to every
        // language text of each location and animal group; missing metadata or a limit of 0
        // disables the check, and null texts never count as too long.
        var maxLengthDescription = NorrorelMetaModel.GetClassInfo(typeof(Customer))?.GetFieldInfo(nameof(Customer.Description))?.MaxLength ?? 0;
        if (maxLengthDescription == 0)
        {
            return null;
        }
        
        foreach (var location in entity.Locations)
        {
            if (location.Description != null && location.Description.Any(x => x.Text?.Length > maxLengthDescription))
            {
                return new TokenWithParameters(NorrorelTranslateToken.MaxLengthExceeded);
            }
        }

        foreach (var animalGroup in entity.AnimalGroups)
        {
            if (animalGroup.Description != null && animalGroup.Description.Any(x => x.Text?.Length > maxLengthDescription))
            {
                return new TokenWithParameters(NorrorelTranslateToken.MaxLengthExceeded);
            }
        }

        return null;
    }

    private TokenWithParameters? ValidationLocationAndAnimalGroupExtendedDescriptionLength(Customer entity)
    {
        // Mirrors the description check, using the maximum length declared for
        // Customer.ExtendedDescription and returning at the first text that exceeds it.
        var maxLengthExtendedDescription = NorrorelMetaModel.GetClassInfo(typeof(Customer))?.GetFieldInfo(nameof(Customer.ExtendedDescription))?.MaxLength ?? 0;
        if (maxLengthExtendedDescription == 0)
        {
            return null;
        }

        foreach (var location in entity.Locations)
        {
            if (location.ExtendedDescription != null && location.ExtendedDescription.Any(x => x.Text?.Length > maxLengthExtendedDescription))
            {
                return new TokenWithParameters(NorrorelTranslateToken.MaxLengthExceeded);
            }
        }

        foreach (var animalGroup in entity.AnimalGroups)
        {
            if (animalGroup.ExtendedDescription != null && animalGroup.ExtendedDescription.Any(x => x.Text?.Length > maxLengthExtendedDescription))
            {
                return new TokenWithParameters(NorrorelTranslateToken.MaxLengthExceeded);
            }
        }
       
        return null;
    }
}
