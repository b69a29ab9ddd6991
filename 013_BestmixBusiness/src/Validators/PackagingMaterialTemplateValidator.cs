/*
 * Validates PackagingMaterialTemplate entities with the framework's default rules only; no
 * type-specific checks are added.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Validation;
using Bestmix.Domain.DomainObjects.Packaging;

namespace Bestmix.Business.Validators
{
    public class PackagingMaterialTemplateValidator : Validator<PackagingMaterialTemplate>
    {
        public PackagingMaterialTemplateValidator(ICanExecuteApiFunction canExecuteApiFunction)
            : base(canExecuteApiFunction)
        {
            AddDefaultRules();
        }
    }
}
