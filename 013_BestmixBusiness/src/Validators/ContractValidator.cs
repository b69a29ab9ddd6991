/*
 * Validates contracts with default rules and visual-field synchronization, plus, when a template
 * is given, required rules for the template's user-mandatory intermediate screen fields. Each such
 * field name is resolved in three steps: form field key, then the property it represents, then the
 * foreign key field name if it is one, and finally the property the UI binds to.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.Validation;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums.FormFieldKeys;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using System.Linq;

namespace Bestmix.Business.Validators;

/// <summary>
/// Validator for <see cref="Contract"/> domain object.
/// </summary>
public sealed class ContractValidator : Validator<Contract>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ContractValidator"/> class.
    /// </summary>
    /// <param name="canExecuteApiFunction"><see cref="ICanExecuteApiFunction"/></param>
    /// <param name="template"><see cref="ContractTemplate"/></param>
    public ContractValidator(
        ICanExecuteApiFunction canExecuteApiFunction,
        ContractTemplate template)
        : this(canExecuteApiFunction)
    {
        // The chained constructor runs first, so default rules and synchronization are added
        // before these template rules.
        this.AddRequiredByTemplateRules(template);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ContractValidator"/> class.
    /// </summary>
    /// <param name="canExecuteApiFunction"><see cref="ICanExecuteApiFunction"/></param>
    public ContractValidator(
        ICanExecuteApiFunction canExecuteApiFunction)
        : base(canExecuteApiFunction)
    {
        this.AddDefaultRules(true);
        this.AddSynchronizationForVisualFields();
    }

    private void AddRequiredByTemplateRules(ContractTemplate template)
    {
        // Only fields marked "IsUserMandatory" are enforced here.
        var intermediateScreenSettings = template.TemplateSettings.IntermediateScreenSettings.Where(x => x.IsUserMandatory).ToList();
        // Maps the name of each regular or variable foreign-key navigation property to its key
        // field. ToDictionary throws if two foreign keys share a property name.
        var fkByFormFieldName = NorrorelMetaModel.GetClassInfo(BestmixDomainType.Contract)
            .GetRegularForeignKeys()
            .Concat(NorrorelMetaModel.GetClassInfo(BestmixDomainType.Contract).GetVariableForeignKeys())
            .ToDictionary(fk => fk.ForeignObjectPropertyName, fk => fk.FieldName);

        foreach (var state in intermediateScreenSettings)
        {
            var formFieldKey = ContractFormFieldKey.GetByName(state.PropertyName);
            // Setting names with no matching contract form field key get no rule.
            if (formFieldKey is null)
            {
                continue;
            }

            var representedPropertyName = formFieldKey.RepresentsProperty.PropertyName;
            // A navigation property is swapped for its key field, so the rule checks the stored id
            // and not the object.
            if (fkByFormFieldName.TryGetValue(representedPropertyName, out var realDbFieldName))
            {
                representedPropertyName = realDbFieldName;
            }

            // Example: a setting whose key represents ValidFrom, which is not in the foreign-key
            // map, becomes a required rule on ValidFromLocal.
            var boundPropertyName = MapRepresentedPropertyNameToBoundPropertyName(representedPropertyName);
            this.AddRequiredRule(boundPropertyName);
        }
    }

    private static string MapRepresentedPropertyNameToBoundPropertyName(string representedPropertyName)
    {
        // Only the two date properties are redirected to their local-time counterparts. Every
        // other name passes through unchanged.
        return representedPropertyName switch
        {
            nameof(Contract.ValidFrom) => nameof(Contract.ValidFromLocal),
            nameof(Contract.ValidTill) => nameof(Contract.ValidTillLocal),
            _ => representedPropertyName
        };
    }
}
