/*
 * Shows a grid of parameter values for each formula of a recipe multiblend, with fixed formula
 * columns plus one column per overview parameter. Rows and parameter ids come from
 * OverviewController.BuildParametersOverviewRows. The grid context is built once per
 * InitializeOverview and reads rows and the site filter through delegates, so later changes to
 * those properties need no new context. A refresh asked for while the view model is not
 * initialized or not active is recorded in a flag and run on the next OnViewLoaded or OnActivated.
 * Formula add, remove and drop events change the existing row collection in place, and equations
 * copy new values into the matching rows.
 */
using System.Collections;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.Helpers;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Projects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Overview;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend
{
    /// <summary>
    /// Receives notifications from the surrounding multiblend editor and keeps rows, parameter ids
    /// and grid context consistent with one another.
    /// </summary>
    public sealed class RecipeMultiblendParametersOverviewViewModel
        : EditViewModelPartBase<RecipeMultiblend>, IRecipeMultiblendParametersOverviewViewModel
    {
        private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
        
        /// <summary>
        /// Set by RefreshOnNextActivate once initialized, and consumed by OnActivated;
        /// RefreshOverview clears it.
        /// </summary>
        private bool _refreshDetailsOnActivated;
        /// <summary>
        /// Set by RefreshOnNextActivate before initialization, and consumed by OnViewLoaded;
        /// RefreshOverview clears it.
        /// </summary>
        private bool _refreshDetailsOnViewLoaded;
        
        private BlockedViewModel _blockedViewModel;
        public BlockedViewModel BlockedViewModel
        {
            get => _blockedViewModel;
            set
            {
                if (Equals(_blockedViewModel, value))
                {
                    return;
                }
                _blockedViewModel = value;
                OnPropertyChanged(nameof(BlockedViewModel));
            }
        }

        /// <summary>
        /// True when at least one formula lacks read permission; with no formulas it is false.
        /// </summary>
        public bool IsBlockingState => Entity.Formulas.Any(x => !x.Formula.HasReadPermission);

        public IMultiblendParametersOverviewController OverviewController { get; }
        
        private NorrorelFilter<FormulaProjectParametersRow> _formulaSiteFilter;
        public NorrorelFilter<FormulaProjectParametersRow> FormulaSiteFilter
        {
            get => _formulaSiteFilter;
            set
            {
                if (Equals(_formulaSiteFilter, value))
                {
                    return;
                }
                _formulaSiteFilter = value;
                OnPropertyChanged(nameof(FormulaSiteFilter));
            }
        }
        
        public RecipeMultiblendParametersOverviewViewModel(RecipeMultiblendViewModelHelper viewModelHelper)
        {
            // The controller builds the rows and handles cell edits and column value replacement,
            // using the same helper this view model keeps.
            OverviewController = new MultiblendParametersOverviewController(viewModelHelper);
            _viewModelHelper = viewModelHelper;
            // Starts at -1; OnAfterDimensionFilterSelected overwrites it and rebuilds the whole
            // overview.
            DimensionIdForFilter = -1;
        }
        
        public override NorrorelTranslateToken DisplayToken => NorrorelTranslateToken.Navigation_Overview;

        private bool _solutionAvailable;

        public bool SolutionAvailable
        {
            get => _solutionAvailable;
            private set
            {
                if (_solutionAvailable == value)
                {
                    return;
                }

                _solutionAvailable = value;
                OnPropertyChanged(nameof(SolutionAvailable));
            }
        }

        private int _dimensionIdForFilter;

        public int DimensionIdForFilter
        {
            get => _dimensionIdForFilter;
            set
            {
                if (_dimensionIdForFilter == value)
                {
                    return;
                }
                _dimensionIdForFilter = value;
                OnPropertyChanged(nameof(DimensionIdForFilter));
            }
        }
        
        private INorrorelGridContext _overviewParametersContext;
        public INorrorelGridContext OverviewParametersContext
        {
            get => _overviewParametersContext;
            private set
            {
                if (Equals(_overviewParametersContext, value))
                {
                    return;
                }
                _overviewParametersContext = value;
                OnPropertyChanged(nameof(OverviewParametersContext));
            }
        }

        private FormulaProjectParametersRowCollection _overviewParameterRows;

        public FormulaProjectParametersRowCollection OverviewParameterRows
        {
            get => _overviewParameterRows;
            set
            {
                if (Equals(_overviewParameterRows, value))
                {
                    return;
                }
 
                _overviewParameterRows = value;
                OnPropertyChanged(nameof(OverviewParameterRows));
            }
        }

        /// <summary>
        /// Filled by the OverviewParameters setter; BuildOverviewContext adds one column per id, in
        /// this list's order.
        /// </summary>
        public List<int> OverviewParameterIds;
        private FormulaProjectOverviewParameters _overviewParameters;

        public FormulaProjectOverviewParameters OverviewParameters
        {
            get => _overviewParameters;
            set
            {
                if (Equals(_overviewParameters, value))
                {
                    return;
                }

                // Assigning a new value also replaces OverviewParameterRows and
                // OverviewParameterIds, so one refresh swaps all three together; an equal value
                // returns early and leaves rows and ids as they were.
                _overviewParameters = value;
                OnPropertyChanged(nameof(OverviewParameters));

                OverviewParameterRows = value.FormulaProjectParametersRowCollection;
                OverviewParameterIds = value.ParameterIds;
            }
        }
        
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // The label is filled with the multiblend token and the plural recipe token, both
            // lowered.
            BlockedViewModel = new BlockedViewModel(BestmixToken.UILabel_BlockedParameters.WithParamsToLower(BestmixDomainType.RecipeMultiblend.TranslateToken, BestmixDomainType.Recipe.TranslateTokenPlural));
            // Runs after base initialization, so the first rows and grid context exist once
            // OnInitialized completes.
            await InitializeOverview();
        }

        protected override async Task OnAfterEntityRefresh()
        {
            await base.OnAfterEntityRefresh();

            // Before initialization OnInitialized does the first build, so a refresh here would
            // only duplicate it.
            if (IsInitialized)
            {
                await InitializeOverview();
            }
        }
        
        public async Task OnAfterSolutionChanged()
        {
            // Refreshes now if the view is visible, otherwise defers to the next activation.
            await RefreshInstantlyOrDelayed();
        }
        
        public override async Task OnActivated()
        {
            await base.OnActivated();

            // Runs only when RefreshOnNextActivate recorded a pending refresh after
            // initialization.
            if (_refreshDetailsOnActivated)
            {
                await RefreshOverview();
            }
        }
        
        public override async Task OnViewLoaded()
        {
            await base.OnViewLoaded();

            if (_refreshDetailsOnViewLoaded)
            {
                // Runs only when a refresh was requested before initialization.
                await RefreshOverview();
            }
        }
        
        private async Task InitializeOverview()
        {
            // Rows are rebuilt first so OverviewParameterIds is current; the context is then
            // dropped so BuildOverviewContext does not return early and builds columns for the new
            // ids.
            await RefreshOverview();
            OverviewParametersContext = null;
            await BuildOverviewContext();
        }
        
        private async Task RefreshOverview()
        {
            // On the first load the grid context is still null; the using block ends the busy
            // state even if the build throws.
            using (new BusyIndicator(this, OverviewParametersContext))
            {
                OverviewParameters = await OverviewController.BuildParametersOverviewRows();
                
                // Both pending flags are satisfied by this refresh; if the controller throws,
                // these lines are skipped and the flags stay set.
                _refreshDetailsOnViewLoaded = false;
                _refreshDetailsOnActivated = false;
            }
        }

        private async Task BuildOverviewContext()
        {
            // The grid context is built once per InitializeOverview, which drops the previous one.
            // Later calls, from the site filter or after an equation, return here while a context
            // exists. The columns reflect OverviewParameterIds as they were on the last build.
            if (OverviewParametersContext != null)
            {
                return;
            }

            // Grid Context
            var overviewParametersContext = new NorrorelGridContext<FormulaProjectParametersRow>();

            // Fixed columns describe the formula: code, description, a hidden extended
            // description, site and customer, plus version when enabled.
            overviewParametersContext.AddFieldText(NorrorelTranslateToken.Field_Code, x => x.Formula.Code)
                                     .WithIsFixed(true);

            overviewParametersContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Formula.DescriptionText)
                                     .WithIsFixed(true);

            overviewParametersContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Formula.ExtendedDescriptionText)
                                     .WithIsFixed(true)
                                     .WithIsVisible(false);
            
            overviewParametersContext.AddFieldLabel(BestmixToken.Field_Site, x => x.Formula.Site.DescriptionOrNoDescription)
                                     .WithIsFixed(true);
            
            overviewParametersContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.Formula.Customer.DescriptionOrNoDescription)
                .WithIsFixed(true);

            var applicationSettings = new ApplicationSettings(ClientContext);
            // The version column exists only when the application uses recipe versions.
            if (applicationSettings.UseRecipeVersions)
            {
                overviewParametersContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => x.Formula.Version)
                                         .WithIsFixed(true);
            }

            // These two settings are shared by every parameter column, for its list-value grid and
            // its lookup.
            var gridLayoutTemplateUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.MultiblendParameterListValueSelection_GridLayout);
            var lookupTemplateUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.MultiblendParameterListValueSelection_Lookup);
            
            // Fetches all list parameters; ToDictionary throws on a duplicate Id, and the lookup
            // below throws if an overview id has no list parameter.
            var overviewParameters = await ApiClient.GetListObjects<ListParameter>();
    
            var parametersDictionary = overviewParameters.ToDictionary(x => x.Id);
            for (int i = 0; i < OverviewParameterIds.Count; i++)
            {
                var parameter = parametersDictionary[OverviewParameterIds[i]];

                // A one-line text for the column, passed to value replacement; a null unit gives
                // an empty last part, so code P1, description Fat and no unit give "P1 Fat " with
                // a trailing space.
                var displayToken = NorrorelTranslateToken.FromText($"{parameter.Code} {parameter.DescriptionOrNoDescription} {parameter.Unit?.DescriptionOrNoDescription}");
                // Declared inside the loop, so every lambda below captures the key of its own
                // parameter, not the last one.
                var parameterIndex = new ParameterValue(parameter.Id).DomainKey;

                // The field name is the loop index, so columns are named "0", "1" and so on by
                // position in OverviewParameterIds; the header shows code, description and unit on
                // separate lines, and each accessor reads the row's value for this parameter key.
                var field = overviewParametersContext.AddFieldVariableType(i.ToString(),
                                                                           NorrorelTranslateToken.FromText($"{parameter.Code}\n{parameter.DescriptionOrNoDescription}\n{parameter.Unit?.DescriptionOrNoDescription}"),
                                                                           (FormulaProjectParametersRow x) => x.ParameterValues[parameterIndex].VisualValue,
                                                                           (FormulaProjectParametersRow x) => x.ParameterValues[parameterIndex].Parameter.DataType,
                                                                           (FormulaProjectParametersRow x) => x.ParameterValues[parameterIndex].Parameter.ListValues,
                                                                           (FormulaProjectParametersRow x) => x.ParameterValues[parameterIndex].Parameter.NumberOfDecimals,
                                                                           onGridCellUserEdited:  _ => OverviewController.OnOverviewParameterEdited(_, parameterIndex),
                                                                           settingForListValuesGrid: gridLayoutTemplateUserSetting, settingForListValuesLookup: lookupTemplateUserSetting);

                // Sorting and moving are off, so column positions keep following
                // OverviewParameterIds.
                field.IsSortable = false;

                field.AllowMoving = false;
                // Bulk replacement of a column's values goes to the controller with this field,
                // the parameter's type, list values and key.
                field.OnColumnReplaceValues = rows => OverviewController.ReplaceParameterValues(rows, field, parameter.DataType,
                                                                                displayToken, parameter.ListValues,
                                                                                parameterIndex);
            }

            // The delegates read the properties at call time, so later assignments of
            // OverviewParameterRows or FormulaSiteFilter are reached without a new context.
            overviewParametersContext.DynamicItems = () => OverviewParameterRows;
            overviewParametersContext.DynamicFixedFilter = () => FormulaSiteFilter;
            
            // Column layout settings use a template key produced by the helper.
            overviewParametersContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_ParameterOverview_Columns_Grid));
            // Assigned last, so the early-return check sees a context only once all columns are
            // added.
            OverviewParametersContext = overviewParametersContext;
        }
        
        public async Task OnAfterSiteFilterSelected(int siteId)
        {
            // A new filter each time; siteId -1 leaves it without fields, so no site restriction
            // applies.
            var filter = new NorrorelFilter<FormulaProjectParametersRow>();
            
            if (siteId != -1)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And, 
                                      x => x.Formula.SiteId, 
                                      NorrorelFilterOperator.IsEqualTo, 
                                      siteId);
            }
            
            FormulaSiteFilter = filter;
            
            if (IsInitialized)
            {
                // BuildOverviewContext builds a context only when none exists; otherwise the new
                // filter is reached through the DynamicFixedFilter delegate.
                await BuildOverviewContext();
            }
        }
        
        public async Task OnAfterDimensionFilterSelected(int dimensionId)
        {
            DimensionIdForFilter = dimensionId;
            
            if (IsInitialized)
            {
                // Unlike the site filter, a dimension change rebuilds rows, ids and columns.
                await InitializeOverview();
            }
        }
        
        public async Task SolutionAvailabilityChanged(bool available)
        {
            // The flag is stored in both cases, but only a newly available solution triggers a
            // refresh.
            SolutionAvailable = available;
            
            if (available)
            {
                await RefreshInstantlyOrDelayed();
            }
        }

        public void OnAfterFormulasAdded()
        {
            if (IsInitialized)
            {
                // New formulas are not inserted as rows here; since the view model is initialized,
                // a full refresh is scheduled for the next activation.
                RefreshOnNextActivate();
            }
        }

        public void OnAfterFormulasRemoved(IEnumerable<NorrorelTypedId> formulaTypedIds)
        {
            if (IsInitialized)
            {
                // Removes the matching rows from the current collection without rebuilding.
                DeleteFormulaFromOverviewParameters(formulaTypedIds);
            }
        }
        
        public void OnAfterFormulasDropped()
        {
            if (IsInitialized)
            {
                // Reorders rows to follow the new formula order in the entity.
                ReOrderOverviewParameters();
            }
        }
        
        public async Task OnAfterExecuteEquation()
        {
            if (!IsInitialized)
            {
                return;
            }

            // Fresh rows are built only as a source of values; the displayed collection keeps its
            // row objects and receives the values.
            var formulaProjectOverviewParameters = await OverviewController.BuildParametersOverviewRows();
            var formulaProjectParameterListValueOverwrite = formulaProjectOverviewParameters.FormulaProjectParametersRowCollection;
            UpdateOverviewParameters(formulaProjectParameterListValueOverwrite);
            
            // Only while active; if a context exists, BuildOverviewContext returns at once.
            if (IsActive)
            {
                await BuildOverviewContext();
            }
        }

        private void UpdateOverviewParameters(FormulaProjectParametersRowCollection formulaProjectOverviewParameters)
        {
            // Inner join on FormulaTypedId: only rows present on both sides get their values
            // overwritten; rows new in the fresh set are not added, and rows missing from it keep
            // their values.
            OverviewParameterRows
                .Join(formulaProjectOverviewParameters, 
                      x => x.FormulaTypedId, 
                      x => x.FormulaTypedId, 
                      (oldFormulaProjectParametersRowCollection, newFormulaProjectParametersRowCollection) => new 
                      {
                          oldFormulaProjectParametersRowCollection,    
                          newFormulaProjectParametersRowCollection
                      })
                .ForEach(x => x.oldFormulaProjectParametersRowCollection.ParameterValues.OverwriteFrom(x.newFormulaProjectParametersRowCollection.ParameterValues));
        }
        
        private async Task RefreshInstantlyOrDelayed()
        {
            // Refreshes at once only when both initialized and active; any other case defers.
            if (IsInitialized && IsActive)
            {
                await RefreshOverview();
            }
            else
            {
                RefreshOnNextActivate();
            }
        }
        
        public void RefreshOnNextActivate()
        {
            // After initialization the refresh waits for OnActivated, before it for OnViewLoaded.
            if (IsInitialized)
            {
                _refreshDetailsOnActivated = true;
            }
            else
            {
                _refreshDetailsOnViewLoaded = true;
            }
        }
        
        private void InitFormulaProjectParametersCollections()
        {
            // The collection is cleared before being dropped, then the context is dropped so the
            // next BuildOverviewContext builds anew.
            if (OverviewParameterRows != null)
            {
                OverviewParameterRows.Clear();
                OverviewParameterRows = null;
            }

            OverviewParametersContext = null;
        }

        private void DeleteFormulaFromOverviewParameters(IEnumerable<NorrorelTypedId> formulaTypedIds)
        {
            // With null rows the whole call, argument included, is skipped; the join is copied
            // with ToList so rows are not removed while it still enumerates the collection, and
            // ids with no row are ignored.
            OverviewParameterRows?.RemoveRange(OverviewParameterRows.Join(formulaTypedIds, 
                                                                          x => x.FormulaTypedId, 
                                                                          x =>x, 
                                                                          (x, y) => x)
                                                                    .ToList());
        }

        private void ReOrderOverviewParameters()
        {
            if (OverviewParameterRows != null)
            {
                // A copy is taken because Clear would otherwise empty the join's source.
                var formulaProjectParametersRowCollection = OverviewParameterRows.ToList();
                
                OverviewParameterRows.Clear();
                
                // Rows follow Entity.Formulas order, and rows whose formula is gone are dropped;
                // for example formulas B, A and rows A, B, C give rows B, A, and a formula with no
                // row gets none.
                OverviewParameterRows.AddRange(Entity.Formulas
                                                     .Join(formulaProjectParametersRowCollection,
                                                           formula => formula.FormulaTypedId,
                                                           formulaProjectParametersRow => formulaProjectParametersRow.FormulaTypedId,
                                                           (formula, formulaProjectParametersRow) => formulaProjectParametersRow));
            }
        }
    }
}
