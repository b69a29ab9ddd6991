/*
 * Checks a task definition action whose required fields depend on its TypeName. The ExternalLink
 * type needs only an external link, while any other non-empty type needs an item name and a
 * configuration id. Each rule returns null when the field is acceptable or a RequiredValue token
 * when it is missing. The three rules therefore split actions into two exclusive cases keyed on
 * the same type comparison.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Validation;
using Bestmix.Business.Validators;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Validators;

public class TaskDefinitionActionValidator : Validator<TaskDefinitionAction>
{
    public TaskDefinitionActionValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
    {
        AddRequiredRule(x => x.TypeName);
        AddRule(x => x.ItemName, ValidateItemName);
        AddRule(x => x.ConfigurationId, ValidateConfiguration);
        AddRule(x => x.ExternalLink, ValidateExternalLink);
    }
    
     private TokenWithParameters ValidateItemName(TaskDefinitionAction taskDefinitionAction)
    {
        // ExternalLink actions carry no item, so the item name is not checked for them.
        if (taskDefinitionAction.TypeName == TaskDefinitionType.ExternalLink.Name)
            return null;
        
        // An empty TypeName is left to the required rule on TypeName, so only a set type demands
        // an item name.
        if (!string.IsNullOrEmpty(taskDefinitionAction.TypeName) && string.IsNullOrEmpty(taskDefinitionAction.ItemName))
            return new(NorrorelTranslateToken.RequiredValue);
        return null;
    }

    private TokenWithParameters ValidateConfiguration(TaskDefinitionAction taskDefinitionAction)
    {
        if (taskDefinitionAction.TypeName == TaskDefinitionType.ExternalLink.Name)
            return null;
        
        // As with the item name, the configuration is required only for a non-empty, non-link
        // type, and the nullable ConfigurationId must hold a value.
        if (!string.IsNullOrEmpty(taskDefinitionAction.TypeName))
            if (!taskDefinitionAction.ConfigurationId.HasValue)
                return new(NorrorelTranslateToken.RequiredValue);
        return null;
    }

    private TokenWithParameters ValidateExternalLink(TaskDefinitionAction taskDefinitionAction)
    {
        // This is the inverse of the other two rules: only ExternalLink actions need a link.
        // IsNullOrEmpty lets a string of spaces count as present.
        if (taskDefinitionAction.TypeName != TaskDefinitionType.ExternalLink.Name)
            return null;
        
        if (string.IsNullOrEmpty(taskDefinitionAction.ExternalLink))
            return new(NorrorelTranslateToken.RequiredValue);
        return null;
    }
}
