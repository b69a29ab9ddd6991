/*
 * Validates customer templates by adding the default rules, then parameter value rules for three
 * parameter value collections, each checked against the same full parameter list. For each call,
 * the first expression names a collection and the second turns its entries into IHasParameterValue
 * items, so all three can share one helper.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Validation;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Validators;

/// <summary>
/// Validator for customer template domain object.
/// </summary>
public class CustomerTemplateValidator : Validator<CustomerTemplate>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CustomerTemplateValidator"/> class.
    /// </summary>
    /// <param name="canExecuteApiFunction"><see cref="ICanExecuteApiFunction"/></param>
    /// <param name="allParameters">List of all parameters.</param>
    public CustomerTemplateValidator(ICanExecuteApiFunction canExecuteApiFunction, IList<ListParameter> allParameters)
        : base(canExecuteApiFunction)
    {
        this.AddDefaultRules(true);

        // Plain parameter values already implement IHasParameterValue and are only cast into a new
        // list.
        this.AddParameterValueMaxLengthRules(
            x => x.ParameterValues,
            x => x.ParameterValues.ToList<IHasParameterValue>(),
            allParameters);

        this.AddParameterValueMaxLengthRules(
            x => x.LocationsParameterValues,
            x => x.LocationsParameterValues.ToList<IHasParameterValue>(),
            allParameters);

        // Model animal group entries wrap their value, so the inner ParameterValue of each entry
        // is projected out before the cast.
        this.AddParameterValueMaxLengthRules(
            x => x.ModelAnimalGroupsParameterValues,
            x => x.ModelAnimalGroupsParameterValues.Select(y => y.ParameterValue).ToList<IHasParameterValue>(),
            allParameters);
    }
}
