/*
 * Validates recipe projects with the formula project rules for the given template and data
 * language, and registers RecipeMultiblend for synchronization.
 */
namespace Bestmix.Business.Validators
{
    using Norrorel.Framework.ApiInterfaces;
    using Bestmix.Domain;
    using Bestmix.Domain.DomainObjects.Formulas;
    using Bestmix.Domain.DomainTypes;

    public class RecipeProjectValidator : FormulaProjectValidator<RecipeProject>
    {
        public RecipeProjectValidator(ICanExecuteApiFunction canExecuteApiFunction, FormulaProjectTemplate template, int? dataLanguageId) : base(canExecuteApiFunction, template, dataLanguageId)
        {
            AddSynchronization(BestmixDomainType.RecipeMultiblend);
        }
    }
}
