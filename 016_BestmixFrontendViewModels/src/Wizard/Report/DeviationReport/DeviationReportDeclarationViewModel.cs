/*
 * Runs the declaration tab of a deviation report, comparing the ingredient-list labeling details
 * stored on a source formula with those on a target formula. Build creates the view model and
 * awaits InitializeGrid, which sets up the tree-navigation grid and fetches tree rows from the
 * server for a Recipe or Product source. Selecting a tree row fetches its labeling component,
 * rebuilds the details grid for that component's QUID rule, and fills DeclarationRows from source
 * detail rows matched to target rows by DomainKey. ApplyFilter sets a fixed filter that the
 * details grid reads through a delegate. GetAllDeclarationRows repeats the row building for every
 * tree row to feed a report, moving SelectedTreeViewRow through the rows as it goes.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Formulas.Deviation;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Formulas.CompareRecipe;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;

namespace Bestmix.Frontend.ViewModels.Wizard.Report.DeviationReport
{
    /// <summary>
    /// Overrides the base tab's RebuildGrid, RepopulateRowsForGrid and ApplyFilter hooks. The
    /// selected tree row and the selected labeling component are the shared state that every grid
    /// and row builder below reads.
    /// </summary>
    public class DeviationReportDeclarationViewModel : DeviationReportTabViewModelBase
    {
        private readonly ISharedConfiguration _sharedState;
        /// <summary>
        /// Built from ClientContext in the constructor; in this class only its
        /// CompositionDisplayTypeName is read, to choose between the percentage and batch wording
        /// in the deviation column headers.
        /// </summary>
        private readonly WorkingDataSet _wds;
        /// <summary>
        /// Quantity specified in User Settings
        /// </summary>
        private readonly int _compositionDecimals;
        /// <summary>
        /// Source recipe or product used to get details
        /// </summary>
        private Formula SourceFormula;
        /// <summary>
        /// Target recipe or product used to get difference details in percentage difference
        /// </summary>
        private Formula TargetFormula;
        /// <summary>
        /// Highest priority id found on the target's detail rows during the last details-grid
        /// build; zero means no priority columns were created, which hides the priority band
        /// through IsPriorityBandVisible.
        /// </summary>
        private int _maxPriorityId;

        /// <summary>
        /// Passed as the field identifier to every dynamically created priority column, so all of
        /// those columns share this one identifier.
        /// </summary>
        public const string PriorityColumnNameIdentifier = "Priority";
        /// <summary>
        /// Band that holds the priority columns under the total-weight rule; it is recreated on
        /// each details-grid build and must be assigned before CreatePriorityColumn runs, because
        /// that method reads it.
        /// </summary>
        private NorrorelGridBand _priorityGridBand;
        /// <summary>
        /// Band that receives the priority columns under the rehydrated-weight rule; it is assigned
        /// in that branch before the priority loop, which places the columns into it.
        /// </summary>
        private NorrorelGridBand _rehydratedGridBand;


        /// <summary>
        /// Stores the inputs and reads the composition-decimals user setting, but loads no data.
        /// Use Build so the tree grid and its rows are ready before the view binds.
        /// </summary>
        public DeviationReportDeclarationViewModel(ISharedConfiguration sharedstate,
            Formula sourceRecipe,
            Formula targetRecipe) 
        {
            _sharedState = sharedstate;
            var setting = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);
            // When no setting is stored, 4 decimals are used; a stored JSON value such as 3 gives
            // 3 decimals for every numeric column created below.
            _compositionDecimals = setting == null ? 4 : setting.FromJson<int>();
            _wds = new WorkingDataSet(ClientContext);
            SourceFormula = sourceRecipe;
            TargetFormula = targetRecipe;
        }


        /// <summary>
        /// Async factory, because a constructor cannot await. It returns only after InitializeGrid
        /// has fetched the tree rows.
        /// </summary>
        public static async Task<DeviationReportDeclarationViewModel> Build(ISharedConfiguration sharedstate,
            Formula sourceRecipe,
            Formula targetRecipe)
        {
            var vm = new DeviationReportDeclarationViewModel(sharedstate, sourceRecipe, targetRecipe);
            await vm.InitializeGrid();

            return vm;
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Declaration;

        private NorrorelGridContext<ListIngredientsSettingsLabelDefinitionTreeViewRow> _listIngredientNavigationContext;
        /// <summary>
        /// Context for the left-hand tree grid, created by CreateLabelDefinitionNavigationContext.
        /// A change is raised only when a different instance is assigned.
        /// </summary>
        public NorrorelGridContext<ListIngredientsSettingsLabelDefinitionTreeViewRow> ListIngredientNavigationContext
        {
            get { return _listIngredientNavigationContext; }
            set
            {
                if (Equals(_listIngredientNavigationContext, value)) return;
                _listIngredientNavigationContext = value;
                OnPropertyChanged(nameof(ListIngredientNavigationContext));
            }
        }

        /// <summary>
        /// List of data used for hierarchical tree view
        /// </summary>
        private List<ListIngredientsSettingsLabelDefinitionTreeViewRow> _treeViewRows;
        /// <summary>
        /// Assigning a new list also raises NoDetailsToken, because that token depends on whether
        /// the list has any items.
        /// </summary>
        public List<ListIngredientsSettingsLabelDefinitionTreeViewRow> TreeViewRows
        {
            get { return _treeViewRows; }
            set
            {
                if (Equals(_treeViewRows, value)) return;
                _treeViewRows = value;
                OnPropertyChanged(nameof(NoDetailsToken));
                OnPropertyChanged(nameof(TreeViewRows));
            }
        }

        /// <summary>
        /// One item of the data used for hierarchical tree
        /// </summary>
        private ListIngredientsSettingsLabelDefinitionTreeViewRow _selectedTreeViewRow;
        /// <summary>
        /// Every blob lookup and row builder reads this row. GetAllDeclarationRows also reassigns
        /// it for each tree row in turn, so the value changes while a report is being built.
        /// </summary>
        public ListIngredientsSettingsLabelDefinitionTreeViewRow SelectedTreeViewRow
        {
            get { return _selectedTreeViewRow; }
            set
            {
                if (Equals(_selectedTreeViewRow, value)) return;
                _selectedTreeViewRow = value;
                OnPropertyChanged(nameof(SelectedTreeViewRow));
            }
        }

        private LabelingComponentDto _selectedLabelingComponent;
        /// <summary>
        /// Its QuidRule chooses both the details-grid layout and the Value column binding.
        /// CreateDeclarationDetailContext dereferences it, so it must be set before that call, as
        /// SelectedHierarchyItemChanged does.
        /// </summary>
        public LabelingComponentDto SelectedLabelingComponent
        {
            get { return _selectedLabelingComponent; }
            set
            {
                if (Equals(_selectedLabelingComponent, value)) return;
                _selectedLabelingComponent = value;
                OnPropertyChanged(nameof(SelectedLabelingComponent));
            }
        }
        /// <summary>
        /// Returns the hint token when the tree has rows, and the empty token when TreeViewRows is
        /// null or has no items.
        /// </summary>
        public NorrorelTranslateToken NoDetailsToken
        {
            get
            {
                return !TreeViewRows.IsNullOrEmpty() ? BestmixToken.Field_ProcisionClickInTheLeftPaneOnCompositionComponent
                    : NorrorelTranslateToken.Empty;
            }
        }

        private NorrorelGridContext<DeviationRecipeDeclarationRow> _detailsGridContext;
        /// <summary>
        /// A new instance is assigned on every relevant tree selection, after the old instance's
        /// layout has been saved.
        /// </summary>
        public NorrorelGridContext<DeviationRecipeDeclarationRow> DetailsGridContext
        {
            get { return _detailsGridContext; }
            set
            {
                if (Equals(_detailsGridContext, value)) return;
                _detailsGridContext = value;
                OnPropertyChanged(nameof(DetailsGridContext));
            }
        }

        private NorrorelFilter<DeviationRecipeDeclarationRow> _fixedFilter;
        /// <summary>
        /// Only ApplyFilter sets this. The details grid reads it through its DynamicFixedFilter
        /// delegate, so a new filter takes effect without rebuilding the grid context.
        /// </summary>
        public NorrorelFilter<DeviationRecipeDeclarationRow> FixedFilter
        {
            get { return _fixedFilter; }
            private set
            {
                if (Equals(_fixedFilter, value)) return;
                _fixedFilter = value;
                OnPropertyChanged(nameof(FixedFilter));
            }
        }

        private DeviationRecipeDeclarationRowCollection _declarationRows;
        /// <summary>
        /// Created once in InitializeGrid. CreateDetailRows replaces its contents rather than the
        /// instance, so the details grid's DynamicItems delegate keeps returning the same
        /// collection.
        /// </summary>
        public DeviationRecipeDeclarationRowCollection DeclarationRows
        {
            get { return _declarationRows; }
            private set
            {
                if (Equals(_declarationRows, value)) return;
                _declarationRows = value;
                OnPropertyChanged(nameof(DeclarationRows));
            }
        }

        private bool _detailsVisible;
        /// <summary>
        /// GetOrCreateLabelingComponent sets this to true for rows that have a layout component and
        /// to false for top-level rows without one. It decides whether a selection rebuilds the
        /// details grid.
        /// </summary>
        public bool DetailsVisible
        {
            get { return _detailsVisible; }
            set
            {
                if (_detailsVisible == value) return;
                _detailsVisible = value;
                OnPropertyChanged(nameof(DetailsVisible));
            }
        }

        private bool _showFilter;
        /// <summary>
        /// Set to false for the evaporated-weight rule and for top-level rows, and to true for the
        /// other rules whenever details are shown.
        /// </summary>
        public bool ShowFilter
        {
            get { return _showFilter; }
            set
            {
                if (_showFilter == value) return;
                _showFilter = value;
                OnPropertyChanged(nameof(ShowFilter));
            }
        }

        private bool _quidRuleMessageVisible;
        /// <summary>
        /// Shown only for the evaporated-weight rule; in the other cases where details are shown it
        /// is the inverse of ShowFilter.
        /// </summary>
        public bool QuidRuleMessageVisible
        {
            get { return _quidRuleMessageVisible; }
            set
            {
                if (_quidRuleMessageVisible == value) return;
                _quidRuleMessageVisible = value;
                OnPropertyChanged(nameof(QuidRuleMessageVisible));
            }
        }

        /// <summary>
        /// True once at least one positive priority id has been found. The priority band's dynamic
        /// visibility lambda reads it lazily, after the priority loop has set _maxPriorityId.
        /// </summary>
        public bool IsPriorityBandVisible => _maxPriorityId > 0 ? true : false;

        private bool _isAbsoluteDeviationVisible;
        /// <summary>
        /// The setter also raises IsAbsoluteDeviationMinMaxVisible, because that property only
        /// mirrors this one.
        /// </summary>
        public bool IsAbsoluteDeviationVisible
        {
            get { return _isAbsoluteDeviationVisible; }
            private set
            {
                if (_isAbsoluteDeviationVisible == value) return;
                _isAbsoluteDeviationVisible = value;
                OnPropertyChanged(nameof(IsAbsoluteDeviationMinMaxVisible));
                OnPropertyChanged(nameof(IsAbsoluteDeviationVisible));
            }
        }

        private bool _isPercentualDeviationVisible;
        /// <summary>
        /// Like the absolute flag above, the setter also raises the MinMax alias that mirrors this
        /// value.
        /// </summary>
        public bool IsPercentualDeviationVisible
        {
            get { return _isPercentualDeviationVisible; }
            private set
            {
                if (_isPercentualDeviationVisible == value) return;
                _isPercentualDeviationVisible = value;
                OnPropertyChanged(nameof(IsPercentualDeviationMinMaxVisible));
                OnPropertyChanged(nameof(IsPercentualDeviationVisible));
            }
        }

        /// <summary>
        /// These aliases are what the deviation columns' WithDynamicIsVisible lambdas read in every
        /// rule branch.
        /// </summary>
        public bool IsAbsoluteDeviationMinMaxVisible => IsAbsoluteDeviationVisible;
        public bool IsPercentualDeviationMinMaxVisible => IsPercentualDeviationVisible;

        #region Overload
        /// <summary>
        /// Builds only the tree navigation context; the details grid is built later, once a tree
        /// row is selected.
        /// </summary>
        protected override void RebuildGrid()
        {
            CreateLabelDefinitionNavigationContext();
        }

        /// <summary>
        /// Fetches tree rows only when none are loaded yet, so repeated calls do not query the
        /// server again.
        /// </summary>
        protected override async Task RepopulateRowsForGrid()
        {
            if (TreeViewRows.IsNullOrEmpty())
            {
                await GetOrCreateTreeViewRows();
            }
        }

        /// <summary>
        /// Order matters here: first the navigation context, then the row collection, so that it
        /// exists before any selection fills it, and finally the tree rows are fetched.
        /// </summary>
        public async Task InitializeGrid()
        {
            RebuildGrid();

            DeclarationRows = new DeviationRecipeDeclarationRowCollection();
            await RepopulateRowsForGrid();
        }

        /// <summary>
        /// Does nothing beyond awaiting the base activation.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();
        }

        /// <summary>
        /// The percentage flag is set before the absolute one, and each setter raises its own names
        /// only when the value changes. The two explicit notifications refresh the MinMax aliases
        /// even when neither value changed. No asynchronous work is done here, so it awaits an
        /// already completed task.
        /// </summary>
        public async Task SetDeviationType(bool absoluteDeviationVisible, bool percentualDeviationVisible)
        {
            IsPercentualDeviationVisible = percentualDeviationVisible;
            IsAbsoluteDeviationVisible = absoluteDeviationVisible;

            NotifyOfPropertyChange("IsAbsoluteDeviationMinMaxVisible");
            NotifyOfPropertyChange("IsPercentualDeviationMinMaxVisible");

            await Task.CompletedTask;
        }
        #endregion

        /// <summary>
        /// Builds the details grid for SelectedLabelingComponent.QuidRule. The Description and
        /// Value columns are common to all rules, and each rule then adds its own bands, min/max,
        /// deviation and priority columns plus its own layout key. An unknown rule name throws
        /// NotImplementedException.
        /// </summary>
        private NorrorelGridContext<DeviationRecipeDeclarationRow> CreateDeclarationDetailContext()
        {
            var ctx = new NorrorelGridContext<DeviationRecipeDeclarationRow>()
            {
                GridBands = new NorrorelObservableCollection<NorrorelGridBand>()
            };

            // Chooses the wording passed into the deviation column header: percentage when
            // compositions are displayed in percent, batch otherwise.
            var percentageBatch = _wds.CompositionDisplayTypeName == BestmixCompositionDisplayType.InPercent.Name
                ? BestmixToken.Field_Percentage : BestmixToken.Field_Batch;

            ctx.AddFieldLabelRichText(NorrorelTranslateToken.Field_Description, _ => _.Description, NorrorelTextStyle.Bold)
                .WithApplyRichTextStyle(NorrorelTextStyle.Bold)
                .WithIsHighlighted<ListOfIngredientDetailRow>(x => x.FullAllergenHighlight).WithIsOneWayBinding();

            // The Value column binds by property name, and that name depends on the rule, as
            // resolved by GetValueFieldBindingPath.
            var valueFieldBindingPath = GetValueFieldBindingPath(SelectedLabelingComponent.QuidRule);
            ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Value, valueFieldBindingPath, false, _compositionDecimals)
                .WithIsOneWayBinding();

            // Rule names are compared as strings against nameof of the rule members, so the case
            // labels must match the names the server puts in QuidRule.
            switch (SelectedLabelingComponent.QuidRule)
            {
                case nameof(BestmixQuidRule.IngoingWeightOverTotalWeight):
                    {
                        #region Fields outside of any band
                        // Moves the Description and Value columns into a band with no header, so
                        // that every column belongs to some band once bands exist.
                        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken).WithAllowMoving(true);
                        ctx.GridFields.ForEach(x => x.Band = emptyBand);
                        ctx.GridBands.Add(emptyBand);

                        var deviationBand = new NorrorelGridBand(BestmixToken.Field_MinimumMaximum)
                            .WithAllowMoving(true)
                            .WithIsDynamic(true);
                        ctx.GridBands.Add(deviationBand);

                        // Minimum and maximum come from the target formula, already scaled by 100
                        // in CreateDetailRow.
                        ctx.AddFieldNumeric(NorrorelTranslateToken.Minimum, _ => _.VisualMinimum, false, _compositionDecimals).WithIsSortable().WithAllowMoving().WithBand(deviationBand);
                        ctx.AddFieldNumeric(NorrorelTranslateToken.Maximum, _ => _.VisualMaximum, false, _compositionDecimals).WithIsSortable().WithAllowMoving().WithBand(deviationBand);
                        #endregion

                        #region Deviation Fields
                        ctx.AddFieldNumeric(BestmixToken.UiLabel_Deviation, _ => _.AbsoluteDeviationMinMax, false, _compositionDecimals)
                            .WithIsSortable()
                            .WithAllowMoving()
                            .WithBand(deviationBand)
                            .WithDynamicIsVisible(() => IsAbsoluteDeviationMinMaxVisible);
                        ctx.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(percentageBatch), _ => _.PercentualDeviationMinMax, false, _compositionDecimals)
                            .WithIsSortable()
                            .WithAllowMoving()
                            .WithBand(deviationBand)
                            .WithDynamicIsVisible(() => IsPercentualDeviationMinMaxVisible);
                        #endregion

                        #region Priority Definition Column Identifiers
                        // Visibility is evaluated dynamically because _maxPriorityId is only known
                        // after the loop below has run.
                        _priorityGridBand = new NorrorelGridBand(BestmixToken.Field_Priority)
                            .WithAllowMoving()
                            .WithIsDynamic(true)
                            .WithDynamicIsVisible(() => IsPriorityBandVisible);
                        ctx.GridBands.Add(_priorityGridBand);

                        // Reset first, so that a previous selection's maximum cannot keep the band
                        // visible.
                        _maxPriorityId = 0;
                        var labelingListOfIngredientDetails = GetDetailsSelectedRowFromBlob(TargetFormula);
                        if (labelingListOfIngredientDetails != null)
                        {
                            // Distinct ids in ascending order give one column per priority, left
                            // to right. For example, rows with priorities {3,1} and {1} give
                            // [1,3]: two columns and a _maxPriorityId of 3.
                            var priorityIds = labelingListOfIngredientDetails.DetailRows.SelectMany(x => x.Priorities).Select(x => x.Id).Distinct()
                            .OrderBy(x => x).ToList();

                            foreach (var priorityId in priorityIds)
                            {
                                CreatePriorityColumn(ctx, priorityId, BestmixQuidRule.IngoingWeightOverTotalWeight);
                                if (priorityId > _maxPriorityId)
                                {
                                    _maxPriorityId = priorityId;
                                }
                            }
                        }
                        #endregion

                        // Each rule saves its column layout under its own user-setting key, so the
                        // layouts of the different rules never overwrite each other.
                        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.DeviationReport_Declaration_DetailGridLayoutWithTotalWeight);
                        break;
                    }
                // Rehydrated rule: four bands (unlabelled, rehydrated, non-water rehydrated and
                // non-water value), each with its own value, min/max and deviation columns.
                case nameof(BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight):
                    {
                        #region Fields outside of any band
                        var emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken).WithAllowMoving(true);
                        ctx.GridFields.ForEach(x => x.Band = emptyBand);
                        ctx.GridBands.Add(emptyBand);

                        // Assigned before the priority loop below, because CreatePriorityColumn
                        // puts the priority columns of this rule into this band.
                        _rehydratedGridBand = new NorrorelGridBand(BestmixToken.Field_Rehydrated).WithAllowMoving(true);
                        ctx.GridBands.Add(_rehydratedGridBand);

                        var percentattageRehydratedBand = new NorrorelGridBand(BestmixToken.Field_NonWaterRehydrated)
                        .WithAllowMoving(true);
                        ctx.GridBands.Add(percentattageRehydratedBand);

                        var nonWaterRehydratedBand = new NorrorelGridBand(BestmixToken.Field_NonWaterValue)
                        .WithAllowMoving(true);
                        ctx.GridBands.Add(nonWaterRehydratedBand);

                        ctx.AddFieldNumeric(BestmixToken.Field_PercentRehydrated, x => x.VisualValue, false, _compositionDecimals)
                            .WithBand(_rehydratedGridBand);
                        #endregion

                        #region Priority Definition Column Identifiers
                        // The priority columns are created here, after the rehydrated value column
                        // and before the non-water fields, and they end up in _rehydratedGridBand.
                        _maxPriorityId = 0;
                        var labelingListOfIngredientDetails = GetDetailsSelectedRowFromBlob(TargetFormula);
                        if (labelingListOfIngredientDetails != null)
                        {
                            var priorityIds = labelingListOfIngredientDetails.DetailRows.SelectMany(x => x.Priorities).Select(x => x.Id).Distinct()
                            .OrderBy(x => x).ToList();

                            foreach (var priorityId in priorityIds)
                            {
                                CreatePriorityColumn(ctx, priorityId, BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight);
                                if (priorityId > _maxPriorityId)
                                {
                                    _maxPriorityId = priorityId;
                                }
                            }
                        }
                        #endregion

                        #region NonWater Fields
                        // Non-water hydrated section: the value, the target minimum and maximum,
                        // and the deviations computed on the non-water hydrated basis.
                        ctx.AddFieldNumeric(BestmixToken.Field_PercentNonWater, x => x.NonWaterHydratedValue, false, _compositionDecimals)
                            .WithBand(percentattageRehydratedBand);

                        ctx.AddFieldNumeric(NorrorelTranslateToken.Minimum, _ => _.VisualMinimum, false, _compositionDecimals)
                            .WithIsSortable()
                            .WithAllowMoving()
                            .WithBand(percentattageRehydratedBand);
                        ctx.AddFieldNumeric(NorrorelTranslateToken.Maximum, _ => _.VisualMaximum, false, _compositionDecimals)
                            .WithIsSortable()
                            .WithAllowMoving()
                            .WithBand(percentattageRehydratedBand);
                        #endregion

                        #region Deviation Fields
                        ctx.AddFieldNumeric(BestmixToken.UiLabel_Deviation, _ => _.AbsoluteDeviationNonWaterHydratedMinMax, false, _compositionDecimals)
                            .WithIsSortable()
                            .WithAllowMoving()
                            .WithBand(percentattageRehydratedBand)
                            .WithDynamicIsVisible(() => IsAbsoluteDeviationMinMaxVisible);
                        ctx.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(percentageBatch), _ => _.PercentualDeviationNonWaterHydratedMinMax, false, _compositionDecimals)
                            .WithIsSortable()
                            .WithAllowMoving()
                            .WithBand(percentattageRehydratedBand)
                            .WithDynamicIsVisible(() => IsPercentualDeviationMinMaxVisible);
                        #endregion

                        #region NonWater Rehydrated Fields
                        // Non-water value section: it uses the NonWater minimum and maximum from
                        // the target, and its own pair of deviation columns.
                        ctx.AddFieldNumeric(BestmixToken.Field_PercentNonWaterValue, x => x.NonWaterValue, false, _compositionDecimals)
                            .WithBand(nonWaterRehydratedBand);

                        ctx.AddFieldNumeric(NorrorelTranslateToken.Minimum, _ => _.VisualNonWaterMinimum, false, _compositionDecimals)
                            .WithIsSortable()
                            .WithAllowMoving()
                            .WithBand(nonWaterRehydratedBand);
                        ctx.AddFieldNumeric(NorrorelTranslateToken.Maximum, _ => _.VisualNonWaterMaximum, false, _compositionDecimals)
                            .WithIsSortable()
                            .WithAllowMoving()
                            .WithBand(nonWaterRehydratedBand);
                        #endregion

                        #region Deviation Fields Rehydrated
                        ctx.AddFieldNumeric(BestmixToken.UiLabel_Deviation, _ => _.AbsoluteDeviationNonWaterMinMax, false, _compositionDecimals)
                            .WithIsSortable()
                            .WithAllowMoving()
                            .WithBand(nonWaterRehydratedBand)
                            .WithDynamicIsVisible(() => IsAbsoluteDeviationMinMaxVisible);
                        ctx.AddFieldNumeric(BestmixToken.Field_Deviation.WithParams(percentageBatch), _ => _.PercentualDeviationNonWaterMinMax, false, _compositionDecimals)
                            .WithIsSortable()
                            .WithAllowMoving()
                            .WithBand(nonWaterRehydratedBand)
                            .WithDynamicIsVisible(() => IsPercentualDeviationMinMaxVisible);
                        #endregion

                        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.DeviationReport_Declaration_DetailGridLayoutWithRehydratedWeight);
                        break;
                    }
                // The evaporated-weight rule adds no bands, min/max or priority columns, so only
                // Description and Value are shown. CreateDetailRows also skips extra constraints
                // for this rule.
                case nameof(BestmixQuidRule.IngoingWeightOverEvaporatedWeight):
                    {
                        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.DeviationReport_Declaration_DetailGridLayoutWithEvaporatedWeight);
                        break;
                    }
                // Any other rule name stops the build, so a new rule needs a case here and one in
                // GetValueFieldBindingPath.
                default:
                    throw new NotImplementedException("QUID Rule: " + SelectedLabelingComponent.QuidRule + " does not exist. Did you forget to add the QUID-Rule in the DeviationReportDeclarationViewModel?");
            }

            // The grid pulls its rows through this delegate, which returns the collection that
            // CreateDetailRows refills in place.
            ctx.DynamicItems = () => DeclarationRows;

            // Hierarchical display relies on the ParentHierarchicalKey and HierarchicalKey values
            // set on each row; custom row colouring lets the RowColor values from
            // CheckPriorityViolations and SetRowColors show.
            ctx.IsHierarchical = true;
            ctx.ShowAutoFilterRow = false;
            ctx.EnableCustomRowColoring = true;

            ctx.CustomSortHandler = new Common.GridSortHandlers.BestmixFixedItemsSortHandler();
            // Read through a delegate, so a later ApplyFilter call changes the filtering without a
            // new context.
            ctx.DynamicFixedFilter = () => FixedFilter;
            return ctx;
        }

        /// <summary>
        /// Maps the rule name to the row property shown in the Value column. The rehydrated rule
        /// shows VisualNonHydratedValue, and the other two known rules show VisualValue. Unknown
        /// names throw the same exception as the grid builder.
        /// </summary>
        private string GetValueFieldBindingPath(string quidRuleName)
        {
            switch (quidRuleName)
            {
                case nameof(BestmixQuidRule.IngoingWeightOverTotalWeight):
                    return nameof(DeviationRecipeDeclarationRow.VisualValue);
                case nameof(BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight):
                    return nameof(DeviationRecipeDeclarationRow.VisualNonHydratedValue);
                case nameof(BestmixQuidRule.IngoingWeightOverEvaporatedWeight):
                    return nameof(DeviationRecipeDeclarationRow.VisualValue);
                default:
                    throw new NotImplementedException("QUID Rule: " + quidRuleName + " does not exist. Did you forget to add the QUID-Rule in the DeviationReportDeclarationViewModel?");
            }
        }

        /// <summary>
        /// Create treeview rows from source recipe or product
        /// </summary>
        public async Task GetOrCreateTreeViewRows()
        {
            // A Recipe source makes two server calls: the first initializes declaration data from
            // the recipe JSON, and the second turns the label definition rows with both Use and
            // IsActualRow set into tree rows. A Product source sends its ListIngredientsSettings
            // in a single call. Any other formula type leaves TreeViewRows unchanged.
            if (SourceFormula is Recipe recipe)
            {
                // An empty Recipe is passed as the call's domain object, while the actual recipe
                // travels as JSON without related data, together with a Bool of false.
                var result = (await ExecuteFunction(ApiFunction.RecipeInitializeDeclarationData,
                              new Recipe(), new FunctionArgument()
                              {
                                  Json = recipe.ToJsonWithoutRelatedData(),
                                  Bool = false,
                              })
                        ).Result.Json
                        .FromJson<RecipeInitializeDeclarationDataResult>();

                // This call does take the real recipe as its domain object, together with only the
                // filtered label definition rows.
                var response = await ExecuteFunction(ApiFunction.RecipeGetDeclarationTreeViewRows, recipe,
                    new FunctionArgument()
                        .WithJsonObject(result.ProductMasterLabelDefinitionRows.Where(x => x.Use && x.IsActualRow))
                );

                // Assigning through the property raises the change for both TreeViewRows and
                // NoDetailsToken.
                TreeViewRows = response.Result.Json.FromJson<List<ListIngredientsSettingsLabelDefinitionTreeViewRow>>();
            }
            else if (SourceFormula is Product product)
            {
                var response = await ExecuteFunction(ApiFunction.ProductGetDeclarationTreeViewRows, product,
                    new FunctionArgument().WithJsonObject(product.ListIngredientsSettings));

                TreeViewRows = response.Result.Json.FromJson<List<ListIngredientsSettingsLabelDefinitionTreeViewRow>>();
            }
        }

        /// <summary>
        /// The tree grid reads TreeViewRows through a delegate and reports clicks to
        /// SelectedHierarchyItemChanged.
        /// </summary>
        private void CreateLabelDefinitionNavigationContext()
        {
            var ctx = GridContextBuilder.CreateTreeContext<ListIngredientsSettingsLabelDefinitionTreeViewRow>();

            ctx.DynamicItems = () => TreeViewRows;

            ctx.SelectedItemChanged = SelectedHierarchyItemChanged;
            ListIngredientNavigationContext = ctx;
        }

        /// <summary>
        /// Entry point for grid clicks: it never forces, so clicking the same row again is ignored.
        /// </summary>
        private async Task SelectedHierarchyItemChanged(ListIngredientsSettingsLabelDefinitionTreeViewRow arg)
        {
            await SelectedHierarchyItemChanged(arg, false);
        }

        /// <summary>
        /// Ignores null, and also ignores a row whose UserSettingValue equals the current
        /// selection's unless force is set. Otherwise it sets the selection, fetches the labeling
        /// component (which also sets the visibility flags), rebuilds the details grid and rows
        /// when details are visible, and finally stores the selection in user settings.
        /// </summary>
        private async Task SelectedHierarchyItemChanged(ListIngredientsSettingsLabelDefinitionTreeViewRow arg, bool force)
        {
            if (arg == null) return;

            // Example: clicking a row whose UserSettingValue matches the current one returns here,
            // so no server call is made and no grid is rebuilt.
            if (!force) if (arg.UserSettingValue == SelectedTreeViewRow?.UserSettingValue) return;

            SelectedTreeViewRow = arg;

            // Has to come before CreateDeclarationDetailContext, which reads QuidRule from the
            // component returned here.
            SelectedLabelingComponent = await GetOrCreateLabelingComponent();

            if (DetailsVisible)
            {
                if (SelectedLabelingComponent.QuidRule == BestmixQuidRule.IngoingWeightOverEvaporatedWeight.Name)
                {
                    ShowFilter = false;
                    QuidRuleMessageVisible = true;
                }
                else
                {
                    ShowFilter = true;
                    QuidRuleMessageVisible = false;
                }

                // Saves the old layout before it is replaced, so the user's column changes are
                // kept; the null checks cover the first selection, when no grid exists yet.
                DetailsGridContext?.SaveUserSettings?.Invoke();
                DetailsGridContext = CreateDeclarationDetailContext();
                // Fills DeclarationRows after the new context exists; the grid reads the rows
                // through its DynamicItems delegate.
                CreateDetailRows();
            }

            // Stores the selected row's UserSettingValue under the declaration tree-view
            // user-setting key.
            if (arg != null)
                UserSettingsService.Data.SetValueForKey(UserSettingKey.DeviationReport_Declaration_TreeView.Name,
                arg.UserSettingValue);
        }

        /// <summary>
        /// Returns an empty DTO when nothing is selected or the row has no layout component. For a
        /// row with a layout component it calls the shared function with the component id and the
        /// row as JSON, against SourceFormula. A row that has a ParentId but no LayoutComponentId
        /// leaves all visibility flags as they were.
        /// </summary>
        private async Task<LabelingComponentDto> GetOrCreateLabelingComponent()
        {
            var names = new LabelingComponentDto();
            if (SelectedTreeViewRow != null)
            {
                if (SelectedTreeViewRow.LayoutComponentId != null)
                {
                    DetailsVisible = true;
                    var argument = new FunctionArgument().WithInt(SelectedTreeViewRow.LayoutComponentId.Value).WithJsonObject(SelectedTreeViewRow);
                    var result = await ExecuteSharedFunction(SharedFunction.RecipeGetOrCreateLabelingSettingComponent, SourceFormula, argument);
                    names = result.Result.Json.FromJson<LabelingComponentDto>();
                }
                else if (SelectedTreeViewRow.ParentId == null)
                {
                    DetailsVisible = false;
                    ShowFilter = false;
                    QuidRuleMessageVisible = false;
                }
            }

            return names;
        }

        /// <summary>
        /// Adds one column per priority id. Its value, data type and decimals are all looked up in
        /// the row's Priorities by that id, so every displayed row needs an entry for the id;
        /// CreateDetailRow adds one for each target priority id. The band is the rehydrated band
        /// for that rule and the priority band otherwise.
        /// </summary>
        private void CreatePriorityColumn(NorrorelGridContext<DeviationRecipeDeclarationRow> ctx, int priorityId, BestmixQuidRule bestmixQuidRule)
        {
            var priorityGridColumn = ctx.AddFieldVariableType(PriorityColumnNameIdentifier,
                                                              BestmixToken.Field_PriorityWithId.WithParams(priorityId),
                                                              x => x.Priorities[priorityId].Value,
                                                              x => x.Priorities[priorityId].DataType,
                                                              null,
                                                              x => x.Priorities[priorityId].NumberOfDecimals);
            // Priority columns can be neither sorted nor moved, unlike most of the numeric columns
            // added in the rule branches.
            priorityGridColumn.IsSortable = false;
            priorityGridColumn.AllowMoving = false;
            if (bestmixQuidRule == BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight)
            {
                priorityGridColumn.Band = _rehydratedGridBand;
            }
            else
            {
                priorityGridColumn.Band = _priorityGridBand;
            }


            // Makes the grid pick up the field that was just added to the context.
            ctx?.ForceGridFieldChange();
        }

        /// <summary>
        /// Returns null when the formula has no list-of-ingredients settings. Otherwise it looks up
        /// the component by the selected row's label definition, declaration set, optional
        /// alternative set and layout component ids; all except the alternative set are read
        /// through .Value, so the selected row must carry them.
        /// </summary>
        private LabelingComponentSettingsIngredientDetailsValue GetSelectedLayoutComponentRowFromBlob(Formula formula)
        {
            if (formula.ListIngredientsSettings.Count > 0)
            {
                var labelDefinitionId = SelectedTreeViewRow.LabelDefinitionId.Value;
                var declarationSetId = SelectedTreeViewRow.DeclarationSetId.Value;
                int? alternativeSetId = SelectedTreeViewRow.AlternativeSetId;
                var layoutComponentId = SelectedTreeViewRow.LayoutComponentId.Value;

                var labelingComponent = formula.ListIngredientsSettings
                    .GetLabelingComponentSettingsIngredientDetailsValue(labelDefinitionId, declarationSetId, alternativeSetId, layoutComponentId);
                return labelingComponent;
            }

            return null;
        }

        /// <summary>
        /// Unwraps the component's Details, or returns null when no component was found.
        /// </summary>
        private LabelingListOfIngredientsDetails GetDetailsSelectedRowFromBlob(Formula formula)
        {
            var labelingComponent = GetSelectedLayoutComponentRowFromBlob(formula);
            if (labelingComponent != null)
                return labelingComponent.Details;
            return null;
        }

        /// <summary>
        /// Rebuilds DeclarationRows for the selected tree row. Each early return below leaves the
        /// previous rows in place. Rows are built from source details matched to target details;
        /// extra-constraint rows and the priority violation check are added for the rules other
        /// than evaporated weight.
        /// </summary>
        private void CreateDetailRows()
        {
            // Top-level rows (no ParentId) and an empty selection have no declaration details to
            // compare.
            if (SelectedTreeViewRow?.ParentId is null)
            {
                return;
            }

            var sourceLabelingListOfIngredientDetails = GetDetailsSelectedRowFromBlob(SourceFormula);
            // A missing target is replaced by empty details, so every row then gets null
            // minimum/maximum and no priority values.
            var targetLabelingListIngredientDetails = GetDetailsSelectedRowFromBlob(TargetFormula) ?? new LabelingListOfIngredientsDetails();

            // The source must have at least one detail row, since the rows shown are always driven
            // by the source.
            if (sourceLabelingListOfIngredientDetails is null ||
                sourceLabelingListOfIngredientDetails.DetailRows is null ||
                sourceLabelingListOfIngredientDetails.DetailRows.Count == 0)
            {
                return;
            }

            // The declaration set must be readable, and the alternative set must be readable too
            // when one is selected.
            if (SelectedTreeViewRow.DeclarationSet.HasReadPermission is false ||
                SelectedTreeViewRow.AlternativeSetId is not null && SelectedTreeViewRow.AlternativeSet.HasReadPermission is false)
            {
                return;
            }

            var rdv = new DeviationRecipeDeclarationRowCollection();

            // Highest Value first; for example, values 0.2, 0.5 and 0.3 are listed as 0.5, 0.3,
            // 0.2.
            var orderedSourceRows = sourceLabelingListOfIngredientDetails.DetailRows
                                               .OrderByDescending(x => x.Value).ToList();

            // Collects every priority id used on any target detail row into a set; when the target
            // has no detail rows the set is empty and no priority entries are created.
            var targetPriorityIds = targetLabelingListIngredientDetails.DetailRows?
                .SelectMany(x => x.Priorities)
                .Select(x => x.Id)
                .ToHashSet() ?? new HashSet<int>();

            foreach (var row in orderedSourceRows)
            {
                // The first target row with the same DomainKey, or null when the target has no
                // such row.
                var targetRow = targetLabelingListIngredientDetails.DetailRows?
                    .Where(x => x.DomainKey == row.DomainKey).FirstOrDefault();

                rdv.Add(CreateDetailRow(row, targetRow, targetPriorityIds));
            }

            if (SelectedLabelingComponent.QuidRule != BestmixQuidRule.IngoingWeightOverEvaporatedWeight.Name)
            {
                rdv.AddRange(CreateRowsWithExtraConstraints(targetLabelingListIngredientDetails, targetPriorityIds));

                // The violation check runs only when some row is flagged IsMinimumDifferencePerc.
                if (rdv.Any(x => x.IsMinimumDifferencePerc))
                {
                    CheckPriorityViolations(rdv);
                }
            }

            // Parent flags are computed over all rows, extra-constraint rows included, and the
            // extra-constraint rows are then left out of what is displayed. ReplaceAll keeps the
            // same collection instance that the grid holds.
            SetParentsToShow(rdv);
            DeclarationRows.ReplaceAll(rdv.Where(x => !x.IsExtraConstraintInformationRow));
        }

        /// <summary>
        /// Always returns the three rows from CreateDummyExtraConstraintDetailRows. When the target
        /// details already have extra constraints, their values are copied in in descending
        /// PriorityId order; otherwise a default constraint is created for each target priority id,
        /// and those are also appended to the target details' ExtraConstraints.
        /// </summary>
        private List<DeviationRecipeDeclarationRow> CreateRowsWithExtraConstraints(
            LabelingListOfIngredientsDetails currentLabelingListOfIngredientDetails, HashSet<int> priorityIds)
        {
            var extraConstraints = currentLabelingListOfIngredientDetails.ExtraConstraints.OrderByDescending(x => x.PriorityId).ToList();
            var extraConstraintDetailRows = CreateDummyExtraConstraintDetailRows();

            if (extraConstraints.Any())
            {
                CreateRowsForExistingExtraConstraints(extraConstraints, extraConstraintDetailRows);
            }
            else
            {
                CreateRowsForExistingPriorities(currentLabelingListOfIngredientDetails, priorityIds, extraConstraints, extraConstraintDetailRows);
            }

            return extraConstraintDetailRows;
        }

        /// <summary>
        /// For each constraint, every one of the three rows gets a read-only numeric entry for its
        /// PriorityId. The minimum-difference row is then made editable and given the constraint's
        /// value, the cost-unit row gets VisualCostUnit, and the blank header row gets no value.
        /// For example, constraints for priorities 2 and 1 give each row entries for 2 and 1.
        /// </summary>
        private void CreateRowsForExistingExtraConstraints(List<LabelingListOfIngredientDetailExtraConstraint> extraConstraints, List<DeviationRecipeDeclarationRow> extraConstraintDetailRows)
        {
            foreach (var extraConstraint in extraConstraints)
            {
                foreach (var extraConstraintDetail in extraConstraintDetailRows)
                {
                    extraConstraintDetail.Priorities.Add(extraConstraint.PriorityId, new PriorityData()
                    {
                        DataType = NorrorelDataType.Numeric,
                        NumberOfDecimals = 4,
                        IsReadOnly = true // so the label value can be displayed for all priorities
                    });

                    // Rows are told apart by ExtraConstraintTypeName, which holds the token's
                    // default value set in CreateDummyExtraConstraintDetailRows.
                    if (extraConstraintDetail.ExtraConstraintTypeName == BestmixToken.Field_MinimumDifferencePerc.TokenDefaultValue)
                    {
                        extraConstraintDetail.Priorities[extraConstraint.PriorityId].IsReadOnly = false;
                        // A missing minimum difference becomes 0 on the constraint object itself,
                        // not only on the row.
                        extraConstraint.VisualMinimumDifferencePerc ??= 0;
                        extraConstraintDetail.Priorities[extraConstraint.PriorityId].Value = extraConstraint.VisualMinimumDifferencePerc;
                    }
                    else if (extraConstraintDetail.ExtraConstraintTypeName == BestmixToken.Field_CostUnit.TokenDefaultValue)
                    {
                        extraConstraintDetail.Priorities[extraConstraint.PriorityId].Value = extraConstraint.VisualCostUnit;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when there are no priority ids. Otherwise, for each id it adds a default
        /// constraint with a minimum difference of 0 and an editable entry of value 0 on the
        /// minimum-difference row only; the blank and cost-unit rows get no entries here. The new
        /// constraints are finally appended to the target details.
        /// </summary>
        private void CreateRowsForExistingPriorities(LabelingListOfIngredientsDetails currentLabelingListOfIngredientDetails, HashSet<int> priorityIds, List<LabelingListOfIngredientDetailExtraConstraint> extraConstraints, List<DeviationRecipeDeclarationRow> extraConstraintDetailRows)
        {
            if (!priorityIds.Any())
            {
                return;
            }

            var factorySettings = new ApplicationSettings(SharedBusinessServices.Context);
            var minimumDifferencePerc = 0d;

            foreach (int priorityId in priorityIds)
            {
                // Create labeling list of ingredient detail extra constraints and define it's MinimumDifferencePerc to 0 for default
                extraConstraints.Add(new LabelingListOfIngredientDetailExtraConstraint()
                {
                    PriorityId = priorityId,
                    VisualMinimumDifferencePerc = minimumDifferencePerc
                });

                // Create extra constraint deviation recipe declaration rows MinimumDifferencePerc and it's PriorityId
                var extraConstraintDetailPerc = extraConstraintDetailRows.First(x => x.AlternativeSetDescription == BestmixToken.Field_MinimumDifferencePerc);

                extraConstraintDetailPerc.Priorities.Add(priorityId, new PriorityData()
                {
                    DataType = NorrorelDataType.Numeric,
                    NumberOfDecimals = 4,
                    IsReadOnly = true // so the label value can be displayed for all priorities
                });

                // Priority Row that contains all values
                extraConstraintDetailPerc.Priorities[priorityId].IsReadOnly = false;
                extraConstraintDetailPerc.Priorities[priorityId].Value = minimumDifferencePerc;
            }

            // The caller reaches this method only when the list passed in was empty, so only the
            // constraints created above are appended.
            currentLabelingListOfIngredientDetails.ExtraConstraints.AddRange(extraConstraints);
        }

        /// <summary>
        /// Creates three rows in this order: a blank header, minimum difference and cost unit.
        /// Their keys and material ids count up from int.MinValue (the second key is "-2147483647")
        /// and their DisplaySequence is 0, 1, 2. IsExtraConstraintInformationRow marks them so that
        /// CreateDetailRows keeps them out of the displayed rows.
        /// </summary>
        private List<DeviationRecipeDeclarationRow> CreateDummyExtraConstraintDetailRows()
        {
            int dummyHierarchyKey = 0;
            var extraConstraintDetailRows = new List<DeviationRecipeDeclarationRow>();

            var extraConstraintRowHeaders = new List<NorrorelTranslateToken>();
            extraConstraintRowHeaders.Add(new BestmixToken() { TokenTranslatedValue = string.Empty });
            extraConstraintRowHeaders.Add(BestmixToken.Field_MinimumDifferencePerc);
            extraConstraintRowHeaders.Add(BestmixToken.Field_CostUnit);

            foreach (var extraConstraintHeader in extraConstraintRowHeaders)
            {
                extraConstraintDetailRows.Add(new DeviationRecipeDeclarationRow()
                {
                    ParentHierarchicalKey = null,
                    HierarchicalKey = (int.MinValue + dummyHierarchyKey).ToString(),
                    MaterialId = int.MinValue + dummyHierarchyKey,
                    MaterialTypeName = string.Empty,
                    AlternativeSetDescription = extraConstraintHeader.TokenTranslatedValue,
                    IsExtraConstraintInformationRow = true,
                    ExtraConstraintTypeName = extraConstraintHeader.TokenDefaultValue ?? string.Empty,
                    DisplaySequence = dummyHierarchyKey
                });
                dummyHierarchyKey++;
            }
            return extraConstraintDetailRows;
        }

        /// <summary>
        /// Copies the source values and takes minimum and maximum from the target row, multiplied
        /// by 100; they stay null when there is no target row or the target value is null. For
        /// example, a target Minimum of 0.125 shows as 12.5.
        /// </summary>
        private DeviationRecipeDeclarationRow CreateDetailRow(
            LabelingListOfIngredientDetailRow sourceLabelingListOfIngredientDetailRow,
            LabelingListOfIngredientDetailRow targetLabelingListOfIngredientDetailRow,
            HashSet<int> priorityIds)
        {
            var declarationRow = new DeviationRecipeDeclarationRow
            {
                MaterialId = sourceLabelingListOfIngredientDetailRow.MaterialId,
                MaterialTypeName = sourceLabelingListOfIngredientDetailRow.MaterialTypeName,
                ParentHierarchicalKey = sourceLabelingListOfIngredientDetailRow.Parent?.LogicalHierarchicalId,
                Parent = sourceLabelingListOfIngredientDetailRow.Parent,
                VisualMaterialId = sourceLabelingListOfIngredientDetailRow.VisualMaterialId,
                DeclarationCategoryId = sourceLabelingListOfIngredientDetailRow.DeclarationCategoryId,
                VisualValue = sourceLabelingListOfIngredientDetailRow.Value,
                VisualNonHydratedValue = sourceLabelingListOfIngredientDetailRow.NonHydratedValue,
                VisualNonWaterHydratedValue = sourceLabelingListOfIngredientDetailRow.NonWaterHydratedValue,
                NonWaterValue = sourceLabelingListOfIngredientDetailRow.NonWaterValue,
                NonWaterHydratedValue = sourceLabelingListOfIngredientDetailRow.NonWaterHydratedValue,
                AlternativeSetDescription = sourceLabelingListOfIngredientDetailRow.AlternativeSetDescription,
                VisualMinimum = targetLabelingListOfIngredientDetailRow?.Minimum * 100,
                VisualMaximum = targetLabelingListOfIngredientDetailRow?.Maximum * 100,
                VisualNonWaterMinimum = targetLabelingListOfIngredientDetailRow?.NonWaterMinimum * 100,
                VisualNonWaterMaximum = targetLabelingListOfIngredientDetailRow?.NonWaterMaximum * 100,
                FullAllergenHighlight = sourceLabelingListOfIngredientDetailRow.FullAllergenHighlight
            };
            declarationRow.SetHierarchicalKey();

            // Colours are applied once for each of the three absolute deviation values read from
            // the row, after all of its properties are set.
            this.SetRowColors(declarationRow, true, declarationRow.AbsoluteDeviationMinMax, false, 0, false, 0);
            this.SetRowColors(declarationRow, true, declarationRow.AbsoluteDeviationNonWaterMinMax, false, 0, false, 0);
            this.SetRowColors(declarationRow, true, declarationRow.AbsoluteDeviationNonWaterHydratedMinMax, false, 0, false, 0);

            // Every row gets an entry for each target priority id, even when its own target row
            // lacks that id, so the priority column lookups always find a key; the values start
            // unset.
            foreach (int priorityId in priorityIds)
            {
                declarationRow.Priorities.Add(priorityId, new PriorityData()
                {
                    DataType = NorrorelDataType.NumericInt,
                    NumberOfDecimals = 0,
                    IsReadOnly = false
                });
            }

            // Fills the values from the matched target row. Its ids are part of the same target
            // set, so the keys already exist.
            foreach (var priorityRow in targetLabelingListOfIngredientDetailRow?.Priorities ?? new List<LabelingListOfIngredientDetailPriorityRow>())
            {
                declarationRow.Priorities[priorityRow.Id].Value = priorityRow.Priority;
            }
            return declarationRow;
        }

        /// <summary>
        /// WithConstraints keeps a row when it is the parent of a constrained row, has any
        /// minimum/maximum, or has priorities. WithDeviation keeps a row when it is the parent of a
        /// deviating row, has any of the listed deviation values, or has a priority violation. Any
        /// other option leaves the filter with no fields.
        /// </summary>
        public override void ApplyFilter(string deviationReportFilterOption)
        {
            var filter = new NorrorelFilter<DeviationRecipeDeclarationRow>();
            if (deviationReportFilterOption == Bestmix.Domain.NorrorelEnums.BestmixDeviationReportFilter.WithConstraints.Name)
            {
                filter.AddFilterField(NorrorelBooleanOperator.None, x => x.IsConstraintParentShown, NorrorelFilterOperator.Equal, true);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualMinimum, NorrorelFilterOperator.NotNull, true);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualMaximum, NorrorelFilterOperator.NotNull, true);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualNonWaterMinimum, NorrorelFilterOperator.NotNull, true);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.VisualNonWaterMaximum, NorrorelFilterOperator.NotNull, true);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.HasPriorities, NorrorelFilterOperator.Equal, true);
            }
            else if (deviationReportFilterOption == Bestmix.Domain.NorrorelEnums.BestmixDeviationReportFilter.WithDeviation.Name)
            {
                filter.AddFilterField(NorrorelBooleanOperator.None, x => x.IsDeviationParentShown, NorrorelFilterOperator.Equal, true);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AbsoluteDeviationMinMax, NorrorelFilterOperator.NotNull, true);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.PercentualDeviationMinMax, NorrorelFilterOperator.NotNull, true);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.AbsoluteDeviationNonWaterMinMax, NorrorelFilterOperator.NotNull, true);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.PercentualDeviationNonWaterMinMax, NorrorelFilterOperator.NotNull, true);
                filter.AddFilterField(NorrorelBooleanOperator.Or, x => x.PriorityViolation, NorrorelFilterOperator.Equal, true);
            }

            FixedFilter = filter;
        }

        /// <summary>
        /// For every row with a deviation or a constraint, flags all of its ancestors, so the
        /// filters also keep the path leading to it. For example, a deviating child under parent P
        /// and grandparent G flags both P and G.
        /// </summary>
        private void SetParentsToShow(DeviationRecipeDeclarationRowCollection declarationRows)
        {
            foreach (var declarationRow in declarationRows)
            {
                var parentRows = declarationRow.FindAllParents(declarationRows);

                if (declarationRow.HasDeviation())
                    parentRows.ForEach(x => x.IsDeviationParentShown = true);

                if (declarationRow.HasConstraint())
                    parentRows.ForEach(x => x.IsConstraintParentShown = true);
            }
        }

        /// <summary>
        /// The helper decides which rows have PriorityViolation set; those rows are then coloured
        /// dark red, with light red as the alternate colour.
        /// </summary>
        private void CheckPriorityViolations(DeviationRecipeDeclarationRowCollection declarationRows)
        {
            DeclarationViewModelHelper.CheckPriorityViolations(declarationRows);

            foreach (var declarationRow in declarationRows)
            {
                if (!declarationRow.PriorityViolation)
                {
                    continue;
                }

                declarationRow.RowColor = BestmixColor.GridCellColorDarkRed;
                declarationRow.AlternateRowColor = BestmixColor.GridCellColorLightRed;
            }
        }

        /// <summary>
        /// NorrorelReports can't make a nested report for a grid, only for a collection.
        /// So it has to make a collection of all treeViewRows
        /// </summary>
        public async Task<Dictionary<ListIngredientsSettingsLabelDefinitionTreeViewRow, DeviationRecipeDeclarationRowCollection>> GetAllDeclarationRows()
        {
            if(TreeViewRows.IsNullOrEmpty())
            {
                await GetOrCreateTreeViewRows();
            }

            Dictionary<ListIngredientsSettingsLabelDefinitionTreeViewRow, DeviationRecipeDeclarationRowCollection> allDeclarationRows
                = new Dictionary<ListIngredientsSettingsLabelDefinitionTreeViewRow, DeviationRecipeDeclarationRowCollection> ();
            // Collects the ids of all rows that have a layout component, so they can be loaded in
            // a single cache request.
            var layoutComponentIds = TreeViewRows.Where(x => x.LayoutComponentId != null).Select(x => x.LayoutComponentId.Value).ToList();
            var layoutComponents = await SharedBusinessServices.DomainObjectCache.Cache<LayoutComponent>(layoutComponentIds);

            foreach (var treeViewRow in TreeViewRows)
            {
                // The blob lookups read SelectedTreeViewRow, so it is set to each row in turn.
                SelectedTreeViewRow = treeViewRow;
                if (SelectedTreeViewRow != null)
                {
                    if (SelectedTreeViewRow.ParentId != null)
                    {
                        var sourceLabelingListOfIngredientDetails = GetDetailsSelectedRowFromBlob(SourceFormula);
                        var targetLabelingListIngredientDetails = GetDetailsSelectedRowFromBlob(TargetFormula) ?? new LabelingListOfIngredientsDetails();

                        // The same source, non-empty and read-permission conditions that
                        // CreateDetailRows checks one by one.
                        if (sourceLabelingListOfIngredientDetails is not null &&
                            sourceLabelingListOfIngredientDetails.DetailRows is not null &&
                            sourceLabelingListOfIngredientDetails.DetailRows.Count > 0 &&
                            SelectedTreeViewRow.DeclarationSet.HasReadPermission &&
                            (SelectedTreeViewRow.AlternativeSetId is null || SelectedTreeViewRow.AlternativeSet.HasReadPermission))
                        {
                            var rdv = new DeviationRecipeDeclarationRowCollection();

                            var orderedSourceRows = sourceLabelingListOfIngredientDetails.DetailRows
                                                               .OrderByDescending(x => x.Value).ToList();

                            var targetPriorityIds = targetLabelingListIngredientDetails.DetailRows?
                                .SelectMany(x => x.Priorities)
                                .Select(x => x.Id)
                                .ToHashSet() ?? new HashSet<int>();

                            foreach (var row in orderedSourceRows)
                            {
                                var targetRow = targetLabelingListIngredientDetails.DetailRows?
                                    .Where(x => x.DomainKey == row.DomainKey).FirstOrDefault();

                                rdv.Add(CreateDetailRow(row, targetRow, targetPriorityIds));
                            }

                            // Takes the QUID rule from the cached layout component whose id
                            // matches this tree row.
                            var layoutComponentRow = layoutComponents.FirstOrDefault(x => x.Id == treeViewRow.LayoutComponentId);
                            treeViewRow.QuidRuleName = layoutComponentRow.LayoutSettingsComposition.QuidRule;

                            allDeclarationRows.Add(treeViewRow, rdv);
                        }
                    }
                }
            }

            // Clears the selection that the loop left on the last tree row.
            SelectedTreeViewRow = null;
            return allDeclarationRows;
        }
    }
}
