using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Ingredients
{
	/// <summary>
	/// Declaration part of the ingredient edit screen.
	/// </summary>
	public interface IIngredientDeclarationViewModel : IEditViewModelPart, IHasEntity<Ingredient>
	{
		IngredientDeclarationViewModelHelper ViewModelHelper { get; }
		bool ShowSaveDeclarationButton { get; }

		/// <summary>
		/// Before closing we need to save the current Declaration, as a controlcollection is sometimes initialized before first saved.
		/// Also when requested the user can -modify- to save the current Declaration
		/// </summary>
		/// <param name="beforeClose"></param>
		Task SaveDeclaration(bool beforeClose);
	}
}
