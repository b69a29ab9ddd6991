/*
 * Validates LotPackaging with the default rules plus one synchronization registered between Size
 * and VisualSize; no custom checks are added.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Validators
{
    public class LotPackagingValidator : Validator<LotPackaging>
    {
        public LotPackagingValidator(ICanExecuteApiFunction canExecuteApiFunction) : base(canExecuteApiFunction)
        {
            AddDefaultRules(true);

            AddSynchronization(x => x.Size, x => x.VisualSize);
        }
    }
}
