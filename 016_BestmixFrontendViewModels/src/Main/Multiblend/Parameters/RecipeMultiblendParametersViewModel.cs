/*
 * Hosts the multiblend parameters page as an edit part for RecipeMultiblend, made of a settings
 * control and a dimensions control. The constructor creates both children, adds them to Items,
 * activates the settings control and selects the settings tab. Both are also exposed through
 * change-notifying properties for binding. Entity refreshes are passed on to both children,
 * solution changes only to the settings control. Validation collects bound fields from the
 * parent's header form and the settings form.
 */
using Bestmix.Domain.Enums;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Projects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Parameters
{
    public sealed class RecipeMultiblendParametersViewModel : EditViewModelPartBase<RecipeMultiblend>, IFormulaMultiblendParameterViewModel
    {
        /// <summary>
        /// Tab indexes used by SelectedParameterTab: 0 is the settings tab, 1 the dimensions tab.
        /// </summary>
        private const int TabSettings = 0;
        private const int TabDimensions = 1;

        private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
        private readonly ApplicationSettings _appSettings;
        private readonly WorkingDataSet _wds;
        private readonly MultiblendParametersDimensionsControlViewModel _parametersDimensionsControl;
        private readonly MultiblendParametersSettingsControlViewModel _parametersSettingsControl;
        /// <summary>
        /// Backing fields for the bindable properties; the constructor fills them with the same
        /// instances held in the readonly fields.
        /// </summary>
        private MultiblendParametersDimensionsControlViewModel? _dimensionsControl;
        private MultiblendParametersSettingsControlViewModel? _settingsControl;
        private int _selectedParameterTab;

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Parameters;

        public RecipeMultiblendParametersViewModel(RecipeMultiblendViewModelHelper viewModelHelper)
        {
            _appSettings = new(ApplicationServices.ClientContext);
            _viewModelHelper = viewModelHelper;
            _wds = new(ClientContext);
            _parametersSettingsControl = new(this, _viewModelHelper, _appSettings, _wds);
            // The dimensions grid gets a user template key for its grid setting, created on first
            // use if it does not exist yet.
            _parametersDimensionsControl = new(_viewModelHelper,
                _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Parameters_Dimensions_Grid));

            Items.Add(_parametersSettingsControl);
            Items.Add(_parametersDimensionsControl);
            // Settings is the initial active child, matching the TabSettings selection below.
            this.ActiveItem = _parametersSettingsControl;

            this.ParametersSettingsControl = _parametersSettingsControl;
            this.ParametersDimensionsControl = _parametersDimensionsControl;
            this.SelectedParameterTab = TabSettings;
        }

        public MultiblendParametersDimensionsControlViewModel? ParametersDimensionsControl
        {
            get => _dimensionsControl;
            set
            {
                // Equal values return early, so no change notification is raised when the same
                // control is assigned again.
                if (object.Equals(_dimensionsControl, value))
                {
                    return;
                }

                _dimensionsControl = value;
                OnPropertyChanged(nameof(this.ParametersDimensionsControl));
            }
        }

        public MultiblendParametersSettingsControlViewModel? ParametersSettingsControl
        {
            get => _settingsControl;
            set
            {
                if (object.Equals(_settingsControl, value))
                {
                    return;
                }

                _settingsControl = value;
                OnPropertyChanged(nameof(this.ParametersSettingsControl));
            }
        }


        public int SelectedParameterTab
        {
            get => _selectedParameterTab;
            set
            {
                // Assigning the current index raises no notification; for example, setting 0 while
                // already on 0 does nothing.
                if (this._selectedParameterTab == value)
                {
                    return;
                }

                this._selectedParameterTab = value;
                OnPropertyChanged(nameof(this.SelectedParameterTab));
            }
        }

        protected override async Task OnAfterEntityRefresh()
        {
            // Base refresh runs first; the settings control is then awaited before the dimensions
            // control refreshes synchronously, so they never refresh at the same time.
            await base.OnAfterEntityRefresh();
            // The null-forgiving operators rely on the constructor having set both properties;
            // setting either to null later would make this throw.
            await this.ParametersSettingsControl!.OnAfterEntityRefresh();
            this.ParametersDimensionsControl!.OnAfterEntityRefresh();
        }

        public Task OnAfterSolutionChanged()
        {
            // Only the settings control reacts to a solution change; the dimensions control is not
            // notified.
            this.ParametersSettingsControl!.OnAfterSolutionChanged();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The parent view model must implement IHasHeaderFormContext, or this cast throws; fields
        /// come from the header form and the settings form only.
        /// </summary>
        public override List<string> GetFieldsForValidation() => GetBoundFields(
            ((IHasHeaderFormContext)this.ParentViewModel).HeaderFormContext,
            _parametersSettingsControl.ParametersSettingsFormContext);
    }
}
