/*
 * Decides which tabs, reports and commands the multiblend recipe edit screen offers, and builds
 * its header text. Tab visibility pairs a function permission with the project template's tab
 * settings. Report and command availability comes from the solver status, project phase and
 * optimization status read through _viewModelHelper. Stored flags change only through private
 * setters, which raise notifications for the computed properties that depend on them so bindings
 * re-read those getters. ProjectPhaseChanged and SolverStatusChanged react to change management
 * events: they update data and solution availability, and they clear sensitivity results in every
 * child view model when a solved state is left.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Multiblend;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials;
using Bestmix.Frontend.ViewModels.Main.Multiblend.ConsolidatedMaterials;
using Bestmix.Frontend.ViewModels.Main.Multiblend.ExternalConstraints;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend
{
    public sealed partial class RecipeMultiblendEditViewModel : EditViewModelBase<RecipeMultiblend>,IHasRelatedData
    {
        /// <summary>
        /// Header title made of the base title plus three suffixes, in order: site filter,
        /// dimension filter, analysis site. Each suffix is an empty string when its filter or site
        /// is not set, so an unfiltered project shows only the base title.
        /// </summary>
        public override NorrorelTranslateToken DisplayTokenWithEntityState
        {
            // The base token is cast to string so the suffixes can be appended, and the joined
            // text is wrapped back into a token with AsToken.
            get => ((string) base.DisplayTokenWithEntityState
                   + SiteFilterDisplayValue
                   + DimensionFilterDisplayValue
                   + AnalysisSiteDisplayValue).AsToken();
        }

        /// <summary>
        /// The header getter has no backing field, so bindings re-read it only when this
        /// notification is raised, for example after a change that AnalysisSiteDisplayValue depends
        /// on.
        /// </summary>
        private void RefreshDisplayTokenWithEntityState()
        {
            NotifyOfPropertyChange(() => DisplayTokenWithEntityState);
        }
        
        /// <summary>
        /// Child view model for the materials tab; this setter and the setters that follow skip
        /// equal values, so rebinding the same instance raises no notification.
        /// </summary>
        private RecipeMultiblendMaterialsViewModel _formulaMultiblendMaterialsViewModel;
        public RecipeMultiblendMaterialsViewModel FormulaMultiblendMaterialsViewModel
        {
            get => _formulaMultiblendMaterialsViewModel;
            set
            {
                if (Equals(_formulaMultiblendMaterialsViewModel, value))
                    return;
                _formulaMultiblendMaterialsViewModel = value;
                this.OnPropertyChanged(nameof(FormulaMultiblendMaterialsViewModel));
            }
        }
        private RecipeMultiblendConsolidatedMaterialsViewModel _formulaMultiblendConsolidatedMaterialsViewModel;
        public RecipeMultiblendConsolidatedMaterialsViewModel FormulaMultiblendConsolidatedMaterialsViewModel
        {
            get => _formulaMultiblendConsolidatedMaterialsViewModel;
            set
            {
                if (Equals(_formulaMultiblendConsolidatedMaterialsViewModel, value))
                    return;
                _formulaMultiblendConsolidatedMaterialsViewModel = value;
                this.OnPropertyChanged(nameof(FormulaMultiblendConsolidatedMaterialsViewModel));
            }
        }
        private RecipeMultiblendNutrientsViewModel _formulaMultiblendNutrientsViewModel;
        public RecipeMultiblendNutrientsViewModel FormulaMultiblendNutrientsViewModel
        {
            get => _formulaMultiblendNutrientsViewModel;
            set
            {
                if (Equals(_formulaMultiblendNutrientsViewModel, value))
                    return;
                _formulaMultiblendNutrientsViewModel = value;
                this.OnPropertyChanged(nameof(FormulaMultiblendNutrientsViewModel));

            }
        }
        private RecipeMultiblendExternalConstraintsViewModel _formulaMultiblendExternalConstraintsViewModel;
        public RecipeMultiblendExternalConstraintsViewModel FormulaMultiblendExternalConstraintsViewModel
        {
            get => _formulaMultiblendExternalConstraintsViewModel;
            set
            {
                if (Equals(_formulaMultiblendExternalConstraintsViewModel, value))
                    return;
                _formulaMultiblendExternalConstraintsViewModel = value;
                this.OnPropertyChanged(nameof(FormulaMultiblendExternalConstraintsViewModel));

            }
        }
        private RecipeMultiblendParametersOverviewViewModel _formulaMultiblendParametersOverviewViewModel;
        public RecipeMultiblendParametersOverviewViewModel FormulaMultiblendParametersOverviewViewModel
        {
            get => _formulaMultiblendParametersOverviewViewModel;
            set
            {
                if (Equals(_formulaMultiblendParametersOverviewViewModel, value))
                    return;
                _formulaMultiblendParametersOverviewViewModel = value;
                this.OnPropertyChanged(nameof(FormulaMultiblendParametersOverviewViewModel));

            }
        }
        private RecipeMultiblendExtraInformationViewModel _formulaMultiblendExtraInformationViewModel;
        public RecipeMultiblendExtraInformationViewModel FormulaMultiblendExtraInformationViewModel
        {
            get => _formulaMultiblendExtraInformationViewModel;
            set
            {
                if (Equals(_formulaMultiblendExtraInformationViewModel, value))
                    return; 
                _formulaMultiblendExtraInformationViewModel = value;
                this.OnPropertyChanged(nameof(FormulaMultiblendExtraInformationViewModel));

            }
        }

        /// <summary>
        /// A tab is shown only when the user holds the tab's function permission and the template
        /// marks the tab visible. If ProjectTemplate is not a FormulaProjectTemplate, or any
        /// settings level is null, the ?? false hides the tab.
        /// </summary>
        public bool IsParametersVisible
        {
            get => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendEdit_Tab_Parameters, false) &&
                   ((_viewModelHelper.ProjectTemplate as FormulaProjectTemplate)?.TemplateSettings?.TabSettings?.IsTabVisible(
                       Bestmix.Domain.NorrorelEnums.TabKeys.FormulaProjectTabKey.Parameters.Name) ??
                   false);
        }

        /// <summary>
        /// Same rule as IsParametersVisible, using the recipes permission and the Recipes tab key.
        /// </summary>
        public bool IsFormulasVisible
        {
            get => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendEdit_Tab_Recipes, false) &&
                   ((_viewModelHelper.ProjectTemplate as FormulaProjectTemplate)?.TemplateSettings?.TabSettings?.IsTabVisible(
                       Bestmix.Domain.NorrorelEnums.TabKeys.FormulaProjectTabKey.Recipes.Name) ??
                   false);
        }

        public bool IsMaterialsVisible
        {
            get => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendEdit_Tab_Materials, false) &&
                   ((_viewModelHelper.ProjectTemplate as FormulaProjectTemplate)?.TemplateSettings?.TabSettings?.IsTabVisible(
                       Bestmix.Domain.NorrorelEnums.TabKeys.FormulaProjectTabKey.Materials.Name) ??
                   false);
        }

        public bool IsConsolidatedMaterialsVisible
        {
            get => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendEdit_Tab_ConsolidatedMaterials, false) &&
                   ((_viewModelHelper.ProjectTemplate as FormulaProjectTemplate)?.TemplateSettings?.TabSettings?.IsTabVisible(
                       Bestmix.Domain.NorrorelEnums.TabKeys.FormulaProjectTabKey.ConsolidatedMaterials.Name) ??
                   false);
        }

        public bool IsNutrientsVisible
        {
            get => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendEdit_Tab_Nutrients, false) &&
                   ((_viewModelHelper.ProjectTemplate as FormulaProjectTemplate)?.TemplateSettings?.TabSettings?.IsTabVisible(
                       Bestmix.Domain.NorrorelEnums.TabKeys.FormulaProjectTabKey.Nutrients.Name) ??
                   false);
        }

        /// <summary>
        /// Uses the ConsolidatedExternalConstraints permission and tab key, not a key with Extra in
        /// its name.
        /// </summary>
        public bool IsExtraConstraintsVisible
        {
            get => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendEdit_Tab_ConsolidatedExternalConstraints, false) &&
                   ((_viewModelHelper.ProjectTemplate as FormulaProjectTemplate)?.TemplateSettings?.TabSettings?.IsTabVisible(
                       Bestmix.Domain.NorrorelEnums.TabKeys.FormulaProjectTabKey.ConsolidatedExternalConstraints.Name) ??
                   false);
        }

        /// <summary>
        /// These visibility getters raise no notification of their own in this file, so a binding
        /// reflects a template or permission change only when something raises a notification for
        /// them.
        /// </summary>
        public bool IsParametersOverviewVisible
        {
            get => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendEdit_Tab_Overview, false) &&
                   ((_viewModelHelper.ProjectTemplate as FormulaProjectTemplate)?.TemplateSettings?.TabSettings?.IsTabVisible(
                       Bestmix.Domain.NorrorelEnums.TabKeys.FormulaProjectTabKey.Overview.Name) ??
                   false);
        }
        /// <summary>
        /// Backing store for the IHasRelatedData implementation declared on the class.
        /// </summary>
        private IRelatedData _relatedData;
        public IRelatedData RelatedData
        {
            get => _relatedData;
            set
            {
                if (Equals(_relatedData, value))
                    return;
                _relatedData = value;
                this.OnPropertyChanged(nameof(RelatedData));
            }
        }
        private WorkingDataSet _wds;
        /// <summary>
        /// Setting the working data set also notifies the swing warning and the button text and
        /// image derived from it, because those getters read Wds.
        /// </summary>
        public WorkingDataSet Wds
        {
            get => _wds;
            set
            {
                if (Equals(_wds, value))
                    return;
                _wds = value;
                this.OnPropertyChanged(nameof(ShowSwingOptimizeWarning));
                this.OnPropertyChanged(nameof(OptimizeToken));
                this.OnPropertyChanged(nameof(OptimizeWithCostConstraintsToken));
                this.OnPropertyChanged(nameof(OptimizeImage));
                this.OnPropertyChanged(nameof(Wds));

            }
        }

        /// <summary>
        /// Header detail line with inline markup: code and description in bold, then the customer
        /// in italics. A CustomerId of -1 leaves out the customer part. For code R1, description
        /// Layer and customer Farm A the result is "&lt;b&gt;R1 - Layer&lt;/b&gt;&lt;i&gt;
        /// (&lt;customer label&gt; Farm A)&lt;/i&gt;". If the Customer navigation is null while
        /// CustomerId is set, the parentheses still appear with an empty name.
        /// </summary>
        protected override string DetailLine
        {
            get
            {
                string text1 = $"<b>{Entity.Code} - {Entity.DescriptionOrNoDescription}</b>";
                string text2;
                if (Entity.CustomerId != -1)
                    text2 = string.Format("<i> ({0} {1})</i>",
                        BestmixToken.Field_Customer.TokenTranslatedValue,
                        Entity.Customer?.DescriptionOrNoDescription);
                else
                    text2 = string.Empty;
                return text1 + text2;
            }
        }

        private bool _dataAvailable;
        public bool DataAvailable
        {
            get => _dataAvailable;
            private set
            {
                if (_dataAvailable == value)
                    return;
                _dataAvailable = value;
                this.OnPropertyChanged(nameof(DataAvailable));
            }
        }

        /// <summary>
        /// Returns a completed task so async event handlers can await it like the other
        /// availability methods. The equality check repeats the setter's own guard.
        /// </summary>
        public Task DataAvailabilityChanged(bool available)
        {
            if (DataAvailable != available)
                DataAvailable = available;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Setting this also notifies CompareWithPreviousSolution, CanPostProcTemp and
        /// CanBatchProcTemp, because their getters read SolutionAvailable.
        /// </summary>
        private bool _solutionAvailable;
        public bool SolutionAvailable
        {
            get => _solutionAvailable;
            private set
            {
                if (_solutionAvailable == value)
                    return;
                _solutionAvailable = value;
                this.OnPropertyChanged(nameof(CompareWithPreviousSolution));
                this.OnPropertyChanged(nameof(CanPostProcTemp));
                this.OnPropertyChanged(nameof(CanBatchProcTemp));
                this.OnPropertyChanged(nameof(SolutionAvailable));
            }
        }

        private bool _canLoadResults;
        public bool CanLoadResults
        {
            get => _canLoadResults;
            private set
            {
                if (_canLoadResults == value)
                    return;
                _canLoadResults = value;
                this.OnPropertyChanged(nameof(CanLoadResults));
            }
        }

        /// <summary>
        /// True when loaded results are in use, when the solver status has moved past NotOptimized,
        /// or when the last optimization was infeasible. An infeasible run still counts, so a
        /// snapshot can be taken of a failed run.
        /// </summary>
        public bool SnapshotAvailable
        {
            get => _viewModelHelper.UsesLoadedResults || _viewModelHelper.ChangeManagement.SolverStatus.CurrentValue() !=
                   MultiblendSolverStatus.NotOptimized ||
                   _viewModelHelper.ProjectOptimizationStatus == BestmixFormulaOptimizationStatus.Infeasible;
        }

        /// <summary>
        /// Uses the same three conditions as SnapshotAvailable.
        /// </summary>
        public bool CalculateEquationAvailable
        {
            get => _viewModelHelper.UsesLoadedResults || _viewModelHelper.ChangeManagement.SolverStatus.CurrentValue() !=
                   MultiblendSolverStatus.NotOptimized ||
                   _viewModelHelper.ProjectOptimizationStatus == BestmixFormulaOptimizationStatus.Infeasible;
        }

        /// <summary>
        /// Unlike SnapshotAvailable, this ignores UsesLoadedResults and also accepts the Solution
        /// project phase. A project that is NotOptimized but in the Solution phase still gets the
        /// report.
        /// </summary>
        public bool MaterialConsumptionReportAvailable
        {
            get
            {
                return _viewModelHelper.ChangeManagement.SolverStatus.CurrentValue() !=
                       MultiblendSolverStatus.NotOptimized
                       || _viewModelHelper.ProjectOptimizationStatus == BestmixFormulaOptimizationStatus.Infeasible
                       || _viewModelHelper.ChangeManagement.ProjectPhase.CurrentValue() ==
                       FormulaProjectPhase.Solution;
            }
        }

        /// <summary>
        /// Same conditions as MaterialConsumptionReportAvailable.
        /// </summary>
        public bool RecipePriceReportAvailable
        {
            get
            {
                return _viewModelHelper.ChangeManagement.SolverStatus.CurrentValue() !=
                       MultiblendSolverStatus.NotOptimized
                       || _viewModelHelper.ProjectOptimizationStatus == BestmixFormulaOptimizationStatus.Infeasible
                       || _viewModelHelper.ChangeManagement.ProjectPhase.CurrentValue() ==
                       FormulaProjectPhase.Solution;
            }
        }

        /// <summary>
        /// Needs the same result condition as the other reports, plus three license and project
        /// checks: the project is not the multi-dimension type, the subscription plan is not a
        /// starter plan, and the plan is not read-only. A solved project on a starter plan
        /// therefore returns false.
        /// </summary>
        public bool ItemReportAvailable
        {
            get =>
                (_viewModelHelper.ChangeManagement.SolverStatus.CurrentValue() != MultiblendSolverStatus.NotOptimized
                || _viewModelHelper.ProjectOptimizationStatus == BestmixFormulaOptimizationStatus.Infeasible
                || _viewModelHelper.ChangeManagement.ProjectPhase.CurrentValue() ==
                FormulaProjectPhase.Solution)
                && (Entity.ProjectTypeName != BestmixFormulaProjectSpecificType.MultiblendProjectMultiDimension.Name
                    && !FeatureHelper.IsStarterPlan(
                        BestmixSubscriptionPlan.GetByName(ClientContext.Session.PermissionInfo.LicenseInfo
                            .SubscriptionPlanName))
                    && !ClientContext.Session.PermissionInfo.LicenseInfo.SubscriptionPlanReadonly);
        }

        private bool _canLoadConstraints;
        public bool CanLoadConstraints
        {
            get => _canLoadConstraints;
            private set
            {
                if (_canLoadConstraints == value)
                    return;
                _canLoadConstraints = value;
                this.OnPropertyChanged(nameof(CanLoadConstraints));
            }
        }

        private bool _compareWithProduction;
        public bool CompareWithProduction
        {
            get => _compareWithProduction;
            private set
            {
                if (_compareWithProduction == value)
                    return;
                _compareWithProduction = value;
                this.OnPropertyChanged(nameof(CompareWithProduction));
            }
        }

        private bool _compareAnalysisWithProduction;
        public bool CompareAnalysisWithProduction
        {
            get => _compareAnalysisWithProduction;
            private set
            {
                if (_compareAnalysisWithProduction == value)
                    return;
                _compareAnalysisWithProduction = value;
                this.OnPropertyChanged(nameof(CompareAnalysisWithProduction));
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the middle clause reads "status is not Loaded, or
        /// it is Loaded and loaded results are in use". For example, status Loaded with
        /// UsesLoadedResults false gives false even when the entity flag is set and a solution is
        /// available. Infeasible results and a missing solution also rule the comparison out.
        /// </summary>
        public bool CompareWithPreviousSolution
        {
            get
            {
                return Entity.CompareWithPreviousSolution
                       && (_viewModelHelper.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Loaded ||
                           _viewModelHelper.ProjectOptimizationStatus ==
                           BestmixFormulaOptimizationStatus.Loaded && _viewModelHelper.UsesLoadedResults)
                       && _viewModelHelper.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Infeasible
                       && SolutionAvailable;
            }
        }

        /// <summary>
        /// Warns when the working data set has swing enabled and the template says to apply swing
        /// constraints, but the entity is set to calculate without them. A null Entity counts as
        /// calculating with swing constraints, so no warning shows.
        /// </summary>
        public bool ShowSwingOptimizeWarning
        {
            get => Wds.SwingEnabled() &&
                   BestmixApplySwingConstraintsSetting.ApplySwingConstraints(_viewModelHelper.ProjectTemplate
                       ?.ApplySwingConstraintsSettingName) && !(Entity?.CalculateWithSwingConstraints ?? true);
        }

        /// <summary>
        /// This and the next two properties swap text and image on the warning; the Wds setter
        /// notifies all three.
        /// </summary>
        public NorrorelTranslateToken OptimizeToken =>
            ShowSwingOptimizeWarning
                ? BestmixToken.Button_SwingOptimizeWarning
                : BestmixToken.Button_Optimize;

        public NorrorelTranslateToken OptimizeWithCostConstraintsToken =>
            ShowSwingOptimizeWarning
                ? BestmixToken.Button_OptimizeWithCostConstraintsWithoutSwingConstraints
                : BestmixToken.Button_OptimizeWithCostConstraints;

        public NorrorelImage OptimizeImage =>
            ShowSwingOptimizeWarning
                ? BestmixImage.OptimizeWarning
                : BestmixImage.Optimize;

        private bool _isConsolidatedTabSelected;
        public bool IsConsolidatedTabSelected
        {
            get => _isConsolidatedTabSelected;
            private set
            {
                if (_isConsolidatedTabSelected == value)
                    return;
                _isConsolidatedTabSelected = value;
                this.OnPropertyChanged(nameof(IsConsolidatedTabSelected));
            }
        }

        /// <summary>
        /// Get-only, so the collection instance can be set only during construction; filter options
        /// change through its contents.
        /// </summary>
        public NorrorelObservableCollection<ListSite> SitesForFilter { get; }

        private ListSite _selectedSiteForFilter;
        /// <summary>
        /// A new site filter also notifies its display suffix and the header title, which is built
        /// from that suffix.
        /// </summary>
        public ListSite SelectedSiteForFilter
        {
            get => _selectedSiteForFilter;
            set
            {
                if (Equals(_selectedSiteForFilter, value))
                    return;
                _selectedSiteForFilter = value;
                this.OnPropertyChanged(nameof(SiteFilterDisplayValue));
                this.OnPropertyChanged(nameof(DisplayTokenWithEntityState));
                this.OnPropertyChanged(nameof(SelectedSiteForFilter));
            }
        }

        /// <summary>
        /// An Id of -1 stands for "no filter" just as null does. For a site described North, the
        /// suffix is " - &lt;filter-on label&gt; North".
        /// </summary>
        public string SiteFilterDisplayValue
        {
            get
            {
                return SelectedSiteForFilter == null || SelectedSiteForFilter.Id == -1
                    ? ""
                    : " - " + $"{BestmixToken.UILabel_ProjectSiteFilterOn.TokenTranslatedValue} {SelectedSiteForFilter?.DescriptionOrNoDescription}";
            }
        }

        private NorrorelTranslateToken _siteFilterToken;
        public NorrorelTranslateToken SiteFilterToken
        {
            get => _siteFilterToken;
            set
            {
                if (Equals(_siteFilterToken, value))
                    return;
                _siteFilterToken = value;
                this.OnPropertyChanged(nameof(SiteFilterToken));
            }
        }

        /// <summary>
        /// Dimension counterpart of SitesForFilter, likewise fixed after construction.
        /// </summary>
        public NorrorelObservableCollection<ListDimension> DimensionsForFilter { get; }

        private ListDimension _selectedDimensionForFilter;
        /// <summary>
        /// Notifies the dimension suffix and the header title in the same way as
        /// SelectedSiteForFilter.
        /// </summary>
        public ListDimension SelectedDimensionForFilter
        {
            get => _selectedDimensionForFilter;
            set
            {
                if (Equals(_selectedDimensionForFilter, value))
                    return;
                _selectedDimensionForFilter = value;
                this.OnPropertyChanged(nameof(DimensionFilterDisplayValue));
                this.OnPropertyChanged(nameof(DisplayTokenWithEntityState));
                this.OnPropertyChanged(nameof(SelectedDimensionForFilter));
            }
        }

        /// <summary>
        /// Null or Id -1 means no dimension filter and an empty suffix; otherwise the suffix is " -
        /// &lt;dimension-filter-on label&gt; &lt;description&gt;".
        /// </summary>
        public string DimensionFilterDisplayValue
        {
            get
            {
                return SelectedDimensionForFilter == null || SelectedDimensionForFilter.Id == -1
                    ? ""
                    : " - " + $"{BestmixToken.UILabel_ProjectDimensionFilterOn.TokenTranslatedValue} {SelectedDimensionForFilter?.DescriptionOrNoDescription}";
            }
        }

        private NorrorelTranslateToken _dimensionFilterToken;
        public NorrorelTranslateToken DimensionFilterToken
        {
            get => _dimensionFilterToken;
            set
            {
                if (Equals(_dimensionFilterToken, value))
                    return;
                _dimensionFilterToken = value;
                this.OnPropertyChanged(nameof(DimensionFilterToken));
            }
        }

        /// <summary>
        /// Empty when there is no entity or no analysis site id. If the id is set but the
        /// AnalysisSite navigation is null, the label appears with an empty name. No setter in this
        /// file notifies this property.
        /// </summary>
        public string AnalysisSiteDisplayValue
        {
            get
            {
                return Entity?.AnalysisSiteId == null
                    ? ""
                    : " - " + $"{BestmixToken.Field_AnalysisUsedSite.TokenTranslatedValue} {Entity.AnalysisSite?.DescriptionOrNoDescription}";
            }
        }

        public int HeaderLabelWidth { get; }
        /// <summary>
        /// Async void event handler; exceptions after an await are not returned to the event
        /// source. Data counts as available unless the DataNotInSync phase is dirty. Solution
        /// availability is only ever raised here, never cleared: it is set to true when it is
        /// currently false and the Solution phase is not dirty.
        /// </summary>
        public async void ProjectPhaseChanged(object sender, FormulaProjectPhaseChangedEventArgs e)
        {
            bool dataAvailable = !_viewModelHelper.ChangeManagement.ProjectPhase.IsDirty(FormulaProjectPhase.DataNotInSync);
            await DataAvailabilityChanged(dataAvailable);

            if (SolutionAvailable == false &&
                !_viewModelHelper.ChangeManagement.ProjectPhase.IsDirty(FormulaProjectPhase.Solution))
            {
                await SolutionAvailabilityChanged(true);
            }
        }

        /// <summary>
        /// Clears sensitivity only when the status leaves Solved. Solved to Solved, or any move
        /// that does not start from Solved, clears nothing. The extra-information view model is
        /// told about the edit on every status change.
        /// </summary>
        private async void SolverStatusChanged(object sender, MultiblendSolverStatusChangedEventArgs e)
        {
            var solverStatusChangedFromSolved =
                e.OldStatus == MultiblendSolverStatus.Solved && e.CurrentStatus != e.OldStatus;
            if (solverStatusChangedFromSolved)
            {
                await ClearAllSensitivity();
            }

            FormulaMultiblendExtraInformationViewModel?.OnAfterFormulaEdited();
        }

        /// <summary>
        /// The shared clear-sensitivity function, called with null state, is awaited before each
        /// child view model clears its own sensitivity. Child view models that are null are
        /// skipped.
        /// </summary>
        private async Task ClearAllSensitivity()
        {
            await _viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction
                .RecipeMultiblendClearSensitivity, null);
            FormulaMultiblendFormulasViewModel?.ClearSensitivity();
            FormulaMultiblendMaterialsViewModel?.ClearSensitivity();
            FormulaMultiblendConsolidatedMaterialsViewModel?.ClearSensitivity();
            FormulaMultiblendExternalConstraintsViewModel?.ClearSensitivity();
            FormulaMultiblendNutrientsViewModel?.ClearSensitivity();
        }
    }

}
