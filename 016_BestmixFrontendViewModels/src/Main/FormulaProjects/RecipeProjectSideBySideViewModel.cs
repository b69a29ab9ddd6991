using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects;

/// <summary>
///     Recipe Project Side by side viewmodel.
/// </summary>
[UseViewFrom(typeof(FormulaProjectSideBySideViewModel<,,,,>))]
public sealed class RecipeProjectSideBySideViewModel : FormulaProjectSideBySideViewModel<RecipeProject, RecipeProjectTemplate, Recipe, RecipeTemplate, ListRecipe>
{
}
