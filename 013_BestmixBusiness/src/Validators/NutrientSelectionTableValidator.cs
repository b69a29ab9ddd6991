/*
 * Applies the default rules to NutrientSelectionTable entities and registers UserId and IsPrivate
 * as a synchronization pair; nothing else is checked.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Validators
{
    public class NutrientSelectionTableValidator : Validator<NutrientSelectionTable>
    {
        public NutrientSelectionTableValidator(ICanExecuteApiFunction canExecuteApiFunction)
            : base(canExecuteApiFunction)
        {
            AddDefaultRules();

            AddSynchronization(x => x.UserId, x => x.IsPrivate);
        }
    }
}
