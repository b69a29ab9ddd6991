/*
 * Backs the Declaration tab of a production order edit screen. It shows a tree of label
 * definitions on the left and, for the chosen child node, a grid of ingredient rows on the right.
 * Both the tree rows and the detail rows come from shared functions run through the injected state
 * helper, and their JSON results are deserialized here. Picking a tree node saves the old grid
 * layouts, reloads the detail data and builds a new grid context whose columns depend on the
 * node's QUID rule. The selection is written to a user setting so that the next initialization can
 * restore it. A refresh requested while the tab is inactive is put off until the tab is activated
 * again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders
{
    /// <summary>
    /// Works as one part of the production order edit screen through EditViewModelPartBase; the
    /// base class supplies UserSettingsService, HasAccessRead, IsInitialized and IsActive.
    /// </summary>
    public class ProductionOrderDeclarationViewModel : EditViewModelPartBase<ProductionOrder>
    {
        /// <summary>
        /// Runs the shared functions against the production order's shared state; it is required,
        /// and a null helper fails in the constructor.
        /// </summary>
        private readonly IProductionOrderStateHelper _viewModelStateHelper;

        /// <summary>
        /// Set only while the tab is inactive, so that OnActivated reloads the detail for the
        /// selected tree row.
        /// </summary>
        private bool _refreshDeclarationTab;
        private NorrorelGridContext<ListIngredientsSettingsLabelDefinitionTreeViewRow> _treeViewNavigationContext;
        private ListIngredientsSettingsLabelDefinitionTreeViewRow _selectedTreeViewRow;
        private List<ListIngredientsSettingsLabelDefinitionTreeViewRow> _treeViewRows;
        private bool _detailIsVisible;
        private NorrorelTranslateToken _detailHeader;
        private int _numberOfPriorities;
        private bool _isUseForOptimizationChecked;
        private bool _recalculateToOneHundred;
        private double? _currentVisualTotal;
        /// <summary>
        /// Detail grid used when the selected row's QUID rule is IngoingWeightOverTotalWeight;
        /// every other rule builds DetailHydratedGridContext instead.
        /// </summary>
        private NorrorelGridContext<ProductionOrderDeclarationListIngredientsRow> _detailGridContext;
        private NorrorelGridContext<ProductionOrderDeclarationListIngredientsRow> _detailHydratedGridContext;
        private ProductionOrderDeclarationListIngredientsRowCollection _listOfIngredientDetailRows;

        public ProductionOrderDeclarationViewModel(IProductionOrderStateHelper viewModelStateHelper)
        {
            _viewModelStateHelper = viewModelStateHelper ?? throw new ArgumentNullException(nameof(viewModelStateHelper));
            ListOfIngredientDetailRows = new ProductionOrderDeclarationListIngredientsRowCollection();
            // Both control settings are fetched or created once here and exposed read-only for the
            // view to bind to.
            ListOfIngredientsViewUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.ProductionOrder, UserSettingKey.ProductionOrder_Edit_Declaration_ListOfIngredientsView.Name));
            DeclarationLayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.GetOrCreateKey(BestmixUserSettingCategory.ProductionOrder, UserSettingKey.ProductionOrder_Edit_Declaration_LayoutControlUserSetting.Name));
            _refreshDeclarationTab = false;
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Declaration;

        /// <summary>
        /// Gives the hint to pick a composition component only when tree rows exist; with no rows,
        /// or a null list, it returns the null token.
        /// </summary>
        public NorrorelTranslateToken NoDetailsToken
        {
            get
            {
                if (!TreeViewRows.IsNullOrEmpty())
                {
                    return BestmixToken.Field_ProcisionClickInTheLeftPaneOnCompositionComponent;
                }

                return NorrorelTranslateToken.NullToken;
            }
        }

        public IControlUserSetting DeclarationLayoutControlUserSetting { get; }

        public NorrorelGridContext<ListIngredientsSettingsLabelDefinitionTreeViewRow> TreeViewNavigationContext
        {
            get => _treeViewNavigationContext;
            set
            {
                if (Equals(_treeViewNavigationContext, value))
                {
                    return;
                }

                _treeViewNavigationContext = value;
                OnPropertyChanged(nameof(TreeViewNavigationContext));
            }
        }

        /// <summary>
        /// IsDefaultGridContext is computed from this row, so it is raised here as well; otherwise
        /// the view would not switch grids when the selection changes.
        /// </summary>
        public ListIngredientsSettingsLabelDefinitionTreeViewRow SelectedTreeViewRow
        {
            get => _selectedTreeViewRow;
            set
            {
                if (Equals(_selectedTreeViewRow, value))
                {
                    return;
                }

                _selectedTreeViewRow = value;
                OnPropertyChanged(nameof(IsDefaultGridContext));
                OnPropertyChanged(nameof(SelectedTreeViewRow));
            }
        }

        /// <summary>
        /// NoDetailsToken depends on this list, so its change is announced together with the
        /// list's.
        /// </summary>
        public List<ListIngredientsSettingsLabelDefinitionTreeViewRow> TreeViewRows
        {
            get => _treeViewRows;
            set
            {
                if (Equals(_treeViewRows, value))
                {
                    return;
                }

                _treeViewRows = value;
                OnPropertyChanged(nameof(NoDetailsToken));
                OnPropertyChanged(nameof(TreeViewRows));
            }
        }

        public bool DetailIsVisible
        {
            get => _detailIsVisible;
            set
            {
                if (_detailIsVisible == value)
                {
                    return;
                }

                _detailIsVisible = value;
                OnPropertyChanged(nameof(DetailIsVisible));
            }
        }

        /// <summary>
        /// Lets the view choose between DetailGridContext and DetailHydratedGridContext, using the
        /// same rule comparison that SelectedHierarchyItemChanged uses to decide which context to
        /// fill.
        /// </summary>
        public bool IsDefaultGridContext
        {
            get => SelectedTreeViewRow?.QuidRuleName == BestmixQuidRule.IngoingWeightOverTotalWeight.Name
                ? true
                : false;
        }

        public NorrorelTranslateToken DetailHeader
        {
            get => _detailHeader;
            set
            {
                if (Equals(_detailHeader, value))
                {
                    return;
                }

                _detailHeader = value;
                OnPropertyChanged(nameof(DetailHeader));
            }
        }

        public int NumberOfPriorities
        {
            get => _numberOfPriorities;
            set
            {
                if (_numberOfPriorities == value)
                {
                    return;
                }

                _numberOfPriorities = value;
                OnPropertyChanged(nameof(NumberOfPriorities));
            }
        }

        public bool IsUseForOptimizationChecked
        {
            get => _isUseForOptimizationChecked;
            set
            {
                if (_isUseForOptimizationChecked == value)
                {
                    return;
                }

                _isUseForOptimizationChecked = value;
                OnPropertyChanged(nameof(IsUseForOptimizationChecked));
            }
        }

        public bool RecalculateToOneHundred
        {
            get => _recalculateToOneHundred;
            set
            {
                if (_recalculateToOneHundred == value)
                {
                    return;
                }

                _recalculateToOneHundred = value;
                OnPropertyChanged(nameof(RecalculateToOneHundred));
            }
        }

        /// <summary>
        /// Compared with Nullable.Equals so that null and non-null totals count as different; the
        /// dependent total label is re-raised along with the value.
        /// </summary>
        public double? CurrentVisualTotal
        {
            get => _currentVisualTotal;
            set
            {
                if (Nullable.Equals(_currentVisualTotal, value))
                {
                    return;
                }

                _currentVisualTotal = value;
                OnPropertyChanged("WarningImageIsVisible");
                OnPropertyChanged(nameof(CurrentTotalToken));
                OnPropertyChanged(nameof(CurrentVisualTotal));
            }
        }

        /// <summary>
        /// The total is rounded to 4 decimals before it is compared, so 99.99996 shows the plain
        /// total label, while 99.9 shows the percentage label. The value passed to either label
        /// falls back to 0 when the total is null.
        /// </summary>
        public NorrorelTranslateToken CurrentTotalToken
        {
            get
            {
                if (CurrentVisualTotal.Round(4).GetValueOrDefault() != 100.0)
                {
                    return BestmixToken.UiLabel_TotalPercentage.WithParams(CurrentVisualTotal.GetValueOrDefault());
                }

                return BestmixToken.UiLabel_Total.WithParams(CurrentVisualTotal.GetValueOrDefault());
            }
        }

        public NorrorelGridContext<ProductionOrderDeclarationListIngredientsRow> DetailGridContext
        {
            get => _detailGridContext;
            set
            {
                if (Equals(_detailGridContext, value))
                {
                    return;
                }

                _detailGridContext = value;
                OnPropertyChanged(nameof(DetailGridContext));
            }
        }

        public NorrorelGridContext<ProductionOrderDeclarationListIngredientsRow> DetailHydratedGridContext
        {
            get => _detailHydratedGridContext;
            set
            {
                if (Equals(_detailHydratedGridContext, value))
                {
                    return;
                }

                _detailHydratedGridContext = value;
                OnPropertyChanged(nameof(DetailHydratedGridContext));
            }
        }

        public ProductionOrderDeclarationListIngredientsRowCollection ListOfIngredientDetailRows
        {
            get => _listOfIngredientDetailRows;
            set
            {
                if (Equals(_listOfIngredientDetailRows, value))
                {
                    return;
                }

                _listOfIngredientDetailRows = value;
                OnPropertyChanged(nameof(ListOfIngredientDetailRows));
            }
        }

        public IControlUserSetting ListOfIngredientsViewUserSettings { get; }

        #region [LifecycleMethods]

        /// <summary>
        /// The order matters: the tree rows must exist before the navigation context is built, and
        /// SelectInitialTreeViewRow sets TreeViewNavigationContext.SelectedItem, so the context has
        /// to be created first.
        /// </summary>
        public override async Task OnInitialized()
        {
            DetailIsVisible = false;

            TreeViewRows = await BuildTreeViewRows();

            CreateListIngredientNavigationContext();

            await SelectInitialTreeViewRow();
        }

        /// <summary>
        /// The base activation runs first; then a refresh that was deferred while the tab was
        /// inactive is carried out.
        /// </summary>
        public override async Task OnActivated()
        {
            await base.OnActivated();

            if (_refreshDeclarationTab)
            {
                await RefreshDetail();
            }
        }

        #endregion

        #region [RefreshMethods]

        /// <summary>
        /// Forces a reload of the current row and skips the same-row check; when nothing is
        /// selected, the handler returns and nothing happens.
        /// </summary>
        private Task RefreshDetail()
        {
            return SelectedHierarchyItemChanged(SelectedTreeViewRow, true);
        }

        /// <summary>
        /// Reloads at once only when the part is both initialized and visible; otherwise the reload
        /// is deferred. Before initialization, OnInitialized loads the detail itself.
        /// </summary>
        public async Task RefreshInstantlyOrDelayed()
        {
            if (IsInitialized && IsActive)
            {
                await RefreshDetail();
                return;
            }

            RefreshOnNextActivate();
        }

        private void RefreshOnNextActivate()
        {
            // Dont refresh on deactivation, some modules need declaration data to work (config multiple labels for example)
            if (!IsActive)
            {
                _refreshDeclarationTab = true;
            }
        }

        #endregion

        #region [ListOfIngredientsTreeLogic & Context]

        /// <summary>
        /// The shared function is called with null arguments; its JSON result is the whole flat
        /// list of parent and child tree rows.
        /// </summary>
        private async Task<List<ListIngredientsSettingsLabelDefinitionTreeViewRow>> BuildTreeViewRows()
        {
            var treeRowsResult = await _viewModelStateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderBuildDeclarationListIngredientsSettingsLabelDefinitionTreeViewRows, null);
            return treeRowsResult.Result.Json.FromJson<List<ListIngredientsSettingsLabelDefinitionTreeViewRow>>();
        }

        /// <summary>
        /// DynamicItems is a lambda, so the grid always reads the current TreeViewRows, even after
        /// the list is reassigned. Selection changes from the tree go to the non-forcing overload.
        /// </summary>
        private void CreateListIngredientNavigationContext()
        {
            var tvCtx = GridContextBuilder.CreateTreeContext<ListIngredientsSettingsLabelDefinitionTreeViewRow>(null, null, true);
            tvCtx.DynamicItems = () => TreeViewRows;
            tvCtx.SelectedItemChanged = SelectedHierarchyItemChanged;
            TreeViewNavigationContext = tvCtx;
        }

        /// <summary>
        /// Restores the last selected node by its stored UserSettingValue. If no stored value
        /// matches, it falls back to the first row that has a ParentId, which is a child row. A
        /// missing setting becomes an empty string before it is compared.
        /// </summary>
        private async Task SelectInitialTreeViewRow()
        {
            var userSetting = UserSettingsService.Data.GetValueForKey(UserSettingKey.ProductionOrder_Edit_Declaration_TreeView.Name) ?? string.Empty;

            var row = TreeViewRows.FirstOrDefault(tvr => tvr.UserSettingValue == userSetting) ?? TreeViewRows.FirstOrDefault(x => x.ParentId.HasValue);

            // Forced, because the stored row must load even if the current selection compares
            // equal to it. The detail is loaded before SelectedItem is set. If setting
            // SelectedItem raises SelectedItemChanged, the non-forcing overload then finds the
            // same UserSettingValue and returns without a second load.
            await SelectedHierarchyItemChanged(row, true);

            TreeViewNavigationContext.SelectedItem = row;
        }

        /// <summary>
        /// Entry point for the tree control's SelectedItemChanged; it never forces, so clicking the
        /// node that is already selected does nothing.
        /// </summary>
        private async Task SelectedHierarchyItemChanged(ListIngredientsSettingsLabelDefinitionTreeViewRow arg)
        {
            await SelectedHierarchyItemChanged(arg, false);
        }

        /// <summary>
        /// A null row is ignored. Without force, a row with the same UserSettingValue as the
        /// current one is skipped.
        /// </summary>
        private async Task SelectedHierarchyItemChanged(ListIngredientsSettingsLabelDefinitionTreeViewRow arg, bool force)
        {
            if (arg is null)
            {
                return;
            }

            if (!force)
            {
                if (arg.UserSettingValue == SelectedTreeViewRow?.UserSettingValue)
                {
                    return;
                }
            }

            // Both grids save their column layout before any context is replaced, so a user's
            // layout changes are not lost when the node changes.
            DetailGridContext?.SaveUserSettings?.Invoke();
            DetailHydratedGridContext?.SaveUserSettings?.Invoke();
            SelectedTreeViewRow = arg;
            // Only child nodes show a detail grid. For a parent node, the rows, totals and grid
            // contexts keep their previous values.
            DetailIsVisible = arg.IsChildNode;

            if (DetailIsVisible)
            {
                DetailHeader = SelectedTreeViewRow.DisplayToken;

                var detailRowsContext = await CreateDetailRows(SelectedTreeViewRow);

                // The rows and NumberOfPriorities are assigned before the grid is built, because
                // CreateDetailsGridContext reads them and uses NumberOfPriorities to decide how
                // many priority columns to add.
                ListOfIngredientDetailRows = detailRowsContext.DetailRows;
                NumberOfPriorities = detailRowsContext.NumberOfPriorities;
                IsUseForOptimizationChecked = detailRowsContext.IsUseForOptimization;
                RecalculateToOneHundred = detailRowsContext.RecalculateToOneHundred;
                CurrentVisualTotal = detailRowsContext.Total;
                if (SelectedTreeViewRow.QuidRuleName == BestmixQuidRule.IngoingWeightOverTotalWeight.Name)
                {
                    DetailGridContext = CreateDetailsGridContext(ListOfIngredientDetailRows, NumberOfPriorities);
                }
                else
                {
                    DetailHydratedGridContext = CreateDetailsGridContext(ListOfIngredientDetailRows, NumberOfPriorities);
                }
            }

            // Records the selected node, parent or child, so that SelectInitialTreeViewRow can
            // restore it later.
            UserSettingsService.Data.SetValueForKey(UserSettingKey.ProductionOrder_Edit_Declaration_TreeView.Name, arg.UserSettingValue, false);
            CheckPriorityViolations();
        }

        /// <summary>
        /// Runs over the current detail rows. After a parent node is selected, these are still the
        /// rows of the previously shown child.
        /// </summary>
        private void CheckPriorityViolations()
        {
            DeclarationViewModelHelper.CheckPriorityViolations(ListOfIngredientDetailRows);
        }

        /// <summary>
        /// Needs LabelDefinitionId, DeclarationSetId and LayoutComponentId to have values, because
        /// Nullable.Value throws InvalidOperationException otherwise. It is only called for child
        /// nodes. The result is deserialized and returned as a tuple of rows, priority count, flags
        /// and total.
        /// </summary>
        private async Task<(ProductionOrderDeclarationListIngredientsRowCollection DetailRows, int NumberOfPriorities, bool IsUseForOptimization, bool RecalculateToOneHundred, double? Total)> CreateDetailRows(ListIngredientsSettingsLabelDefinitionTreeViewRow selectedTreeViewRow)
        {
            var args = new ProductionOrderBuildDeclarationListIngredientsArg(selectedTreeViewRow.LabelDefinitionId.Value, selectedTreeViewRow.DeclarationSetId.Value, selectedTreeViewRow.LayoutComponentId.Value);
            var detailRowsResult = await _viewModelStateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderBuildDeclarationListIngredientsRows, args);
            var res = detailRowsResult.Result.Json.FromJson<ProductionOrderBuildDeclarationListIngredientsResult>();
            return (res.Rows, res.NumberOfPriorities, res.IsUseForOptimizationChecked, res.RecalculateToHundred, res.Total);
        }

        /// <summary>
        /// Builds the column set for the selected node's QUID rule. The description column and the
        /// value column come first for every rule, and the columns that follow depend on the rule.
        /// </summary>
        private NorrorelGridContext<ProductionOrderDeclarationListIngredientsRow> CreateDetailsGridContext(ProductionOrderDeclarationListIngredientsRowCollection listOfIngredientDetailRows, int numberOfPriorities)
        {
            // With no stored setting, the default of 4 is turned into JSON so that both cases go
            // through the same FromJson parse.
            var decimalsJson = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name) ?? 4.ToJson();
            var decimals = decimalsJson.FromJson<int>();
            // True for every rule except RehydratedWeightOverTotalRehydratedWeight; only then does
            // the value column get the PriorityValue1 decorator.
            var detailGridContext = SelectedTreeViewRow.QuidRuleName != BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight.Name;

            var ctx = new NorrorelGridContext<ProductionOrderDeclarationListIngredientsRow>
            {
                CustomSortHandler = new BestmixFixedItemsSortHandler()
            };

            // The same property list is passed with every decorator below.
            var primaryKeyNames = new Expression<Func<ProductionOrderDeclarationListIngredientsRow, object>>[]
            {
                x => x.VisualValue,
                x => x.VisualMinimum,
                x => x.VisualMaximum,
                x => x.VisualNonWaterValue,
                x => x.VisualNonWaterMinimum,
                x => x.VisualNonWaterMaximum,
                x => x.PriorityViolation,
            };

            ctx.AddFieldLabelRichText(NorrorelTranslateToken.Field_Description, x => x.Description, NorrorelTextStyle.Bold).WithIsOneWayBinding(true);

            // The value column binds to VisualValue, except under the rehydrated rule, where it
            // binds to VisualNonHydratedValue.
            var valueFieldBindingPath = GetValueFieldBindingPath(SelectedTreeViewRow.QuidRuleName);
            var detailValueFieldColumn = ctx.AddFieldNumeric(NorrorelTranslateToken.Field_Value, valueFieldBindingPath, false, decimals).WithIsOneWayBinding(true);
            if (detailGridContext)
            {
                detailValueFieldColumn.WithDecorator<ProductionOrderDeclarationListIngredientsRow>(x => MinimumMaximumDecorator(x, DeclarationViewModelHelper.PriorityValue1), primaryKeyNames);
            }

            // Cases match on member names through nameof, so a row's QuidRuleName must equal one
            // of these names. Any other name ends in an exception.
            switch (SelectedTreeViewRow.QuidRuleName)
            {
                case nameof(BestmixQuidRule.IngoingWeightOverTotalWeight):

                    var minimum = ctx.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.VisualMinimum, false, decimals);
                    minimum.WithDecorator<ProductionOrderDeclarationListIngredientsRow>(x => MinimumMaximumDecorator(x, nameof(ProductionOrderDeclarationListIngredientsRow.VisualMinimum)), primaryKeyNames);
                    var maximum = ctx.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.VisualMaximum, false, decimals);
                    maximum.WithDecorator<ProductionOrderDeclarationListIngredientsRow>(x => MinimumMaximumDecorator(x, nameof(ProductionOrderDeclarationListIngredientsRow.VisualMaximum)), primaryKeyNames);

                    // Adds one column per priority, read from Priorities indexed from 1; with
                    // numberOfPriorities = 3 it adds Priority 1, 2 and 3. Copying index into
                    // priority gives each lambda its own value, since lambdas that capture a
                    // for-loop variable share it and would all see numberOfPriorities + 1.
                    for (var index = 1; index <= numberOfPriorities; index++)
                    {
                        var priority = index;
                        var col = ctx.AddFieldVariableType("Priority", BestmixToken.Field_PriorityX.WithParams(priority),
                            x => x.Priorities[priority].Value,
                            x => x.Priorities[priority].DataType,
                            null,
                            x => x.Priorities[priority].NumberOfDecimals);
                        col.IsSortable = false;
                        col.AllowMoving = false;
                    }
                    ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_ListOfIngredientDetailsGrid);
                    break;

                case nameof(BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight):

                    // The bands are added in this order: unnamed, Rehydrated, NonWaterRehydrated,
                    // NonWaterValue. The columns that already exist at this point, description and
                    // value, are moved into the unnamed band first.
                    var renameValueColumn = new
                    {
                        emptyBand = new NorrorelGridBand(NorrorelTranslateToken.NullToken).WithAllowMoving(true)
                    };

                    ctx.GridFields.ForEach(x => x.Band = renameValueColumn.emptyBand);
                    ctx.GridBands.Add(renameValueColumn.emptyBand);

                    var bandRehydrated = new NorrorelGridBand(BestmixToken.Field_Rehydrated).WithAllowMoving(true);
                    ctx.GridBands.Add(bandRehydrated);

                    var bandNonWaterRehydrated = new NorrorelGridBand(BestmixToken.Field_NonWaterRehydrated).WithAllowMoving(true);
                    ctx.GridBands.Add(bandNonWaterRehydrated);

                    var bandNonWaterValue = new NorrorelGridBand(BestmixToken.Field_NonWaterValue).WithAllowMoving(true);
                    ctx.GridBands.Add(bandNonWaterValue);

                    // Decorated under the PriorityValue2 field name and read-only for removed
                    // rows; the priority columns added next also sit in the Rehydrated band.
                    var rehydratedColumn = ctx.AddFieldNumeric(BestmixToken.Field_PercentRehydrated, x => x.VisualValue, false, decimals)
                        .WithDecorator<ProductionOrderDeclarationListIngredientsRow>(x => MinimumMaximumDecorator(x, DeclarationViewModelHelper.PriorityValue2), primaryKeyNames)
                        .WithIsOneWayBinding(true)
                        .WithDynamicIsReadonly<ListOfIngredientDetailRow>(x => x.IsRemoved)
                        .WithBand(bandRehydrated);

                    // Same per-priority copy as in the first case, so that each column keeps its
                    // own index.
                    for (var index = 1; index <= numberOfPriorities; index++)
                    {
                        var priority = index;
                        var col = ctx.AddFieldVariableType("Priority", BestmixToken.Field_PriorityX.WithParams(priority),
                            x => x.Priorities[priority].Value,
                            x => x.Priorities[priority].DataType,
                            null,
                            x => x.Priorities[priority].NumberOfDecimals)
                            .WithBand(bandRehydrated);

                        col.IsSortable = false;
                        col.AllowMoving = false;
                    }

                    var percentNonWaterColumn = ctx.AddFieldNumeric(BestmixToken.Field_PercentNonWater, x => x.VisualNonWaterHydratedValue, false, decimals)
                        .WithIsOneWayBinding(true)
                        .WithDecorator<ProductionOrderDeclarationListIngredientsRow>(x => MinimumMaximumDecorator(x, nameof(ProductionOrderDeclarationListIngredientsRow.VisualNonWaterHydratedValue)), primaryKeyNames)
                        .WithDynamicIsReadonly<ListOfIngredientDetailRow>(x => x.IsRemoved)
                        .WithBand(bandNonWaterRehydrated);

                    var ctxNonWaterMinimum = ctx.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.VisualMinimum, false, decimals);
                    ctxNonWaterMinimum.WithDecorator<ProductionOrderDeclarationListIngredientsRow>(x => MinimumMaximumDecorator(x, nameof(ProductionOrderDeclarationListIngredientsRow.VisualMinimum)), primaryKeyNames);
                    ctxNonWaterMinimum.WithBand(bandNonWaterRehydrated);

                    var ctxNonWaterMaximum = ctx.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.VisualMaximum, false, decimals);
                    ctxNonWaterMaximum.WithDecorator<ProductionOrderDeclarationListIngredientsRow>(x => MinimumMaximumDecorator(x, nameof(ProductionOrderDeclarationListIngredientsRow.VisualMaximum)), primaryKeyNames);
                    ctxNonWaterMaximum.WithBand(bandNonWaterRehydrated);

                    ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_ListOfIngredientDetailsGridWithRehydration);

                    // The decorator for this column is given NonWaterValue as the field name,
                    // while the column itself binds VisualNonWaterValue.
                    var percentNonWaterColumnVisual = ctx.AddFieldNumeric(BestmixToken.Field_PercentNonWaterValue, x => x.VisualNonWaterValue, false, decimals);
                    percentNonWaterColumnVisual.WithDecorator<ProductionOrderDeclarationListIngredientsRow>(x => MinimumMaximumDecorator(x, nameof(ListOfIngredientDetailRow.NonWaterValue)), primaryKeyNames);
                    percentNonWaterColumnVisual.WithIsOneWayBinding(true);
                    percentNonWaterColumnVisual.WithBand(bandNonWaterValue);

                    var ctxNonWaterMinimumVisual = ctx.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.VisualNonWaterMinimum, false, decimals);
                    ctxNonWaterMinimumVisual.WithDecorator<ProductionOrderDeclarationListIngredientsRow>(x => MinimumMaximumDecorator(x, nameof(ProductionOrderDeclarationListIngredientsRow.VisualNonWaterMinimum)), primaryKeyNames);
                    ctxNonWaterMinimumVisual.WithBand(bandNonWaterValue);

                    var ctxNonWaterMaximumVisual = ctx.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.VisualNonWaterMaximum, false, decimals);
                    ctxNonWaterMaximumVisual.WithDecorator<ProductionOrderDeclarationListIngredientsRow>(x => MinimumMaximumDecorator(x, nameof(ProductionOrderDeclarationListIngredientsRow.VisualNonWaterMaximum)), primaryKeyNames);
                    ctxNonWaterMaximumVisual.WithBand(bandNonWaterValue);
                    break;

                // This rule adds no columns beyond description and value, and it shares its
                // settings key with IngoingWeightOverTotalWeight.
                case nameof(BestmixQuidRule.IngoingWeightOverEvaporatedWeight):
                    ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.Formula_ListOfIngredientDetailsGrid);
                    break;

                default:
                    throw new NotImplementedException($"QUID Rule: {TreeViewNavigationContext.SelectedItem.QuidRuleName} does not exist. Did you forget to add the QUID-Rule in the {nameof(ProductionOrderDeclarationViewModel)}?");
            }

            // These settings apply to every rule. The grid reads ListOfIngredientDetailRows on
            // each refresh and shows its rows as a hierarchy, with custom row colors and no
            // filtering.
            ctx.DynamicItems = () => ListOfIngredientDetailRows;
            ctx.ShowAutoFilterRow = false;
            ctx.AllowColumnFiltering = false;
            ctx.EnableCustomRowColoring = true;
            ctx.IsHierarchical = true;
            ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback, EEmptyStatesViewSize.Compact));

            return ctx;
        }

        private string GetValueFieldBindingPath(string quidRuleName)
        {
            return quidRuleName switch
            {
                nameof(BestmixQuidRule.IngoingWeightOverTotalWeight) => nameof(ProductionOrderDeclarationListIngredientsRow.VisualValue),
                nameof(BestmixQuidRule.IngoingWeightOverEvaporatedWeight) => nameof(ProductionOrderDeclarationListIngredientsRow.VisualValue),
                nameof(BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight) => nameof(ProductionOrderDeclarationListIngredientsRow.VisualNonHydratedValue),
                _ => throw new NotImplementedException($"QUID Rule: {quidRuleName} does not exist. Did you forget to add the QUID-Rule in the {nameof(ProductionOrderDeclarationViewModel)}?"),
            };
        }

        /// <summary>
        /// Picks the empty-state view in order of precedence: a held state is left alone, missing
        /// read access shows Blocked, active filters show NoResults, and anything else shows Empty.
        /// </summary>
        public void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            // Empty and noresult visual state depends on the fact if filters are used
            if (ctx.EmptyStatesManager.HoldCurrentState)
            {
                return;
            }

            if (!HasAccessRead)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Blocked);
                return;
            }

            if (gridFiltersActive)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
                return;
            }

            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
        }

        /// <summary>
        /// Assumes every grid row is a ProductionOrderDeclarationListIngredientsRow. The cell is
        /// compared against the row's minimum and maximum, using the non-water hydrated value under
        /// the rehydrated rule and VisualValue otherwise. The non-water figures are always passed
        /// as well, and fieldName tells the helper which cell it is decorating.
        /// </summary>
        private NorrorelGridCellDecoration MinimumMaximumDecorator(RowCellValue x, string fieldName)
        {
            var ingredientEntity = (ProductionOrderDeclarationListIngredientsRow)x.CurrentRow;
            var minimum = ingredientEntity.VisualMinimum;
            var maximum = ingredientEntity.VisualMaximum;
            var value = SelectedTreeViewRow.QuidRuleName == BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight.Name ? ingredientEntity.VisualNonWaterHydratedValue : ingredientEntity.VisualValue;

            var nonWaterMinimum = ingredientEntity.VisualNonWaterMinimum;
            var nonWaterMaximum = ingredientEntity.VisualNonWaterMaximum;
            var nonWaterValue = ingredientEntity.VisualNonWaterValue;

            return DeclarationViewModelHelper.RestrictionsDecoratorListOfIngredients(ingredientEntity, fieldName, value, nonWaterValue, minimum, maximum, nonWaterMinimum, nonWaterMaximum);
        }

        #endregion
    }
}
