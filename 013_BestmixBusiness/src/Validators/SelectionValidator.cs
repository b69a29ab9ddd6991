/*
 * Validates a selection with the default rules, a synchronization between UserId and IsPublic, and
 * a rule on DomainType.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Validators;

public class SelectionValidator : Validator<Selection>
{
    public SelectionValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
    {
        AddDefaultRules();
        AddSynchronization(x => x.UserId, x => x.IsPublic);
        // A selection fails when its domain type name differs from the domain type name of its
        // Selections.
        AddRule(x => x.DomainType, x => x.DomainTypeName == x.Selections.DomainTypeName, new TokenWithParameters(BestmixToken.ErrMsg_InvalidSelectionOfSelections));
    }
}
