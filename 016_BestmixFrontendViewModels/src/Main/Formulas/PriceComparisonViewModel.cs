/*
 * Shows a formula price comparison as a closable view rather than a dialog, and hands data and
 * grids to a PriceComparisonDataViewModel. The constructor builds the display title, loads window
 * settings for the formula type, wires CloseCommand to TryCloseAsync and restores the
 * ShowComposition choice from user data. It then attaches the data view model and selects the tab
 * view. Callers can swap the formula through SetPriceComparisonDataEntity, switch views, or toggle
 * composition display, which is saved and passed on as a filter. When the view closes, a
 * caller-supplied CloseCallback runs once.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Menu;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Domain.TranslateTokens;
using System.Windows.Input;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Frontend.ViewModels.Main.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public class PriceComparisonViewModel : ViewModelBase, IHasWindowUserSetting, IPriceComparisonViewModel
{
	public WindowUserSetting WindowUserSetting { get; }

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

	private NorrorelTranslateToken _displayToken;
	public override NorrorelTranslateToken DisplayToken => _displayToken;

	/// <summary>
	/// Set by the caller; OnDeactivated invokes it and then clears it when the view closes.
	/// </summary>
	private Action? _closeCallback;
	public Action? CloseCallback
	{
		get => _closeCallback;
		set
		{
			if (Equals(_closeCallback, value))
			{
				return;
			}

			_closeCallback = value;
			OnPropertyChanged(nameof(CloseCallback));
		}
	}

	public ICommand CloseCommand { get; }

	private bool _showComposition;

	public bool ShowComposition
	{
		get => _showComposition;
		set
		{
			if (_showComposition == value) { return; }
			_showComposition = value;
			OnPropertyChanged(nameof(ShowComposition));
		}
	}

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

	public PriceComparisonViewModel(PriceComparisonDataViewModel vm)
	{
		Formula entity = vm.Entity;

		_displayToken = NorrorelTranslateToken.FromText($"{BestmixToken.UiLabel_PriceComparison.TokenTranslatedValue} {entity.GetTypedId().DomainType.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()} - {entity.DisplayValue}");
		WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(entity is Bestmix.Domain.DomainObjects.Formulas.Ration ? UserSettingKey.Ration_PriceComparison_Dialog : UserSettingKey.Recipe_PriceComparison_Dialog, 800, 600);

		CloseCommand = CommandBuilder.CreateAsync(async _ =>
		{
			await TryCloseAsync();
		});

		string? showComposition = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_PriceComparisonShowComposition.Name);
		// When no value is stored, composition is shown; otherwise the stored JSON decides.
		ShowComposition = showComposition == null || showComposition.FromJson<bool>();

		PriceComparisonDataViewModel = vm;
		// Needs PriceComparisonDataViewModel, set just above, because SetView writes to it.
		SetView(ToggleView.TabView);
	}

	public override async Task OnInitialized()
	{
		await PriceComparisonDataViewModel.CreateButtons();
		Buttons = PriceComparisonDataViewModel.CompositionButtons;
	}

	public void RefreshPricComparisonData()
	{
		PriceComparisonDataViewModel.RefreshPriceComparison();
	}

	/// <summary>
	/// The entity is replaced first so that the refresh works on the new formula.
	/// </summary>
	public void SetPriceComparisonDataEntity(Formula formula)
	{
		PriceComparisonDataViewModel.Entity = formula;
		RefreshPricComparisonData();
	}

	/// <summary>
	/// Nothing can await an async void method. Failures from SetView or the grid refresh are
	/// therefore caught here and handed to ExceptionHandler rather than escaping.
	/// </summary>
	public async void SwitchView(ToggleView view)
	{
		try
		{
			SetView(view);
			await PriceComparisonDataViewModel.RefreshGridContext();
		}
		catch (Exception exception)
		{
			ExceptionHandler.Handle(exception);
		}
	}

	private void SetView(ToggleView view)
	{

		PriceComparisonView = view;
		PriceComparisonDataViewModel.CurrentView = view.ToString();
	}

	/// <summary>
	/// value must be text that bool.Parse accepts, such as "true" or "False"; other text makes the
	/// parse throw. The data view model's filter is updated only after ShowComposition holds the
	/// new value.
	/// </summary>
	public void ToggleShowComposition(string value)
	{
		UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_PriceComparisonShowComposition.Name, value.ToJson());
		ShowComposition = bool.Parse(value);
		PriceComparisonDataViewModel.UpdateShowCompositionFilter(ShowComposition);
	}

	public bool CanConfirm => !PriceComparisonDataViewModel.IsViewMode;

	public override async Task OnDeactivated(bool close)
	{
		if (close)
		{
			CloseCallback?.Invoke();
			// Cleared so that a later closing deactivation does not run the callback again.
			CloseCallback = null;
		}

		await base.OnDeactivated(close);
	}
}
