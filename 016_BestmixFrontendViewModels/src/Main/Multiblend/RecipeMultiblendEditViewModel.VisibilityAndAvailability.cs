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
        public override NorrorelTranslateToken DisplayTokenWithEntityState
        {
            // The title is the base title followed by the site, dimension and analysis-site
            // suffixes, in that order. Each suffix is an empty string when its filter is not set,
            // so with no filters the title equals the base title. A site filter only gives "Base -
            // <site label> <site>".
            get => ((string) base.DisplayTokenWithEntityState
                   + SiteFilterDisplayValue
                   + DimensionFilterDisplayValue
                   + AnalysisSiteDisplayValue).AsToken();
        }

        /// <summary>
        /// Raises a change notification for the composed title so that bindings re-read it after
        /// something outside the filter setters changes a suffix.
        /// </summary>
        private void RefreshDisplayTokenWithEntityState()
        {
            NotifyOfPropertyChange(() => DisplayTokenWithEntityState);
        }
        
        private RecipeMultiblendMaterialsViewModel asgn;
        public RecipeMultiblendMaterialsViewModel FormulaMultiblendMaterialsViewModel
        {
            get => asgn;
            set
            {
                // The equality guard stops a change notification from being raised when the same
                // view-model is assigned again.
                if (Equals(asgn, value))
                    return;
                asgn = value;
                this.OnPropertyChanged(nameof(FormulaMultiblendMaterialsViewModel));
            }
        }
        private RecipeMultiblendConsolidatedMaterialsViewModel asgo;
        public RecipeMultiblendConsolidatedMaterialsViewModel FormulaMultiblendConsolidatedMaterialsViewModel
        {
            get => asgo;
            set
            {
                if (Equals(asgo, value))
                    return;
                asgo = value;
                this.OnPropertyChanged(nameof(FormulaMultiblendConsolidatedMaterialsViewModel));
            }
        }
        private RecipeMultiblendNutrientsViewModel asgp;
        public RecipeMultiblendNutrientsViewModel FormulaMultiblendNutrientsViewModel
        {
            get => asgp;
            set
            {
                if (Equals(asgp, value))
                    return;
                asgp = value;
                this.OnPropertyChanged(nameof(FormulaMultiblendNutrientsViewModel));

            }
        }
        private RecipeMultiblendExternalConstraintsViewModel asgq;
        public RecipeMultiblendExternalConstraintsViewModel FormulaMultiblendExternalConstraintsViewModel
        {
            get => asgq;
            set
            {
                if (Equals(asgq, value))
                    return;
                asgq = value;
                this.OnPropertyChanged(nameof(FormulaMultiblendExternalConstraintsViewModel));

            }
        }
        private RecipeMultiblendParametersOverviewViewModel asgr;
        public RecipeMultiblendParametersOverviewViewModel FormulaMultiblendParametersOverviewViewModel
        {
            get => asgr;
            set
            {
                if (Equals(asgr, value))
                    return;
                asgr = value;
                this.OnPropertyChanged(nameof(FormulaMultiblendParametersOverviewViewModel));

            }
        }
        private RecipeMultiblendExtraInformationViewModel asgs;
        public RecipeMultiblendExtraInformationViewModel FormulaMultiblendExtraInformationViewModel
        {
            get => asgs;
            set
            {
                if (Equals(asgs, value))
                    return; 
                asgs = value;
                this.OnPropertyChanged(nameof(FormulaMultiblendExtraInformationViewModel));

            }
        }

        public bool IsParametersVisible
        {
            // A tab is shown only when the user has the function permission and the project
            // template marks the tab visible. A template that is not a FormulaProjectTemplate, or
            // one without template or tab settings, reaches "?? false" and hides the tab.
            get => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendEdit_Tab_Parameters, false) &&
                   ((_viewModelHelper.ProjectTemplate as FormulaProjectTemplate)?.TemplateSettings?.TabSettings?.IsTabVisible(
                       Bestmix.Domain.NorrorelEnums.TabKeys.FormulaProjectTabKey.Parameters.Name) ??
                   false);
        }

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

        public bool IsExtraConstraintsVisible
        {
            get => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendEdit_Tab_ConsolidatedExternalConstraints, false) &&
                   ((_viewModelHelper.ProjectTemplate as FormulaProjectTemplate)?.TemplateSettings?.TabSettings?.IsTabVisible(
                       Bestmix.Domain.NorrorelEnums.TabKeys.FormulaProjectTabKey.ConsolidatedExternalConstraints.Name) ??
                   false);
        }

        public bool IsParametersOverviewVisible
        {
            get => Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeMultiblendEdit_Tab_Overview, false) &&
                   ((_viewModelHelper.ProjectTemplate as FormulaProjectTemplate)?.TemplateSettings?.TabSettings?.IsTabVisible(
                       Bestmix.Domain.NorrorelEnums.TabKeys.FormulaProjectTabKey.Overview.Name) ??
                   false);
        }
        private IRelatedData asgt;
        public IRelatedData RelatedData
        {
            get => asgt;
            set
            {
                if (Equals(asgt, value))
                    return;
                asgt = value;
                this.OnPropertyChanged(nameof(RelatedData));
            }
        }
        private WorkingDataSet asgu;
        public WorkingDataSet Wds
        {
            get => asgu;
            set
            {
                if (Equals(asgu, value))
                    return;
                asgu = value;
                // ShowSwingOptimizeWarning reads Wds, so the warning and the optimize token,
                // cost-constraints token and image that depend on it are notified along with Wds.
                this.OnPropertyChanged(nameof(ShowSwingOptimizeWarning));
                this.OnPropertyChanged(nameof(OptimizeToken));
                this.OnPropertyChanged(nameof(OptimizeWithCostConstraintsToken));
                this.OnPropertyChanged(nameof(OptimizeImage));
                this.OnPropertyChanged(nameof(Wds));

            }
        }

        protected override string DetailLine
        {
            get
            {
                string text1 = $"<b>{Entity.Code} - {Entity.DescriptionOrNoDescription}</b>";
                string text2;
                // A CustomerId of -1 gives no customer suffix. Otherwise the suffix is added, and
                // a null Customer still yields the translated label with an empty description.
                if (Entity.CustomerId != -1)
                    text2 = string.Format("<i> ({0} {1})</i>",
                        BestmixToken.Field_Customer.TokenTranslatedValue,
                        Entity.Customer?.DescriptionOrNoDescription);
                else
                    text2 = string.Empty;
                return text1 + text2;
            }
        }

        private bool asgv;
        public bool DataAvailable
        {
            get => asgv;
            private set
            {
                if (asgv == value)
                    return;
                asgv = value;
                this.OnPropertyChanged(nameof(DataAvailable));
            }
        }

        /// <summary>
        /// Assigns only on a real change and finishes synchronously with a completed task, so
        /// awaiting it never yields.
        /// </summary>
        public Task DataAvailabilityChanged(bool available)
        {
            if (DataAvailable != available)
                DataAvailable = available;
            return Task.CompletedTask;
        }

        private bool asgw;
        public bool SolutionAvailable
        {
            get => asgw;
            private set
            {
                if (asgw == value)
                    return;
                asgw = value;
                // CompareWithPreviousSolution and the CanPostProcTemp and CanBatchProcTemp flags
                // depend on SolutionAvailable, so they are re-notified before the property itself.
                this.OnPropertyChanged(nameof(CompareWithPreviousSolution));
                this.OnPropertyChanged(nameof(CanPostProcTemp));
                this.OnPropertyChanged(nameof(CanBatchProcTemp));
                this.OnPropertyChanged(nameof(SolutionAvailable));
            }
        }

        private bool asgx;
        public bool CanLoadResults
        {
            get => asgx;
            private set
            {
                if (asgx == value)
                    return;
                asgx = value;
                this.OnPropertyChanged(nameof(CanLoadResults));
            }
        }

        public bool SnapshotAvailable
        {
            // A snapshot is possible once results are loaded, the solver status has left
            // NotSolved, or the optimization is Infeasible, so an infeasible run can still be
            // inspected.
            get => _viewModelHelper.UsesLoadedResults || _viewModelHelper.ChangeManagement.SolverStatus.CurrentValue() !=
                   MultiblendSolverStatus.NotOptimized ||
                   _viewModelHelper.ProjectOptimizationStatus == BestmixFormulaOptimizationStatus.Infeasible;
        }

        public bool CalculateEquationAvailable
        {
            // These conditions are the same as for SnapshotAvailable.
            get => _viewModelHelper.UsesLoadedResults || _viewModelHelper.ChangeManagement.SolverStatus.CurrentValue() !=
                   MultiblendSolverStatus.NotOptimized ||
                   _viewModelHelper.ProjectOptimizationStatus == BestmixFormulaOptimizationStatus.Infeasible;
        }

        public bool MaterialConsumptionReportAvailable
        {
            get
            {
                // Unlike the snapshot conditions, loaded results alone do not enable this report.
                // A project whose phase is Calculated does.
                return _viewModelHelper.ChangeManagement.SolverStatus.CurrentValue() !=
                       MultiblendSolverStatus.NotOptimized
                       || _viewModelHelper.ProjectOptimizationStatus == BestmixFormulaOptimizationStatus.Infeasible
                       || _viewModelHelper.ChangeManagement.ProjectPhase.CurrentValue() ==
                       FormulaProjectPhase.Solution;
            }
        }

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

        public bool ItemReportAvailable
        {
            // This needs the same solved, infeasible or calculated condition as the other reports,
            // and also excludes multi-dimension projects, starter subscription plans and read-only
            // subscriptions.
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

        private bool asgy;
        public bool CanLoadConstraints
        {
            get => asgy;
            private set
            {
                if (asgy == value)
                    return;
                asgy = value;
                this.OnPropertyChanged(nameof(CanLoadConstraints));
            }
        }

        private bool asgz;
        public bool CompareWithProduction
        {
            get => asgz;
            private set
            {
                if (asgz == value)
                    return;
                asgz = value;
                this.OnPropertyChanged(nameof(CompareWithProduction));
            }
        }

        private bool asha;
        public bool CompareAnalysisWithProduction
        {
            get => asha;
            private set
            {
                if (asha == value)
                    return;
                asha = value;
                this.OnPropertyChanged(nameof(CompareAnalysisWithProduction));
            }
        }

        public bool CompareWithPreviousSolution
        {
            get
            {
                // Comparison needs the entity flag and an available solution, and is off for
                // infeasible runs. A Loaded status only qualifies when loaded results are in use.
                // For example, Loaded with UsesLoadedResults false gives false.
                return Entity.CompareWithPreviousSolution
                       && (_viewModelHelper.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Loaded ||
                           _viewModelHelper.ProjectOptimizationStatus ==
                           BestmixFormulaOptimizationStatus.Loaded && _viewModelHelper.UsesLoadedResults)
                       && _viewModelHelper.ProjectOptimizationStatus != BestmixFormulaOptimizationStatus.Infeasible
                       && SolutionAvailable;
            }
        }

        public bool ShowSwingOptimizeWarning
        {
            // The warning shows when swing is enabled in Wds, the template setting applies swing
            // constraints, and the entity does not calculate with swing constraints. A null Entity
            // falls back to true, so no warning is shown.
            get => Wds.SwingEnabled() &&
                   BestmixApplySwingConstraintsSetting.ApplySwingConstraints(_viewModelHelper.ProjectTemplate
                       ?.ApplySwingConstraintsSettingName) && !(Entity?.CalculateWithSwingConstraints ?? true);
        }

        /// <summary>
        /// The button text, the cost-constraints text and the image all switch together on the same
        /// warning flag.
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

        private bool ashb;
        public bool IsConsolidatedTabSelected
        {
            get => ashb;
            private set
            {
                if (ashb == value)
                    return;
                ashb = value;
                this.OnPropertyChanged(nameof(IsConsolidatedTabSelected));
            }
        }

        public NorrorelObservableCollection<ListSite> SitesForFilter { get; }

        private ListSite ashc;
        public ListSite SelectedSiteForFilter
        {
            get => ashc;
            set
            {
                if (Equals(ashc, value))
                    return;
                // The suffix and the composed title are notified as well, because both read the
                // selected site.
                ashc = value;
                this.OnPropertyChanged(nameof(SiteFilterDisplayValue));
                this.OnPropertyChanged(nameof(DisplayTokenWithEntityState));
                this.OnPropertyChanged(nameof(SelectedSiteForFilter));
            }
        }

        public string SiteFilterDisplayValue
        {
            get
            {
                // A null selection or an Id of -1 gives no suffix. The second null-conditional
                // after this check does not change the result.
                return SelectedSiteForFilter == null || SelectedSiteForFilter.Id == -1
                    ? ""
                    : " - " + $"{BestmixToken.UILabel_ProjectSiteFilterOn.TokenTranslatedValue} {SelectedSiteForFilter?.DescriptionOrNoDescription}";
            }
        }

        private NorrorelTranslateToken ashd;
        public NorrorelTranslateToken SiteFilterToken
        {
            get => ashd;
            set
            {
                if (Equals(ashd, value))
                    return;
                ashd = value;
                this.OnPropertyChanged(nameof(SiteFilterToken));
            }
        }

        public NorrorelObservableCollection<ListDimension> DimensionsForFilter { get; }

        private ListDimension ashe;
        public ListDimension SelectedDimensionForFilter
        {
            get => ashe;
            set
            {
                if (Equals(ashe, value))
                    return;
                // The suffix and the composed title are notified as well, because both read the
                // selected dimension.
                ashe = value;
                this.OnPropertyChanged(nameof(DimensionFilterDisplayValue));
                this.OnPropertyChanged(nameof(DisplayTokenWithEntityState));
                this.OnPropertyChanged(nameof(SelectedDimensionForFilter));
            }
        }

        public string DimensionFilterDisplayValue
        {
            get
            {
                // A null selection or an Id of -1 gives no dimension suffix.
                return SelectedDimensionForFilter == null || SelectedDimensionForFilter.Id == -1
                    ? ""
                    : " - " + $"{BestmixToken.UILabel_ProjectDimensionFilterOn.TokenTranslatedValue} {SelectedDimensionForFilter?.DescriptionOrNoDescription}";
            }
        }

        private NorrorelTranslateToken ashf;
        public NorrorelTranslateToken DimensionFilterToken
        {
            get => ashf;
            set
            {
                if (Equals(ashf, value))
                    return;
                ashf = value;
                this.OnPropertyChanged(nameof(DimensionFilterToken));
            }
        }

        public string AnalysisSiteDisplayValue
        {
            get
            {
                // A null Entity or a null AnalysisSiteId gives no suffix. A set id whose
                // AnalysisSite is null still adds the label with an empty description.
                return Entity?.AnalysisSiteId == null
                    ? ""
                    : " - " + $"{BestmixToken.Field_AnalysisUsedSite.TokenTranslatedValue} {Entity.AnalysisSite?.DescriptionOrNoDescription}";
            }
        }

        public int HeaderLabelWidth { get; }
        /// <summary>
        /// This is async void because it is an event handler. Exceptions thrown after an await are
        /// not returned to the raiser.
        /// </summary>
        public async void ProjectPhaseChanged(object sender, FormulaProjectPhaseChangedEventArgs e)
        {
            // Data counts as available when IsDirty(Created) returns false for the project phase,
            // and this is re-evaluated on every phase change.
            bool dataAvailable = !_viewModelHelper.ChangeManagement.ProjectPhase.IsDirty(FormulaProjectPhase.DataNotInSync);
            await DataAvailabilityChanged(dataAvailable);

            // This can only switch the solution to available. It never clears the solution, and it
            // calls SolutionAvailabilityChanged only when the solution is currently unavailable
            // and IsDirty(Calculated) is false.
            if (SolutionAvailable == false &&
                !_viewModelHelper.ChangeManagement.ProjectPhase.IsDirty(FormulaProjectPhase.Solution))
            {
                await SolutionAvailabilityChanged(true);
            }
        }

        private async void SolverStatusChanged(object sender, MultiblendSolverStatusChangedEventArgs e)
        {
            // Sensitivity is cleared only on a move away from Solved. A Solved-to-Solved
            // notification, or any move into Solved, keeps it.
            var solverStatusChangedFromSolved =
                e.OldStatus == MultiblendSolverStatus.Solved && e.CurrentStatus != e.OldStatus;
            if (solverStatusChangedFromSolved)
            {
                await ClearAllSensitivity();
            }

            // The extra information view is refreshed on every status change, whether or not
            // sensitivity was cleared.
            FormulaMultiblendExtraInformationViewModel?.OnAfterFormulaEdited();
        }

        private async Task ClearAllSensitivity()
        {
            // The shared clear function is awaited first, and then each child view-model is
            // cleared. The null-conditionals skip tabs whose view-models have not been created.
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
