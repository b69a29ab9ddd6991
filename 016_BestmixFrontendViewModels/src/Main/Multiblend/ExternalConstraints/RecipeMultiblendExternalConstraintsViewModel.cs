/*
 * Hosts two child view models for a multiblend recipe's external constraints, a sum control and a
 * ratio control, both built around one shared external-constraints controller. The constructor
 * reads application and working-data-set settings to decide swing use and project type, creates
 * the controller, then both children, and makes the sum control the active item and selected tab.
 * Afterwards the parent mostly forwards lifecycle, filter and solution events to the children,
 * always sum first and then ratio, awaiting each in turn. Several forwards are dropped while
 * IsInitialized is false, and a few reach only the sum control. The layout user setting is
 * resolved only in OnInitialized.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ExternalConstraints
{
	public class RecipeMultiblendExternalConstraintsViewModel : EditViewModelPartBase<RecipeMultiblend>
	{
		/// <summary>
		/// Tab index of the sum control; it is 0 because the sum control is the first entry added
		/// to Items.
		/// </summary>
		private const int TabIndexSum = 0;
		private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
		private readonly MultiblendExternalSumControlViewModel _externalSumControl;
		private readonly MultiblendExternalRatioControlViewModel _externalRatioControl;
		private IControlUserSetting _layoutControlUserSetting;
		private RecipeMultiblendExtraInformationViewModel _extraInformationViewModel;
		private IMultiblendExternalConstraintsController _externalConstraintsController;
		private IMultiblendExternalSumControlViewModel _externalSumControlViewModel;
		private IMultiblendExternalRatioControlViewModel _externalRatioControlViewModel;
		private int _selectedExternalConstraintTabIndex;
		private bool _solutionAvailable;
		private int _formulaSiteIdForFilter;

		public RecipeMultiblendExternalConstraintsViewModel(RecipeMultiblendViewModelHelper viewModelHelper, RecipeMultiblendExtraInformationViewModel extraInformationViewModel,
			bool showRootMinMaxColumns, bool rootMinMaxEditable)
		{
			_viewModelHelper = viewModelHelper;

			ExtraInformationViewModel = extraInformationViewModel;

			LayoutControlUserSettingKey = UserSettingKey.Multiblend_ExternalConstraints_LayoutControl;

			ApplicationSettings settings = new ApplicationSettings(ClientContext);
			WorkingDataSet workingDataSet = new WorkingDataSet(ClientContext);
			// May be null; it is passed unchanged to the controller.
			int? externalConstraintId = settings.ReferenceExternalConstraintId;
			WorkingDataSet dataSet = new WorkingDataSet(ClientContext);
			// The controller must exist before the children are built, since both receive this
			// same instance and share it.
			ExternalConstraintsController = new MultiblendExternalConstraintsController(this, viewModelHelper, externalConstraintId, dataSet);
			// Swing applies only when the working data set has swing enabled and the project
			// template's apply-swing setting allows it; both flags are fixed here and given to
			// both children.
			bool useSwing = workingDataSet.SwingEnabled() &&
				BestmixApplySwingConstraintsSetting.ApplySwingConstraints(_viewModelHelper.ProjectTemplate.ApplySwingConstraintsSettingName);
			bool isRecipeSwing = workingDataSet.SwingTypeName == BestmixSwingType.Recipe.Name;
			IsMultiDimension = BestmixFormulaProjectSpecificType.IsMultiDimensionType(_viewModelHelper.ProjectTemplate.ProjectTypeName);
			IsBatchProject = BestmixFormulaProjectSpecificType.IsBatchProjectType(_viewModelHelper.ProjectTemplate.ProjectTypeName);

			// Each grid, filter and layout gets its own template key through the helper: four for
			// the sum control (including its view filter), three for the ratio control. Only the
			// sum control is told whether this is a batch project.
			_externalSumControl = new MultiblendExternalSumControlViewModel(ExternalConstraintsController, _viewModelHelper,
				_viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_ExternalConstraints_Sum_ViewFilter),
				_viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_ExternalConstraints_Sum_OverviewGrid),
				_viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_ExternalConstraints_Sum_LayoutControl),
				_viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_ExternalConstraints_Sum_DetailPerRecipeGrid), useSwing, isRecipeSwing, IsBatchProject,
				showRootMinMaxColumns, rootMinMaxEditable);
			_externalRatioControl = new MultiblendExternalRatioControlViewModel(ExternalConstraintsController, _viewModelHelper,
				_viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_ExternalConstraints_Ratio_OverviewGrid),
				_viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_ExternalConstraints_Ratio_LayoutControl),
				_viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_ExternalConstraints_Ratio_DetailPerRecipeGrid), useSwing, isRecipeSwing,
				showRootMinMaxColumns, rootMinMaxEditable);

			// Order matters: the sum control is item 0 and the ratio control item 1, which the tab
			// index relies on.
			Items.Add(_externalSumControl);
			Items.Add(_externalRatioControl);

			// Starts on the sum control so ActiveItem agrees with
			// SelectedExternalConstraintTabIndex set below.
			ActiveItem = _externalSumControl;

			// The interface-typed properties point at the same instances as the concrete fields;
			// the forwarding methods below go through these properties.
			ExternalSumControl = _externalSumControl;
			ExternalRatioControl = _externalRatioControl;

			SelectedExternalConstraintTabIndex = TabIndexSum;
		}

		public NorrorelUserSettingKey LayoutControlUserSettingKey { get; }

		public IControlUserSetting LayoutControlUserSetting
		{
			get => _layoutControlUserSetting;
			set
			{
				// Like the other setters here, a change notification is raised only when the value
				// actually differs.
				if (Equals(_layoutControlUserSetting, value))
					return;
				_layoutControlUserSetting = value;
				OnPropertyChanged(nameof(LayoutControlUserSetting));
			}
		}

		public RecipeMultiblendExtraInformationViewModel ExtraInformationViewModel
		{
			get => _extraInformationViewModel;
			set
			{
				if (Equals(_extraInformationViewModel, value))
					return;
				_extraInformationViewModel = value;
				OnPropertyChanged(nameof(ExtraInformationViewModel));
			}
		}

		public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ConsolidatedExternalConstraints;

		public IMultiblendExternalConstraintsController ExternalConstraintsController
		{
			get => _externalConstraintsController;
			private set
			{
				if (Equals(_externalConstraintsController, value))
					return;
				_externalConstraintsController = value;
				OnPropertyChanged(nameof(ExternalConstraintsController));
			}
		}

		public IMultiblendExternalSumControlViewModel ExternalSumControl
		{
			get => _externalSumControlViewModel;
			private set
			{
				if (Equals(_externalSumControlViewModel, value))
					return;
				_externalSumControlViewModel = value;
				OnPropertyChanged(nameof(ExternalSumControl));
			}
		}

		public IMultiblendExternalRatioControlViewModel ExternalRatioControl
		{
			get => _externalRatioControlViewModel;
			private set
			{
				if (Equals(_externalRatioControlViewModel, value))
					return;
				_externalRatioControlViewModel = value;
				OnPropertyChanged(nameof(ExternalRatioControl));
			}
		}

		public int SelectedExternalConstraintTabIndex
		{
			get => _selectedExternalConstraintTabIndex;
			set
			{
				if (_selectedExternalConstraintTabIndex == value)
					return;
				_selectedExternalConstraintTabIndex = value;
				OnPropertyChanged(nameof(SelectedExternalConstraintTabIndex));
			}
		}

		public bool SolutionAvailable
		{
			get => _solutionAvailable;
			private set
			{
				if (_solutionAvailable == value)
					return;
				_solutionAvailable = value;
				OnPropertyChanged(nameof(SolutionAvailable));
			}
		}

		public bool IsBatchProject { get; }
		public bool IsMultiDimension { get; }

		public int FormulaSiteIdForFilter
		{
			get => _formulaSiteIdForFilter;
			set
			{
				if (_formulaSiteIdForFilter == value)
					return;
				_formulaSiteIdForFilter = value;
				OnPropertyChanged(nameof(FormulaSiteIdForFilter));
			}
		}

		/// <summary>
		/// The base initialization runs first; until this finishes LayoutControlUserSetting is
		/// null. Its key goes through the same template-key mapping the children use.
		/// </summary>
		public override async Task OnInitialized()
		{
			await base.OnInitialized();

			LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(_viewModelHelper.GetOrCreateUserTemplateKey(LayoutControlUserSettingKey));
		}

		/// <summary>
		/// The base refresh completes before either child refreshes, and the ratio control
		/// refreshes only after the sum control has finished.
		/// </summary>
		protected override async Task OnAfterEntityRefresh()
		{
			await base.OnAfterEntityRefresh();
			await ExternalSumControl.OnAfterEntityRefresh();
			await ExternalRatioControl.OnAfterEntityRefresh();
		}

		/// <summary>
		/// The parent's own flag is updated before the children are told, so it already shows the
		/// new state while they update.
		/// </summary>
		public async Task SolutionAvailabilityChanged(bool available)
		{
			SolutionAvailable = available;
			await ExternalSumControl.SolutionAvailabilityChanged(available);
			await ExternalRatioControl.SolutionAvailabilityChanged(available);
		}

		/// <summary>
		/// The site id is stored here for binding before forwarding; dimension ids in the next
		/// method are forwarded without being kept.
		/// </summary>
		public async Task OnAfterSiteFilterSelected(int siteId)
		{
			FormulaSiteIdForFilter = siteId;
			await ExternalSumControl.OnAfterSiteFilterSelected(siteId);
			await ExternalRatioControl.OnAfterSiteFilterSelected(siteId);
		}

		public async Task OnAfterDimensionFilterSelected(int dimensionId)
		{
			await ExternalSumControl.OnAfterDimensionFilterSelected(dimensionId);
			await ExternalRatioControl.OnAfterDimensionFilterSelected(dimensionId);
		}

		public async Task OnAfterDimensionChange()
		{
			await ExternalSumControl.OnAfterDimensionChange();
			await ExternalRatioControl.OnAfterDimensionChange();
		}

		/// <summary>
		/// Before initialization this does nothing at all; the event is not queued for later.
		/// </summary>
		public void OnAfterBatchWeightChanged()
		{
			if (!IsInitialized)
				return;
			ExternalSumControl.OnAfterBatchWeightChanged();
			ExternalRatioControl.OnAfterBatchWeightChanged();
		}

		/// <summary>
		/// Only marks the children; any actual reload happens in the children when they are next
		/// activated.
		/// </summary>
		public void RefreshOnNextActivate()
		{
			if (!IsInitialized)
				return;
			ExternalSumControl.RefreshOnNextActivate();
			ExternalRatioControl.RefreshOnNextActivate();
		}

		/// <summary>
		/// Swing active-value changes reach only the sum control; the ratio control is not
		/// notified.
		/// </summary>
		public void OnMaterialSwingActiveValueChanged(ExternalMaterialSwingActiveValueChangedEventArgs eventArgs)
		{
			if (!IsInitialized)
				return;
			ExternalSumControl.OnMaterialSwingActiveValueChanged(eventArgs);
		}

		/// <summary>
		/// Skipped before initialization; otherwise the sum control finishes its update before the
		/// ratio control starts.
		/// </summary>
		public async Task OnAfterSolutionChanged()
		{
			if (!IsInitialized)
				return;
			await ExternalSumControl.OnAfterSolutionChanged();
			await ExternalRatioControl.OnAfterSolutionChanged();
		}

		/// <summary>
		/// Only the sum control holds sensitivity data to clear.
		/// </summary>
		public void ClearSensitivity()
		{
			if (!IsInitialized)
				return;
			ExternalSumControl.ClearSensitivity();
		}

		/// <summary>
		/// Unlike most forwards this has no IsInitialized check, and only the sum control is told.
		/// The useSwing flag worked out in the constructor is not recalculated here.
		/// </summary>
		public void OnAfterApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName)
		{
			ExternalSumControl.OnAfterApplySwingConstraintsSettingChanged(applySwingConstraintsSettingName);
		}
	}
}
