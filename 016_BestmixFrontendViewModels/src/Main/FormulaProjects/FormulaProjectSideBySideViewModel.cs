/*
 * Provides the side-by-side comparison tab of a formula project edit screen, shared by the
 * concrete project kinds through its type parameters. It relies on the parent
 * FormulaProjectEditViewModel for the controller, the user template setting keys, the project
 * template and the ingredient and composition callbacks. It builds a new
 * FormulaSideBySideControlViewModel whenever the tab is activated, and again after an entity
 * refresh, equation run or optimization while the tab is active. It first checks that every
 * formula in the project is readable and otherwise shows a blocked state. The chosen view mode and
 * the site filter are kept here, so they carry over into each rebuilt control.
 */
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Main.FormulaProjects
{
    public abstract class FormulaProjectSideBySideViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula>
        : EditViewModelPartBase<TFormulaProject>, IFormulaProjectSideBySideViewModel, IHasBlockedViewModel
        where TFormulaProject : FormulaProject, new()
        where TFormulaProjectTemplate : FormulaProjectTemplate, new()
        where TFormula : Formula, new()
        where TFormulaTemplate : DomainObject, IHasParameterSelectionValues, IHasExtraInformationValues, IHasNutrientSelectionTableSelection, new()
        where TListFormula : class, IListFormula, new()
    {
        /// <summary>
        /// Static and shared across all closed generic types of this class; each instance takes the
        /// next value, which keeps the toggle group names distinct.
        /// </summary>
        internal static int ObjectIdCounter = 1;
        private int _instanceId;
        private ToggleView _projectSideBySideView;
        private IFormulaSideBySideControlViewModel _formulaSideBySideControlViewModel;
        private BlockedViewModel _blockedViewModel;

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_SideBySide;

        /// <summary>
        /// Selected view of the side-by-side comparison.
        /// </summary>
        public ToggleView ProjectSideBySideView
        {
            get => _projectSideBySideView;
            set
            {
                if (_projectSideBySideView == value) return;
                _projectSideBySideView = value;
                NotifyOfPropertyChange(() => ProjectSideBySideView);
            }
        }

        /// <summary>
        /// Tooltip for the view toggle button.
        /// </summary>
        public string SideBySideViewToolTip => BestmixToken.Tooltip_View;

        /// <summary>
        /// Unique group key for the control that has the view toggle.
        /// </summary>
        public string SideBySideViewGroupName => $"{typeof(TFormulaProject).Name}_SideBySideComparisonView_{_instanceId}";

        public IFormulaSideBySideControlViewModel FormulaSideBySideControlViewModel
        {
            get => _formulaSideBySideControlViewModel;
            set
            {
                if (Equals(_formulaSideBySideControlViewModel, value)) return;
                _formulaSideBySideControlViewModel = value;
                NotifyOfPropertyChange(() => FormulaSideBySideControlViewModel);
            }
        }

        public BlockedViewModel BlockedViewModel
        {
            get => _blockedViewModel;
            set
            {
                if (Equals(_blockedViewModel, value)) return;
                _blockedViewModel = value;
                NotifyOfPropertyChange(() => BlockedViewModel);
            }
        }

        /// <summary>
        /// True when at least one formula in the project lacks read permission; a project with no
        /// formulas is never blocking.
        /// </summary>
        public bool IsBlockingState => Entity.Formulas.Any(x => !x.Formula.HasReadPermission);

        /// <summary>
        /// The typed project edit parent used to resolve shared user templates.
        /// </summary>
        public FormulaProjectEditViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula> FormulaProjectEditViewModel
            => ParentViewModel as FormulaProjectEditViewModel<TFormulaProject, TFormulaProjectTemplate, TFormula, TFormulaTemplate, TListFormula>;

        /// <summary>
        /// Each key is resolved through the parent's user template, so the grid, filter and
        /// value-type choices are stored per template rather than per instance.
        /// </summary>
        public NorrorelUserSettingKey FormulaAnalysisNstSettingKey => FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_Formulas_AnalysisNst);
        public NorrorelUserSettingKey FormulaCompositionFilterSettingKey => FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_Formulas_CompositionFilter);
        public NorrorelUserSettingKey FormulaAnalysisViewSettingKey => FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_Formulas_AnalysisView);
        public NorrorelUserSettingKey FormulaAnalysisFilterSettingKey => FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.FP_Edit_Formulas_AnalysisFilter);

        public NorrorelUserSettingKey FormulaCompositionValueTypeSettingKey => FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.FP_SideBySide_CompositionValueType);
        public NorrorelUserSettingKey FormulaAnalysisValueTypeSettingKey => FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.FP_SideBySide_AnalysisValueType);
        public NorrorelUserSettingKey FormulaCompositionGridSettingKey => FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.FP_SideBySide_Composition_Grid);
        public NorrorelUserSettingKey FormulaAnalysisGridSettingKey => FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.FP_SideBySide_Analysis_Grid);
        public NorrorelUserSettingKey FormulaParametersGridSettingKey => FormulaProjectEditViewModel.GetOrCreateUserTemplateKey(UserSettingKey.FP_SideBySide_Parameter_Grid);

        protected TFormulaProjectTemplate ProjectTemplate => FormulaProjectEditViewModel.ProjectTemplate;

        /// <summary>
        /// Passed unchanged to each new control until OnAfterSiteFilterSelected records a site;
        /// this keeps the filter across rebuilds.
        /// </summary>
        private int _formulaSiteIdForFilter = -1;

        /// <summary>
        /// Assigns a unique instance id.
        /// </summary>
        protected FormulaProjectSideBySideViewModel()
        {
            _instanceId = ObjectIdCounter++;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // Only recipe and ration projects get a blocked message, naming the project type and
            // the plural of its formula type; any other project type keeps the current
            // BlockedViewModel.
            BlockedViewModel = Entity switch
            {
                RecipeProject => new(BestmixToken.UILabel_BlockedSideBySide.WithParamsToLower(
                    BestmixDomainType.RecipeProject.TranslateToken,
                    BestmixDomainType.Recipe.TranslateTokenPlural)),
                RationProject => new(BestmixToken.UILabel_BlockedSideBySide.WithParamsToLower(
                    BestmixDomainType.RationProject.TranslateToken,
                    BestmixDomainType.Ration.TranslateTokenPlural)),
                _ => BlockedViewModel
            };
            ProjectSideBySideView = ToggleView.TabView;
        }

        public async Task OnTabActivated()
        {
            // When any formula is unreadable, the control is not built and the blocked state stays
            // on show.
            if (!CanSideBySideBeOpened())
            {
                return;
            }

            await InitializeSideBySideControl();
            // Once the control has been rebuilt, the sibling tabs are flagged to refresh the next
            // time they are activated, because edits in the side-by-side view go through the
            // parent's callbacks.
            FormulaProjectEditViewModel.FormulaProjectFormulasViewModel?.RefreshOnNextActivate();
            FormulaProjectEditViewModel.FormulaProjectMaterialsViewModel?.RefreshOnNextActivate();
            FormulaProjectEditViewModel.FormulaProjectNutrientsViewModel?.RefreshOnNextActivate();
        }

        protected override async Task OnAfterEntityRefresh()
        {
            await base.OnAfterEntityRefresh();
            // The base refresh runs first, so the control is rebuilt from the updated Entity.
            await RefreshSideBySideIfActive();
        }

        public Task OnAfterExecuteEquation()
        {
            return RefreshSideBySideIfActive();
        }

        /// <summary>
        /// Expects a control built by an earlier activation; the control receives the view as the
        /// enum's name string, the same format used when a control is created.
        /// </summary>
        public void SwitchView(ToggleView view)
        {
            ProjectSideBySideView = view;
            FormulaSideBySideControlViewModel.CurrentView = ProjectSideBySideView.ToString();
        }

        public Task OnAfterOptimize()
        {
            return RefreshSideBySideIfActive();
        }

        /// <summary>
        /// The value is stored before it is forwarded, so a control built later starts with the
        /// same site even when no control exists yet.
        /// </summary>
        public void OnAfterSiteFilterSelected(int siteId)
        {
            _formulaSiteIdForFilter = siteId;
            FormulaSideBySideControlViewModel?.OnAfterSiteFilterSelected(siteId);
        }

        /// <summary>
        /// Refreshes the child control only when this tab is the active selected tab.
        /// </summary>
        private async Task RefreshSideBySideIfActive()
        {
            // An inactive tab is skipped here; it gets rebuilt by OnTabActivated when the user
            // switches to it.
            if (IsActive && CanSideBySideBeOpened())
            {
                await InitializeSideBySideControl();
            }
        }

        private bool CanSideBySideBeOpened()
        {
            // Raising the notification before the check lets bindings to IsBlockingState refresh
            // whenever the openability is tested, because the property is computed and has no
            // setter.
            NotifyOfPropertyChange(() => IsBlockingState);
            return !IsBlockingState;
        }

        /// <summary>
        /// Creates a fresh side-by-side child control and swaps it into the screen.
        /// </summary>
        private async Task InitializeSideBySideControl()
        {
            // A new control is built each time instead of updating the old one; it gets the
            // parent's controller and the parent's handlers for ingredient and composition
            // changes.
            var sideBySideControl = new FormulaSideBySideControlViewModel(
                FormulaProjectEditViewModel.Controller,
                FormulaProjectEditViewModel.OnAfterIngredientAdded,
                FormulaProjectEditViewModel.OnAfterIngredientRemoved,
                FormulaProjectEditViewModel.OnAfterSideBySideCompositionValueChanged)
            {
                CurrentView = ProjectSideBySideView.ToString()
            };

            // The control is fully initialized before it is assigned below, so the view never
            // binds to a half-loaded control, and the old one stays visible until then.
            await sideBySideControl.InitializeForProject(
                Entity,
                ProjectTemplate,
                FormulaAnalysisNstSettingKey,
                FormulaCompositionFilterSettingKey,
                FormulaAnalysisViewSettingKey,
                FormulaAnalysisFilterSettingKey,
                FormulaCompositionValueTypeSettingKey,
                FormulaAnalysisValueTypeSettingKey,
                FormulaCompositionGridSettingKey,
                FormulaAnalysisGridSettingKey,
                FormulaParametersGridSettingKey,
                _formulaSiteIdForFilter);

            FormulaSideBySideControlViewModel = sideBySideControl;

        }
    }
}
