using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateProducts;

/// <summary>
/// Minimaal vereiste eigenschappen en bewerkingen om postprocessing werkzaamheden te kunnen uitvoeren.
/// </summary>
public interface IPostProcessRecipeBase
{
    /// <summary>
    /// Het recept op basis waarvan de nieuwe productie wordt uitgevoerd.
    /// </summary>
    RecipeBase Entity { get; }
}
