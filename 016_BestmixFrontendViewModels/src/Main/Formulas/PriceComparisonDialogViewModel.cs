/*
 * Hosts a formula price comparison as a dialog around a PriceComparisonDataViewModel that does the
 * actual work. The constructor sets the title and stored window settings from the formula,
 * attaches the data view model and selects the tab view. OnInitialized then has the data view
 * model build its buttons and exposes them here. View changes go through SetView, which keeps
 * PriceComparisonView and the data view model's CurrentView string in step. Confirming is allowed
 * only while the data view model is not in view mode.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Domain.TranslateTokens;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Frontend.ViewModels.Main.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public class PriceComparisonDialogViewModel : DialogViewModelBase, ICanConfirm
{
	private PriceComparisonDataViewModel _priceComparisonDataViewModel;

	public PriceComparisonDataViewModel PriceComparisonDataViewModel
	{
		get => _priceComparisonDataViewModel;
		set
		{
			if (Equals(_priceComparisonDataViewModel, value))
			{
				return;
			}

			_priceComparisonDataViewModel = value;
			// CanConfirm reads this view model, so its change is raised along with the property
			// itself.
			OnPropertyChanged(nameof(CanConfirm));
			OnPropertyChanged(nameof(PriceComparisonDataViewModel));
		}
	}

	private ToggleView _priceComparisonView;

	public ToggleView PriceComparisonView
	{
		get => _priceComparisonView;
		set
		{
			if (_priceComparisonView == value) { return; }

			_priceComparisonView = value;
			OnPropertyChanged(nameof(PriceComparisonView));
		}
	}

	public override NorrorelImage Image => BestmixImage.PriceComparison;

	private NorrorelMenuItemCollection _buttons;

	public NorrorelMenuItemCollection Buttons
	{
		get => _buttons;
		set
		{
			if (Equals(_buttons, value))
			{
				return;
			}

			_buttons = value;
			OnPropertyChanged(nameof(Buttons));
		}
	}

	public PriceComparisonDialogViewModel(PriceComparisonDataViewModel vm)
	{
		Formula entity = vm.Entity;

		UseModernStyle = false;
		DialogTitle = NorrorelTranslateToken.FromText($"{BestmixToken.UiLabel_PriceComparison.TokenTranslatedValue} {entity.GetTypedId().DomainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()} - {entity.DisplayValue}");
		// Rations and other formulas keep separate window settings, and 800 and 600 are passed as
		// the starting values when none exist yet.
		WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(entity is Bestmix.Domain.DomainObjects.Formulas.Ration ? UserSettingKey.Ration_PriceComparison_Dialog : UserSettingKey.Recipe_PriceComparison_Dialog, 800, 600);

		// Must come before SetView, which writes CurrentView on this view model.
		PriceComparisonDataViewModel = vm;
		SetView(ToggleView.TabView);
	}

	public override async Task OnInitialized()
	{
		// Buttons are read only after CreateButtons finishes, so the bound collection is the one
		// it built.
		await PriceComparisonDataViewModel.CreateButtons();
		Buttons = PriceComparisonDataViewModel.CompositionButtons;
	}

	public void SwitchView(ToggleView view)
	{
		SetView(view);
	}

	private void SetView(ToggleView view)
	{
		PriceComparisonView = view;
		// Stored as the enum member name, so ToggleView.TabView becomes "TabView".
		PriceComparisonDataViewModel.CurrentView = view.ToString();
	}

	public override bool CanConfirm => !PriceComparisonDataViewModel.IsViewMode;
}
