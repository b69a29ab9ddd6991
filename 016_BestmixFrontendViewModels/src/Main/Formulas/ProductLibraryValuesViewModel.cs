/*
 * Product variant of the formula library values view model; it only forwards the settings key and
 * origin to the base class and reuses the base view.
 */
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.DomainObjects.Formulas;
using ViewModelOrigin = Bestmix.Frontend.ViewModels.Common.LibraryValuesViewModel.ViewModelOrigin;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

[UseViewFrom(typeof(FormulaLibraryValuesViewModel<>))]
public class ProductLibraryValuesViewModel : FormulaLibraryValuesViewModel<Product>
{
	public ProductLibraryValuesViewModel(Norrorel.Framework.NorrorelEnums.NorrorelUserSettingKey userSettingKey, ViewModelOrigin viewModelOrigin) : base(userSettingKey, viewModelOrigin)
	{
	}
}
