/*
 * Validates a task definition with the base's default rules, a synchronization between UserId and
 * IsPublic, and a rule that fails when the definition reports its actions as invalid.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.Validators;

public class TaskDefinitionValidator : Validator<TaskDefinition>
{
    public TaskDefinitionValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
    {
        AddDefaultRules();
        AddSynchronization(x => x.UserId, x => x.IsPublic);
        AddRule(x => x.AreActionsValid, ValidateActions);
    }
    
    private TokenWithParameters ValidateActions(TaskDefinition taskDefinition)
    {
        // AreActionsValid is read as already computed, and this rule only maps false to a
        // RequiredValue error on that field.
        if (!taskDefinition.AreActionsValid)
            return new(NorrorelTranslateToken.RequiredValue); 
        return null;
    }
}
