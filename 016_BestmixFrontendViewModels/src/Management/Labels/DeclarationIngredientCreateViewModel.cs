/*
 * Reuses the edit view model to create a declaration ingredient, tying it at construction to a
 * parent declaration set editor and that editor's entity.
 */
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.ViewModels;

namespace Bestmix.Frontend.ViewModels.Management.Labels;

[UseViewFrom(typeof(DeclarationIngredientCreateViewModel))]
public class DeclarationIngredientCreateViewModel
   : DeclarationIngredientEditViewModel
{
   public DeclarationIngredientCreateViewModel(DeclarationSetEditViewModel parentViewModel) : base(parentViewModel)
   {
      ParentViewModel = parentViewModel;
      // This reads ParentViewModel, so it must come after the assignment above.
      ParentEntity    = ParentViewModel.Entity;
   }
}
