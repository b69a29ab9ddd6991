/*
 * Declares the coefficients edit part of an ingredient editor, which exposes its ingredient
 * through IHasEntity and is initialized asynchronously from it.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients;

public interface IIngredientCoefficientsViewModel : IEditViewModelPart, IHasEntity<Ingredient>
{
    Task Initialize(Ingredient entity);
}
