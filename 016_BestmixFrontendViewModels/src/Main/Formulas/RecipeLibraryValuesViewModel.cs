/*
 * Binds the generic formula library values view model to Recipe and reuses its view; the
 * constructor only forwards the user setting key and the origin to the base.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.DomainObjects.Formulas;
using ViewModelOrigin = Bestmix.Frontend.ViewModels.Common.LibraryValuesViewModel.ViewModelOrigin;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

[UseViewFrom(typeof(FormulaLibraryValuesViewModel<>))]
public class RecipeLibraryValuesViewModel : FormulaLibraryValuesViewModel<Recipe>
{
    public RecipeLibraryValuesViewModel(NorrorelUserSettingKey userSettingKey, ViewModelOrigin viewModelOrigin) : base(userSettingKey, viewModelOrigin)
    {
    }
}
