/*
 * Shows an allergen control window for a recipe, with a material view and an allergen view that
 * the user switches between through one flag. The constructor sets the entity, the starting view
 * and a window setting kept per domain type. Initialize must run next: it runs the shared
 * FormulaCalculateAllergenControl function, reads its JSON result as a list of contributions, and
 * builds both child view models from that list. InvalidateAllergenControl uses those children,
 * recalculating and pushing the new list into both. The close callback runs once, when the window
 * is deactivated for closing.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.AllergenControl
{
	public sealed class FormulaAllergenControlViewModel : ViewModelBase, IHasWindowUserSetting, IFormulaAllergenControlViewModel
	{
		/// <summary>
		/// The number of decimals is passed unchanged to both child view models.
		/// </summary>
		private readonly int _compositionDecimals;
		private System.Action _closeAction;
		private RecipeBase _entity;
		private FormulaAllergenControlConsCompMaterialViewModel _consCompMaterialViewModel;
		private FormulaAllergenControlConsCompAllergenViewModel _consCompAllergenViewModel;
		private bool _isMaterialView;

		public RecipeBase Entity
		{
			get => _entity;
			private set
			{
				if (Equals(_entity, value)) return;
				_entity = value;
				// DisplayToken contains the entity's display value, so it is raised whenever the
				// entity changes.
				OnPropertyChanged(nameof(DisplayToken));
				OnPropertyChanged(nameof(Entity));
			}
		}

		public FormulaAllergenControlConsCompMaterialViewModel ConsCompMaterialViewModel
		{
			get => _consCompMaterialViewModel;
			private set
			{
				if (Equals(_consCompMaterialViewModel, value)) return;
				_consCompMaterialViewModel = value;
				OnPropertyChanged(nameof(ConsCompMaterialViewModel));
			}
		}

		public FormulaAllergenControlConsCompAllergenViewModel ConsCompAllergenViewModel
		{
			get => _consCompAllergenViewModel;
			private set
			{
				if (Equals(_consCompAllergenViewModel, value)) return;
				_consCompAllergenViewModel = value;
				OnPropertyChanged(nameof(ConsCompAllergenViewModel));
			}
		}

		/// <summary>
		/// The title combines the translated type name of the entity, in lower case with UI
		/// capitalization rules, with the entity's display value. It relies on Entity having been
		/// set, which the constructor does.
		/// </summary>
		public override NorrorelTranslateToken DisplayToken =>
			BestmixToken.UiLabel_AllergenControl.WithParams(Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue
				?.ToLowerWithUiLanguageCapitalization(),
				Entity.DisplayValue);

		public override NorrorelImage Image => BestmixImage.AllergenControl;
		public WindowUserSetting WindowUserSetting { get; }

		public bool IsMaterialView
		{
			get => _isMaterialView;
			set
			{
				if (_isMaterialView == value) return;
				_isMaterialView = value;
				// IsAllergenView is the inverse of the same field, so one change raises both
				// properties.
				OnPropertyChanged(nameof(IsAllergenView));
				OnPropertyChanged(nameof(IsMaterialView));
			}
		}

		public bool IsAllergenView
		{
			get => !IsMaterialView;
			set
			{
				// Setting IsAllergenView to true stores false in IsMaterialView, and the reverse.
				IsMaterialView = !value;
				OnPropertyChanged(nameof(IsAllergenView));
			}
		}

		public ICommand CloseCommand { get; }

		public FormulaAllergenControlViewModel(RecipeBase entity, bool isAllergenView, System.Action closeAction, int compositionDecimals)
		{
			_closeAction = closeAction;
			_compositionDecimals = compositionDecimals;
			CloseCommand = CommandBuilder.CreateAsync(async o => await TryCloseAsync());

			Entity = entity;
			// For example, isAllergenView = true starts the window with IsMaterialView false,
			// which means the allergen view is shown.
			IsMaterialView = !isAllergenView;
			// The key sits under the mapped domain type's setting category, so each recipe type
			// keeps its own window setting. The size values 800 and 600 apply only when no setting
			// exists yet.
			var userSettingKey = NorrorelUserSettingKey.GetOrCreateKey(Entity.GetMappedDomainType().UserSettingCategory, UserSettingKey.Formula_AllergenControlWindow.Name);
			WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(userSettingKey, 800, 600);
		}

		public override async Task OnViewLoaded()
		{
			await base.OnViewLoaded();
			// Both flags are raised again after the view loads, so the view picks up the starting
			// view chosen in the constructor.
			NotifyOfPropertyChange(nameof(IsMaterialView));
			NotifyOfPropertyChange(nameof(IsAllergenView));
		}

		public async Task Initialize(FormulaAllergenControlConsolidatedCompositionTabData consolidatedCompositionTabData)
		{
			var consolidatedCompositionContributionsResponse =
				await ExecuteSharedFunction<RecipeBase>(SharedFunction.FormulaCalculateAllergenControl, Entity);
			var consolidatedCompositionContributions = consolidatedCompositionContributionsResponse.Result.Json
				.FromJson<System.Collections.Generic.List<Bestmix.Domain.Dtos.AllergenControl.AllergenControlConsCompAllergenValue>>();

			// Both children receive the same tab data and the same contribution list.
			ConsCompMaterialViewModel = new FormulaAllergenControlConsCompMaterialViewModel(Entity, consolidatedCompositionTabData, consolidatedCompositionContributions,
				_compositionDecimals);

			ConsCompAllergenViewModel = new FormulaAllergenControlConsCompAllergenViewModel(Entity, consolidatedCompositionTabData, consolidatedCompositionContributions,
				_compositionDecimals);
		}

		public async Task InvalidateAllergenControl(bool invalidateEntity, RecipeBase entity)
		{
			// When invalidateEntity is false, the current entity is kept and only the calculation
			// is run again.
			if (invalidateEntity)
			{
				Entity = entity;
				// The children get the new entity before recalculation, so their invalidation
				// works on the same recipe.
				ConsCompMaterialViewModel.UpdateEntity(Entity);
				ConsCompAllergenViewModel.UpdateEntity(Entity);
			}

			var consolidatedCompositionContributionsResponse =
				await ExecuteSharedFunction<RecipeBase>(SharedFunction.FormulaCalculateAllergenControl, Entity);
			var consolidatedCompositionContributions = consolidatedCompositionContributionsResponse.Result.Json
				.FromJson<System.Collections.Generic.List<Bestmix.Domain.Dtos.AllergenControl.AllergenControlConsCompAllergenValue>>();

			// The children are invalidated one after the other with the freshly calculated list.
			await ConsCompMaterialViewModel.Invalidate(consolidatedCompositionContributions);
			await ConsCompAllergenViewModel.Invalidate(consolidatedCompositionContributions);
		}

		public override async Task OnDeactivated(bool close)
		{
			if (close)
			{
				// The callback runs only on a real close and is then cleared, so later
				// deactivations cannot call it a second time.
				_closeAction?.Invoke();
				_closeAction = null;
			}

			await base.OnDeactivated(close);
		}
	}
}
