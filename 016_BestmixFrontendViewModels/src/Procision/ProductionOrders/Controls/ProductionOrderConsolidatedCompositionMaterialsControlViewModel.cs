/*
 * Backs a grid of a production order's consolidated material composition rows, with a dropdown
 * that narrows the rows to all, available, in-composition or rejected materials. Callers call
 * InitializeMaterialsConsolidatedComposition to hand over the order and its rows; the first call
 * also builds the grid, the filter button and the grid's fixed filter. The current view name is
 * shared state: it is read from and written back to user settings, it picks the initially selected
 * row through ApplyViewFilter, it drives the grid filter through SetConsolidatedCompositionView,
 * and it chooses the empty-state message. Cell edits and selection changes go on to the injected
 * controller.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.EmptyStatesView;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls
{
    public sealed class ProductionOrderConsolidatedCompositionMaterialsControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Used when the user has no stored decimals setting.
        /// </summary>
        private const int DefaultCompositionDecimals = 4;

        /// <summary>
        /// Read once in the constructor and used by every numeric column, so a later change to the
        /// user setting only affects new instances.
        /// </summary>
        private readonly int _compositionDecimals;

        private readonly IProductionOrderConsolidatedCompositionController _controller;
        private readonly NorrorelUserSettingKey _consolidatedMaterialCompositionGridSettingKey;
        private readonly NorrorelUserSettingKey _consolidatedMaterialCompositionViewFilterSettingKey;
        /// <summary>
        /// Guards the one-time creation of the grid context and filter button in
        /// InitializeMaterialsConsolidatedComposition.
        /// </summary>
        private bool _initialized;

        public ProductionOrderConsolidatedCompositionMaterialsControlViewModel(
            IProductionOrderConsolidatedCompositionController controller,
            NorrorelUserSettingKey materialConsolidatedCompositionGridSettingKey,
            NorrorelUserSettingKey materialConsolidatedCompositionViewFilterSettingKey,
            bool isViewMode)
        {
            // Only the controller is checked for null; the two setting keys are stored as given
            // and their Name is read later.
            _controller = controller ?? throw new ArgumentNullException(nameof(controller));
            _consolidatedMaterialCompositionGridSettingKey = materialConsolidatedCompositionGridSettingKey;
            _consolidatedMaterialCompositionViewFilterSettingKey = materialConsolidatedCompositionViewFilterSettingKey;
            IsViewMode = isViewMode;

            // The setting is stored as JSON, so a stored value of 2 is parsed to 2 decimals, while
            // a missing setting (null) falls back to 4.
            string? decimalsSetting = UserSettingsService.Data.GetValueForKey(
                UserSettingKey.UserSettingsProductionOrder_CompositionDecimals.Name);

            _compositionDecimals = decimalsSetting == null
                ? DefaultCompositionDecimals
                : decimalsSetting.FromJson<int>();
        }

        public bool Initialized
        {
            get => _initialized;
            private set
            {
                // Raises a change notification only when the value actually changes; the same
                // pattern is used by the other properties below.
                if (_initialized == value) return;
                _initialized = value;
                OnPropertyChanged(nameof(Initialized));
            }
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ConsolidatedComposition;

        private NorrorelMenuItemCollection? _consolidatedCompositionButtons;
        public NorrorelMenuItemCollection? ConsolidatedCompositionButtons
        {
            get => _consolidatedCompositionButtons;
            private set
            {
                if (Equals(_consolidatedCompositionButtons, value)) return;
                _consolidatedCompositionButtons = value;
                OnPropertyChanged(nameof(ConsolidatedCompositionButtons));
            }
        }

        private string? _materialViewName;
        public string? MaterialViewName
        {
            get => _materialViewName;
            set
            {
                // Compared ordinally, so names that differ only in case count as a change.
                if (string.Equals(_materialViewName, value, StringComparison.Ordinal)) return;
                _materialViewName = value;
                OnPropertyChanged(nameof(MaterialViewName));
            }
        }

        private NorrorelEnum? _materialViewToken;
        public NorrorelEnum? MaterialViewToken
        {
            get => _materialViewToken;
            private set
            {
                if (Equals(_materialViewToken, value)) return;
                _materialViewToken = value;
                OnPropertyChanged(nameof(MaterialViewToken));
            }
        }

        /// <summary>
        /// Created by CreateConsolidatedCompositionFilterButton; OnMaterialViewFilterFieldEdited
        /// indexes its SelectedFilterValues with MaterialViewToken, so it must have been created
        /// first.
        /// </summary>
        private NorrorelFilterDropdownContext? _productionOrderConsolidatedCompositionMaterialsFilterDropdownContext;
        public NorrorelFilterDropdownContext? ProductionOrderConsolidatedCompositionMaterialsFilterDropdownContext
        {
            get => _productionOrderConsolidatedCompositionMaterialsFilterDropdownContext;
            private set
            {
                if (Equals(_productionOrderConsolidatedCompositionMaterialsFilterDropdownContext, value)) return;
                _productionOrderConsolidatedCompositionMaterialsFilterDropdownContext = value;
                OnPropertyChanged(nameof(ProductionOrderConsolidatedCompositionMaterialsFilterDropdownContext));
            }
        }

        private Bestmix.Domain.DomainObjects.Procision.ProductionOrder? _productionOrder;
        public Bestmix.Domain.DomainObjects.Procision.ProductionOrder? ProductionOrder
        {
            get => _productionOrder;
            private set
            {
                if (Equals(_productionOrder, value)) return;
                _productionOrder = value;
                // HasAccessRead is computed from ProductionOrder, so its notification is raised
                // together with the order's own.
                OnPropertyChanged(nameof(HasAccessRead));
                OnPropertyChanged(nameof(ProductionOrder));
            }
        }

        public bool IsViewMode { get; }

        /// <summary>
        /// Read permission is checked against whichever order is currently set, so it follows each
        /// call to InitializeMaterialsConsolidatedComposition.
        /// </summary>
        private bool HasAccessRead => 
            Permissions.HasDataPermission(ProductionOrder,
                Norrorel.Framework.Enums.EntityPermission.Read);

        /// <summary>
        /// Read only while the grid context is built, so the editability of the limit columns is
        /// fixed for the life of the grid.
        /// </summary>
        private bool HasFunctionManageLowerAndUpperLimits => 
            Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_ManageLowerAndUpperLimits);

        private ProductionOrderConsolidatedMaterialCompositionRowCollection? _consolidatedComposition;
        public ProductionOrderConsolidatedMaterialCompositionRowCollection? ConsolidatedComposition
        {
            get => _consolidatedComposition;
            private set
            {
                if (Equals(_consolidatedComposition, value)) return;
                _consolidatedComposition = value;
                OnPropertyChanged(nameof(ConsolidatedComposition));
            }
        }

        private NorrorelGridContext<ProductionOrderConsolidatedMaterialCompositionRow>? _consolidatedCompositionContext;
        public NorrorelGridContext<ProductionOrderConsolidatedMaterialCompositionRow>? ConsolidatedCompositionContext
        {
            get => _consolidatedCompositionContext;
            private set
            {
                if (Equals(_consolidatedCompositionContext, value)) return;
                _consolidatedCompositionContext = value;
                OnPropertyChanged(nameof(ConsolidatedCompositionContext));
            }
        }

        /// <summary>
        /// May be called more than once: the order, rows and view name are refreshed on every call,
        /// but the grid and filter button are built only on the first call.
        /// </summary>
        public void InitializeMaterialsConsolidatedComposition(
            ProductionOrder productionOrder,
            ProductionOrderConsolidatedMaterialCompositionRowCollection consolidatedComposition)
        {
            ProductionOrder = productionOrder;

            string? viewFilterSetting =
                UserSettingsService.Data.GetValueForKey(
                    _consolidatedMaterialCompositionViewFilterSettingKey.Name);
            // Without a stored view the grid starts on All, which shows every row.
            MaterialViewName = viewFilterSetting ?? BestmixProductionOrderFilterMaterials.All.Name;

            ConsolidatedComposition = consolidatedComposition;

            // Order matters here: MaterialViewName must already be set because the filter button
            // preselects it, and the context must exist before SetConsolidatedCompositionView
            // writes its FixedFilter.
            if (!Initialized)
            {
                ConsolidatedCompositionContext = this.CreateConsolidatedCompositionContext();
                this.InitializeConsolidatedCompositionShellControls();
                SetConsolidatedCompositionView();
                Initialized = true;
            }

            // Selects the first row the current view would show, or null when no row passes it,
            // for example when the view is Rejected and no row is rejected.
            ConsolidatedCompositionContext!.SelectedItem =
                ConsolidatedComposition.FirstOrDefault(ApplyViewFilter);

            // The controller is told directly about the chosen row, which may be null.
            SelectedMaterialChanged(ConsolidatedCompositionContext.SelectedItem);
        }

        /// <summary>
        /// Evaluates the current view in memory, matching the conditions
        /// SetConsolidatedCompositionView gives the grid, so that code-driven selection only lands
        /// on rows the grid shows. A view name that matches none of the four options throws instead
        /// of returning false.
        /// </summary>
        private bool ApplyViewFilter(ProductionOrderConsolidatedMaterialCompositionRow row)
        {
            if (MaterialViewName == BestmixProductionOrderFilterMaterials.All.Name)
                return true;

            if (MaterialViewName == BestmixProductionOrderFilterMaterials.Available.Name)
                return row.Available;

            if (MaterialViewName == BestmixProductionOrderFilterMaterials.InComposition.Name)
                return row.InComposition;

            if (MaterialViewName == BestmixProductionOrderFilterMaterials.Rejected.Name)
                return row.Rejected;

            throw new NotImplementedException($"BestmixProductionOrderFilterMaterials {MaterialViewName}");
        }

        /// <summary>
        /// Empties the current collection in place; the collection is only set by
        /// InitializeMaterialsConsolidatedComposition, so that must have run first.
        /// </summary>
        public void Clear()
        {
            ConsolidatedComposition!.Clear();
        }

        private bool HasAddIngredients =>
            !_controller.InProject &&
            Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderFunction_AddIngredients);

        private void InitializeConsolidatedCompositionShellControls()
        {
            // The button menu holds just the view filter button, which
            // OnMaterialViewFilterFieldEdited later finds again with OfType.
            var menuItemCollection = new NorrorelMenuItemCollection();
            var filterButton = this.CreateConsolidatedCompositionFilterButton();
            // The same FilterEdited call the edit handler makes after changing the selection, here
            // done once right after the button is created.
            filterButton.Filtercontext.FilterEdited();

            menuItemCollection.Add(filterButton);

            ConsolidatedCompositionButtons = menuItemCollection;
        }

        /// <summary>
        /// Builds a dropdown that offers every filter option as OR-combined check fields,
        /// preselects the current view, and uses All as the default value. It also sets
        /// MaterialViewToken, which serves as the key of the selected-values entry that the edit
        /// handler later clears and refills.
        /// </summary>
        private NorrorelMenuFilterButton CreateConsolidatedCompositionFilterButton()
        {
            var filtercontext = new NorrorelFilterDropdownContext();
            filtercontext.AddEnumFilterCheckFieldsOr(
                BestmixProductionOrderFilterMaterials.GetAll(),
                BestmixProductionOrderFilterMaterials.GetByName(MaterialViewName),
                BestmixToken.UiLabel_FormulaMaterialView, OnMaterialViewFilterFieldEdited);
            filtercontext.DefaultFilterValues.Add(BestmixProductionOrderFilterMaterials.All);
            MaterialViewToken = BestmixToken.UiLabel_FormulaMaterialView;

            filtercontext.SelectedFilterValues.Add(MaterialViewToken, new HashSet<string>());
            // Seeds the selection with the current view name, which
            // InitializeMaterialsConsolidatedComposition has already set.
            filtercontext.SelectedFilterValues[MaterialViewToken].Add(MaterialViewName!);

            ProductionOrderConsolidatedCompositionMaterialsFilterDropdownContext = filtercontext;

            return new NorrorelMenuFilterButton(ProductionOrderConsolidatedCompositionMaterialsFilterDropdownContext);
        }

        /// <summary>
        /// Runs when the user picks a view: it stores the new name, saves it under the view filter
        /// setting key, replaces the dropdown's selection with that single name, refreshes the
        /// filter button and rebuilds the grid's fixed filter. The selected row is not changed
        /// here.
        /// </summary>
        private Task OnMaterialViewFilterFieldEdited(FilterArgs arg)
        {
            MaterialViewName = arg.FilterFieldName;
            UserSettingsService.Data.SetValueForKey(
                _consolidatedMaterialCompositionViewFilterSettingKey.Name,
                MaterialViewName, false);

            // Clearing before adding keeps exactly one view name selected, for example switching
            // from All to Rejected leaves only Rejected.
            ProductionOrderConsolidatedCompositionMaterialsFilterDropdownContext!
                .SelectedFilterValues[MaterialViewToken!].Clear();
            ProductionOrderConsolidatedCompositionMaterialsFilterDropdownContext
                .SelectedFilterValues[MaterialViewToken!].Add(MaterialViewName);

            ConsolidatedCompositionButtons
                !.OfType<NorrorelMenuFilterButton>().First()
                .Filtercontext.FilterEdited();

            SetConsolidatedCompositionView();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Turns the view name into the grid's fixed filter, with one equality condition on the
        /// matching boolean column.
        /// </summary>
        private void SetConsolidatedCompositionView()
        {
            var filter = new NorrorelFilter<ProductionOrderConsolidatedMaterialCompositionRow>();

            if (MaterialViewName == BestmixProductionOrderFilterMaterials.Available.Name)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And,
                    x => x.Available, NorrorelFilterOperator.Equal, true,
                    NorrorelFilterFieldParenthesisMode.None);
            }
            else if (MaterialViewName == BestmixProductionOrderFilterMaterials.InComposition.Name)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And,
                    x => x.InComposition, NorrorelFilterOperator.Equal, true,
                    NorrorelFilterFieldParenthesisMode.None);
            }
            else if (MaterialViewName == BestmixProductionOrderFilterMaterials.Rejected.Name)
            {
                filter.AddFilterField(NorrorelBooleanOperator.And,
                    x => x.Rejected, NorrorelFilterOperator.Equal, true,
                    NorrorelFilterFieldParenthesisMode.None);
            }

            // For All, and for any name that matches no branch above, the filter has no fields, so
            // the grid shows every row.
            ConsolidatedCompositionContext!.FixedFilter = filter;
        }

        private NorrorelGridContext<ProductionOrderConsolidatedMaterialCompositionRow> 
            CreateConsolidatedCompositionContext()
        {
            var context = new NorrorelGridContext<ProductionOrderConsolidatedMaterialCompositionRow>
            {
                ShowAutoFilterRow = false
            };

            // These are the five row values MaterialRestrictionsDecorator reads, and they are
            // passed along with each decorator.
            var ignoreLimits = new Expression<Func<ProductionOrderConsolidatedMaterialCompositionRow, object>>[]
            {
                x => x.VisualMinimum,
                x => x.VisualMaximum,
                x => x.VisualLowerLimit,
                x => x.VisualUpperLimit,
                x => x.ProductionOrderVisualAmountOnType
            };

            context.AddFieldLabel(GridFieldKeys.ProductionOrderConsolidatedMaterialCompositionGridFieldKey.Code,
                x => x.Code);
            context.AddFieldLabel(GridFieldKeys.ProductionOrderConsolidatedMaterialCompositionGridFieldKey.Descr,
                x => x.Description);
            context.AddFieldLabel(GridFieldKeys.ProductionOrderConsolidatedMaterialCompositionGridFieldKey.ExtDescr,
                x => x.ExtendedDescription).WithIsVisible(false);

            context.AddFieldCheckBox(GridFieldKeys.ProductionOrderConsolidatedMaterialCompositionGridFieldKey.ExtraConstraint,
                    x => x.HasExtraConstraint)
                .WithFieldKey(GridFieldKeys.FormulaCompositionGridFieldKey.ExtraConstraint);

            // Minimum and maximum are editable outside view mode unless the row's IsReadonly is
            // set; each edit goes to the controller with the property name as a string.
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialCompositionGridFieldKey.Minimum,
                    x => x.VisualMinimum, !IsViewMode, _compositionDecimals,
                    arg => SetProductionOrderMaterialConstraintValue("VisualMinimum", arg))
                .WithDynamicIsReadonly<ProductionOrderConsolidatedMaterialCompositionRow>(x => x.IsReadonly)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualMinimum"), ignoreLimits);
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialCompositionGridFieldKey.Maximum,
                    x => x.VisualMaximum, !IsViewMode, _compositionDecimals,
                    arg => SetProductionOrderMaterialConstraintValue("VisualMaximum", arg))
                .WithDynamicIsReadonly<ProductionOrderConsolidatedMaterialCompositionRow>(x => x.IsReadonly)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualMaximum"), ignoreLimits);

            // Lower and upper limits also need the manage-limits function permission and have no
            // per-row read-only check.
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialCompositionGridFieldKey.LowerLimit,
                    x => x.VisualLowerLimit,
                    !IsViewMode && HasFunctionManageLowerAndUpperLimits,
                    _compositionDecimals,
                    arg => SetProductionOrderMaterialConstraintValue("VisualLowerLimit", arg))
                .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualLowerLimit"), ignoreLimits);
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialCompositionGridFieldKey.UpperLimit,
                    x => x.VisualUpperLimit,
                    !IsViewMode && HasFunctionManageLowerAndUpperLimits,
                    _compositionDecimals,
                    arg => SetProductionOrderMaterialConstraintValue("VisualUpperLimit", arg))
                .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualUpperLimit"), ignoreLimits);

            // The columns from here to OnType are display-only and have no edit callback.
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialCompositionGridFieldKey.AllocatedQuantity,
                x => x.AllocatedQuantity, false, _compositionDecimals);

            context.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialCompositionGridFieldKey.Percentage,
                x => x.ProductionOrderVisualAmountPercentage, false, _compositionDecimals);
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialCompositionGridFieldKey.PercentageProduct,
                x => x.ProductVisualAmountPercentage, false, _compositionDecimals);

            context.AddFieldLabel(GridFieldKeys.ProductionOrderConsolidatedMaterialCompositionGridFieldKey.Type,
                x => x.ConstraintTypeText);
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialCompositionGridFieldKey.OnType,
                x => x.ProductVisualAmountOnType, false, _compositionDecimals);
            // This column is shown read-only but still colored by the same restrictions decorator,
            // which receives VisualAmountOnType as its field name.
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialCompositionGridFieldKey.OnTypePO,
                    x => x.ProductionOrderVisualAmountOnType, false, _compositionDecimals)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, "VisualAmountOnType"), ignoreLimits);

            // Quantity and batch bounds use IsReadOnlyQuantity for their per-row read-only state
            // instead of IsReadonly.
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialCompositionGridFieldKey.MinimumQuantity,
                    x => x.VisualMinimumQuantity, !IsViewMode, _compositionDecimals,
                    arg => SetProductionOrderMaterialConstraintValue("VisualMinimumQuantity", arg))
                .WithDynamicIsReadonly<ProductionOrderConsolidatedMaterialCompositionRow>(x => x.IsReadOnlyQuantity);
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialCompositionGridFieldKey.MaximumQuantity,
                    x => x.VisualMaximumQuantity, !IsViewMode, _compositionDecimals,
                    arg => SetProductionOrderMaterialConstraintValue("VisualMaximumQuantity", arg))
                .WithDynamicIsReadonly<ProductionOrderConsolidatedMaterialCompositionRow>(x => x.IsReadOnlyQuantity);

            context.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialCompositionGridFieldKey.MinimumBatch,
                    x => x.VisualMinimumBatch, !IsViewMode, _compositionDecimals,
                    arg => SetProductionOrderMaterialConstraintValue("VisualMinimumBatch", arg))
                .WithDynamicIsReadonly<ProductionOrderConsolidatedMaterialCompositionRow>(x => x.IsReadOnlyQuantity);
            context.AddFieldNumeric(GridFieldKeys.ProductionOrderConsolidatedMaterialCompositionGridFieldKey.MaximumBatch,
                    x => x.VisualMaximumBatch, !IsViewMode, _compositionDecimals,
                    arg => SetProductionOrderMaterialConstraintValue("VisualMaximumBatch", arg))
                .WithDynamicIsReadonly<ProductionOrderConsolidatedMaterialCompositionRow>(x => x.IsReadOnlyQuantity);

            // A delegate rather than a fixed list, so a new collection passed to
            // InitializeMaterialsConsolidatedComposition shows up without rebuilding the context.
            context.DynamicItems = () => ConsolidatedComposition;
            // User selection in the grid reaches the controller through the same method that
            // InitializeMaterialsConsolidatedComposition calls directly.
            context.SelectedItemChanged += SelectedMaterialChanged;
            context.IsMultiSelect = false;
            context.HideEntitiesBlockedBySecurity = true;
            context.EnableCustomRowColoring = true;
            // Grid layout is stored per user under the grid setting key given to the constructor.
            context.UserSettings =
                (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(_consolidatedMaterialCompositionGridSettingKey);
            context.WithEmptyStatesManager(
                NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(
                    DetermineCurrentEmptyStateCallback,
                    EEmptyStatesViewSize.Large));

            return context;
        }

        /// <summary>
        /// Chooses the message for an empty grid. When any grid filter is active or the view is not
        /// All, it reports NoResults, for example for Rejected with no rejected rows; otherwise the
        /// composition itself is empty. It does nothing while the manager holds its current state.
        /// </summary>
        public void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
        {
            if (ctx.EmptyStatesManager.HoldCurrentState) return;

            if (gridFiltersActive || MaterialViewName != BestmixProductionOrderFilterMaterials.All.Name)
            {
                ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
                return;
            }

            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
        }

        private async Task SetProductionOrderMaterialConstraintValue(string gridFieldName, RowCellValue arg)
        {
            // Only edits on composition rows are forwarded; the order must already be set by
            // InitializeMaterialsConsolidatedComposition.
            if (arg.CurrentRow is ProductionOrderConsolidatedMaterialCompositionRow materialRow)
            {
                await _controller.OnMaterialConstraintValueEdited(ProductionOrder!, materialRow, gridFieldName);
            }
        }

        /// <summary>
        /// Every decorated column passes the same five row values, and only fieldName differs,
        /// which tells the common restrictions decorator which cell it is styling.
        /// </summary>
        private static NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue x, string fieldName)
        {
            var composition = (ProductionOrderConsolidatedMaterialCompositionRow)x.CurrentRow;
            double? min = composition.VisualMinimum;
            double? max = composition.VisualMaximum;
            double? lower = composition.VisualLowerLimit;
            double? upper = composition.VisualUpperLimit;
            double? value = composition.ProductionOrderVisualAmountOnType;

            return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(
                fieldName, min, max, lower, upper, value, composition));
        }

        /// <summary>
        /// The controller call is not awaited, and a completed task is returned at once.
        /// </summary>
        private Task SelectedMaterialChanged(ProductionOrderConsolidatedMaterialCompositionRow row)
        {
            _controller.OnMaterialSelected(row);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Selects the row of a given material when the current view shows it. Otherwise it falls
        /// back to the first visible row, for example the first available row when the view is
        /// Available and the requested material is not available. NorrorelTypedId.None leaves the
        /// selection unchanged.
        /// </summary>
        public void SelectMaterialRow(NorrorelTypedId materialTypedId)
        {
            if (materialTypedId == NorrorelTypedId.None) return;

            var row = ConsolidatedComposition!.FirstOrDefault(row => row.MaterialTypedId == materialTypedId);

            if (row != null && ApplyViewFilter(row))
            {
                ConsolidatedCompositionContext!.SelectedItem = row;
                return;
            }

            ConsolidatedCompositionContext!.SelectedItem = ConsolidatedComposition.FirstOrDefault(ApplyViewFilter);
        }
    }
}
