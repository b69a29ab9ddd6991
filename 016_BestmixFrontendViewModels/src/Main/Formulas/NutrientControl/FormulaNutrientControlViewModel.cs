/*
 * Drives the nutrient control window for one formula, which has a composition tab and a
 * consolidated composition tab, each with a material view and an analysis view. Initialize has to
 * run first. It decides whether the consolidated tab is allowed and calls the
 * FormulaCalculateNutrientControl shared function. It then builds the sub view models from the
 * contributions in the response. InvalidateNutrientControl can swap in an updated entity, then
 * recalculates and passes the new contributions to the existing sub view models, so calling it
 * before Initialize dereferences null. Changing the material/analysis mode or the tab reloads only
 * the sub view model that is currently visible. Closing the window runs the supplied close action
 * once.
 */
using JetBrains.Annotations;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.NutrientControl;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Caliburn.Micro;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Helpers.Formulas;

namespace Bestmix.Frontend.ViewModels.Main.Formulas.NutrientControl
{
    public sealed class FormulaNutrientControlViewModel<TFormula> : ViewModelBase, IHasWindowUserSetting, IFormulaNutrientControlViewModel
        where TFormula : Formula
    {
        #region fields

        /// <summary>
        /// The tab indices must match the order of the tabs in the view; ReloadData throws for any
        /// other index.
        /// </summary>
        private const int _compositionTabIndex = 0;
        private const int _consolidatedCompositionTabIndex = 1;

        private readonly int _compositionDecimals;

        private TFormula _entity;
        private Action _closeAction;
        /// <summary>
        /// Template setting that ShowConsolidatedComposition requires before it checks anything
        /// else.
        /// </summary>
        private readonly bool _isConsCompTabSelectedInTemplate;
        private FormulaNutrientControlCompositionMaterialViewModel _compMatViewModel;
        private FormulaNutrientControlConsCompMaterialViewModel _consCompMatViewModel;
        private FormulaNutrientControlCompositionAnalysisViewModel _compAnaViewModel;
        private FormulaNutrientControlConsCompAnalysisViewModel _consCompAnaViewModel;
        private bool _isMaterialView;
        private bool _isConsolidatedCompositionShown;
        private int _selectedTabIndex;

        #endregion fields

        #region properties

        public TFormula Entity
        {
            get => _entity;
            private set
            {
                if (Equals(_entity, value))
                {
                    return;
                }

                _entity = value;
                // DisplayToken is computed from Entity, so it is announced together with it.
                OnPropertyChanged(nameof(DisplayToken));
                OnPropertyChanged(nameof(Entity));
            }
        }

        public FormulaNutrientControlCompositionMaterialViewModel CompositionMaterialViewModel
        {
            get => _compMatViewModel;
            private set
            {
                if (Equals(_compMatViewModel, value))
                {
                    return;
                }

                _compMatViewModel = value;
                OnPropertyChanged(nameof(CompositionMaterialViewModel));
            }
        }

        public FormulaNutrientControlConsCompMaterialViewModel ConsCompMaterialViewModel
        {
            get => _consCompMatViewModel;
            private set
            {
                if (Equals(_consCompMatViewModel, value))
                {
                    return;
                }

                _consCompMatViewModel = value;
                OnPropertyChanged(nameof(ConsCompMaterialViewModel));
            }
        }

        public FormulaNutrientControlCompositionAnalysisViewModel CompositionAnalysisViewModel
        {
            get => _compAnaViewModel;
            private set
            {
                if (Equals(_compAnaViewModel, value))
                {
                    return;
                }

                _compAnaViewModel = value;
                OnPropertyChanged(nameof(CompositionAnalysisViewModel));
            }
        }

        public FormulaNutrientControlConsCompAnalysisViewModel ConsCompAnalysisViewModel
        {
            get => _consCompAnaViewModel;
            private set
            {
                if (Equals(_consCompAnaViewModel, value))
                {
                    return;
                }

                _consCompAnaViewModel = value;
                OnPropertyChanged(nameof(ConsCompAnalysisViewModel));
            }
        }

        /// <summary>
        /// Title built from the entity's mapped domain type name, lowercased by the UI-language
        /// rule, and the entity's display value; requires a non-null Entity.
        /// </summary>
        public override NorrorelTranslateToken DisplayToken =>
            BestmixToken.UiLabel_NutrientControl.WithParams([
                Entity.GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(),
                Entity.DisplayValue]);
        public override NorrorelImage Image => BestmixImage.NutrientControl;
        public WindowUserSetting WindowUserSetting { get; }

        /// <summary>
        /// Besides notifying both view flags, a change reloads the visible sub view model. During
        /// construction the sub view models are still null, so nothing loads.
        /// </summary>
        public bool IsMaterialView
        {
            get => _isMaterialView;
            set
            {
                if (_isMaterialView == value)
                {
                    return;
                }

                _isMaterialView = value;
                OnPropertyChanged(nameof(IsAnalysisView));
                OnPropertyChanged(nameof(IsMaterialView));

                ReloadData();
            }
        }
        /// <summary>
        /// The inverse of IsMaterialView. Its setter goes through IsMaterialView, so the reload
        /// happens there.
        /// </summary>
        public bool IsAnalysisView
        {
            get => !IsMaterialView;
            set
            {
                IsMaterialView = !value;
                OnPropertyChanged(nameof(IsAnalysisView));
            }
        }

        public bool IsConsolidatedCompositionShown
        {
            get => _isConsolidatedCompositionShown;
            private set
            {
                if (_isConsolidatedCompositionShown == value)
                {
                    return;
                }

                _isConsolidatedCompositionShown = value;
                OnPropertyChanged(nameof(IsConsolidatedCompositionShown));
            }
        }

        public ICommand CloseCommand { get; }

        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value)
                {
                    return;
                }

                _selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        #endregion properties

        #region constructors

        public FormulaNutrientControlViewModel(
            TFormula entity,
            EFocusedScreenSection lastFocusedScreenSection,
            EFocusedTabSection lastFocusedTabSection,
            Action closeAction,
            int compositionDecimals,
            bool isConsCompTabSelectedInTemplate)
        {
            _closeAction = closeAction;
            _compositionDecimals = compositionDecimals;
            _isConsCompTabSelectedInTemplate = isConsCompTabSelectedInTemplate;

            CloseCommand = CommandBuilder.CreateAsync(
                async o => await TryCloseAsync());

            Entity = entity;
            // Any focused section other than the composition section opens the analysis view.
            IsMaterialView = lastFocusedScreenSection is EFocusedScreenSection.FormulaComposition;
            // Every other tab section opens the composition tab.
            SelectedTabIndex = lastFocusedTabSection == EFocusedTabSection.ConsolidatedComposition
                ? _consolidatedCompositionTabIndex
                : _compositionTabIndex;

            // The window size setting is stored per domain-type category, so each formula type
            // remembers its own size; the default is 800 by 600.
            var windowUserSettingKey = NorrorelUserSettingKey.GetOrCreateKey(
                Entity.GetMappedDomainType().UserSettingCategory,
                UserSettingKey.Formula_NutrientControlWindow.Name);
            WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(windowUserSettingKey, 800, 600);
        }

        #endregion constructors

        #region methods protected

        public override async Task OnViewLoaded()
        {
            await base.OnViewLoaded();

            // The constructor set both view flags before any view existed, so they are announced
            // again once the view has loaded.
            NotifyOfPropertyChange(nameof(IsMaterialView));
            NotifyOfPropertyChange(nameof(IsAnalysisView));
        }

        /// <summary>
        /// Marked UsedImplicitly because no code here calls it; it reloads data for the tab that
        /// just became selected.
        /// </summary>
        [UsedImplicitly]
        public async void OnTabChanged()
        {
            ReloadData();
        }

        #endregion methods protected

        #region methods private

        /// <summary>
        /// Picks one of the four sub view models from the tab index and the view mode, and skips
        /// any that is still null. The consolidated ones stay null when
        /// IsConsolidatedCompositionShown was false in Initialize.
        /// </summary>
        private async void ReloadData()
        {
            switch (SelectedTabIndex)
            {
                case _compositionTabIndex:
                    if (IsMaterialView)
                    {
                        if (CompositionMaterialViewModel != null)
                        {
                            await CompositionMaterialViewModel.ReloadData();
                        }
                    }
                    else
                    {
                        await (CompositionAnalysisViewModel?.ReloadData() ?? Task.CompletedTask);
                    }

                    break;
                case _consolidatedCompositionTabIndex:
                    if (IsMaterialView)
                    {
                        await (ConsCompMaterialViewModel?.ReloadData() ?? Task.CompletedTask);
                    }
                    else
                    {
                        await (ConsCompAnalysisViewModel?.ReloadData() ?? Task.CompletedTask);
                    }

                    break;
                default:
                    // Only indices 0 and 1 are handled; any other value throws.
                    throw new ArgumentOutOfRangeException(
                        $"The selected tab with index {SelectedTabIndex} is not handled by \"{nameof(OnTabChanged)}\" in the \"{nameof(FormulaNutrientControlViewModel<TFormula>)}\"");
            }
        }

        #endregion methods private

        #region methods public

        public async Task Initialize(FormulaNutrientControlCompositionTabData compositionTabData, FormulaNutrientControlConsolidatedCompositionTabData consolidatedCompositionTabData)
        {
            // Decided once here. The flag is sent to the calculation and also controls whether the
            // consolidated sub view models are created, so later calls see the same state.
            IsConsolidatedCompositionShown = ShowConsolidatedComposition();

            var responseRaw =
                await ExecuteSharedFunction(SharedFunction.FormulaCalculateNutrientControl, Entity, new FunctionArgument().WithBool(IsConsolidatedCompositionShown));
            var nutrientControlResponse = responseRaw.Result.Json.FromJson<CalculateNutrientControlResponse>();

            // The last argument is true only for the sub view model of the tab selected at
            // initialization.
            CompositionMaterialViewModel = new FormulaNutrientControlCompositionMaterialViewModel(Entity, compositionTabData, nutrientControlResponse.CompositionContributions, _compositionDecimals, SelectedTabIndex == _compositionTabIndex);
            CompositionAnalysisViewModel = new FormulaNutrientControlCompositionAnalysisViewModel(Entity, compositionTabData, nutrientControlResponse.CompositionContributions, _compositionDecimals);

            if (IsConsolidatedCompositionShown)
            {
                ConsCompMaterialViewModel = new FormulaNutrientControlConsCompMaterialViewModel(Entity, consolidatedCompositionTabData, nutrientControlResponse.ConsolidatedCompositionContributions, _compositionDecimals, SelectedTabIndex == _consolidatedCompositionTabIndex);
                ConsCompAnalysisViewModel = new FormulaNutrientControlConsCompAnalysisViewModel(Entity, consolidatedCompositionTabData, nutrientControlResponse.ConsolidatedCompositionContributions, _compositionDecimals);
            }
        }

        public async Task InvalidateNutrientControl(bool invalidateEntity, Formula entity)
        {
            // The cast throws InvalidCastException if the given formula is not a TFormula. All
            // existing sub view models receive the new entity before recalculation, so they never
            // combine the old entity with new contributions.
            if (invalidateEntity)
            {
                Entity = (TFormula)entity;
                CompositionMaterialViewModel.UpdateEntity(Entity);
                CompositionAnalysisViewModel.UpdateEntity(Entity);

                if (IsConsolidatedCompositionShown)
                {
                    ConsCompMaterialViewModel.UpdateEntity(Entity);
                    ConsCompAnalysisViewModel.UpdateEntity(Entity);
                }
            }

            // Recalculation runs whether or not the entity was replaced, using the same
            // consolidated flag as Initialize.
            var responseRaw =
                await ExecuteSharedFunction(SharedFunction.FormulaCalculateNutrientControl, Entity, new FunctionArgument().WithBool(IsConsolidatedCompositionShown));
            var nutrientControlResponse = responseRaw.Result.Json.FromJson<CalculateNutrientControlResponse>();

            await CompositionMaterialViewModel.Invalidate(nutrientControlResponse.CompositionContributions);
            await CompositionAnalysisViewModel.Invalidate(nutrientControlResponse.CompositionContributions);

            if (IsConsolidatedCompositionShown)
            {
                await ConsCompMaterialViewModel.Invalidate(nutrientControlResponse.ConsolidatedCompositionContributions);
                await ConsCompAnalysisViewModel.Invalidate(nutrientControlResponse.ConsolidatedCompositionContributions);
            }
        }

        public override async Task OnDeactivated(bool close)
        {
            if (close)
            {
                // The action is cleared after running, so a later close deactivation does not
                // invoke it again.
                _closeAction?.Invoke();
                _closeAction = null;
            }

            await base.OnDeactivated(close);
        }

        #endregion methods public

        /// <summary>
        /// Shows the consolidated tab only when all four conditions hold. The template enables it,
        /// and there are no blocked sub-formulas unless the user may ignore blocked recipes. Every
        /// included sub-formula other than id -1 must be readable. No sub-formula may have a
        /// different site or customer. Example: one included sub-formula with another CustomerId
        /// hides the tab, even when the template enables it.
        /// </summary>
        private bool ShowConsolidatedComposition()
        {
            var containsBlockedSubFormulas = !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false) &&
                                             BlockedRecipeHelper.HasBlockedIncludedFormulas(Entity);
            var containsSubFormulaWithInvalidPermission =
                Entity.IncludedSubFormulas.Where(x => x.Id != -1).Any(subFormula => !Permissions.HasDataPermission(subFormula, EntityPermission.Read, false));
            var containsSubFormulaWithOtherCustomer = Entity.IncludedSubFormulas.IsNotNullOrEmpty() &&
                                                  Entity.IncludedSubFormulas.Any(x => x.SiteId != Entity.SiteId || !(x.CustomerId == Entity.CustomerId));

            return _isConsCompTabSelectedInTemplate && !containsBlockedSubFormulas && !containsSubFormulaWithInvalidPermission &&
                   !containsSubFormulaWithOtherCustomer;
        }
    }
}
