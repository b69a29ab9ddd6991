/*
 * Shows the lots grid of a production order project's materials tab, with a dropdown that narrows
 * the rows to one lot view and editable Minimum and Maximum constraint columns. The constructor
 * restores the saved lot view and the number of composition decimals from user settings.
 * OnInitialized then builds the grid context and filter controls, applies the matching fixed
 * filter, and loads rows through the materials controller. Later reload requests run at once while
 * the view is active; otherwise they set a flag that OnActivated consumes. Constraint edits go to
 * the controller, and the quantity and constraint cells are styled by a shared restrictions
 * decorator.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.SharedState;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Materials
{
    public class ProductionOrderProjectLotsControlViewModel
        : ViewModelBase, IProductionOrderProjectLotsControlViewModel
    {
        /// <summary>
        /// Decimal places for the available, allocated, minimum and maximum columns; read once in
        /// the constructor, so a changed setting only applies to a new instance.
        /// </summary>
        private readonly int _compositionDecimals;
        private readonly ProductionOrderProjectViewModelHelper _viewModelHelper;
        private readonly IProductionOrderProjectMaterialsController _materialsController;
        /// <summary>
        /// User setting that holds the selected lot view name; it is read in the constructor and
        /// rewritten on every dropdown edit.
        /// </summary>
        private readonly NorrorelUserSettingKey _lotViewSettingKey;
        private readonly ApplicationSettings _applicationSettings;
        /// <summary>
        /// Set by RefreshOnNextActivate when a reload is requested while the view is initialized
        /// but hidden; OnActivated reloads and then clears it.
        /// </summary>
        private bool _refreshMaterials = false;
        private NorrorelGridContext<ProductionOrderProjectProductionOrderLotRow> _lotsContext;
        private ProductionOrderProjectMaterialConsumptionLotRowCollection _lotRows;
        private NorrorelMenuItemCollection _compositionButtons;
        private NorrorelFilterDropdownContext _compositionFilterContext;
        private string _filterLotsName;
        private NorrorelEnum _filterLotsNameToken;
        /// <summary>
        /// Passed to BuildLotRows on every reload; it only changes through SyncStateChanged.
        /// </summary>
        private bool _synced;

        public ProductionOrderProjectLotsControlViewModel(
            ProductionOrderProjectViewModelHelper viewModelHelper,
            IProductionOrderProjectMaterialsController materialsController)
        {
            _viewModelHelper = viewModelHelper;
            _materialsController = materialsController;

            _lotViewSettingKey = UserSettingKey.ProductionOrderProject_MaterialsTab_LotViewFilter;
            // Only consulted in CreateCompositionContext, to decide whether the Status column
            // exists.
            _applicationSettings = new ApplicationSettings(ClientContext);

            var savedView = UserSettingsService.Data.GetValueForKey(_lotViewSettingKey.Name);
            // Falls back to All when nothing is stored. This must be set before InitializeLots,
            // because the filter dropdown preselects this name and ApplyViewFilter branches on it.
            FilterLotsName = savedView ?? BestmixProductionOrderProjectFilterLots.All.Name;

            var savedDecimals = UserSettingsService.Data
                .GetValueForKey(UserSettingKey.UserSettingsProductionOrder_CompositionDecimals.Name);
            // The value is stored as JSON, so a stored 2 gives two decimals; with no stored value
            // the grid uses 4.
            _compositionDecimals = savedDecimals?.FromJson<int>() ?? 4;
        }

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Lots;

        public NorrorelGridContext<ProductionOrderProjectProductionOrderLotRow> LotsContext
        {
            get => _lotsContext;
            private set
            {
                // Setters here raise a change notification only when the value really changes; the
                // static Equals also handles null on either side.
                if (Equals(_lotsContext, value)) return;
                _lotsContext = value;
                OnPropertyChanged(nameof(LotsContext));
            }
        }

        public ProductionOrderProjectMaterialConsumptionLotRowCollection LotRows
        {
            get => _lotRows;
            private set
            {
                if (Equals(_lotRows, value)) return;
                _lotRows = value;
                OnPropertyChanged(nameof(LotRows));
            }
        }

        public NorrorelMenuItemCollection CompositionButtons
        {
            get => _compositionButtons;
            private set
            {
                if (Equals(_compositionButtons, value)) return;
                _compositionButtons = value;
                OnPropertyChanged(nameof(CompositionButtons));
            }
        }

        public NorrorelFilterDropdownContext CompositionFilterDropdownContext
        {
            get => _compositionFilterContext;
            private set
            {
                if (Equals(_compositionFilterContext, value)) return;
                _compositionFilterContext = value;
                OnPropertyChanged(nameof(CompositionFilterDropdownContext));
            }
        }

        public string FilterLotsName
        {
            get => _filterLotsName;
            private set
            {
                // The comparison is ordinal, so a name differing only in case counts as a change.
                if (string.Equals(_filterLotsName, value, StringComparison.Ordinal)) return;
                _filterLotsName = value;
                OnPropertyChanged(nameof(FilterLotsName));
            }
        }

        public NorrorelEnum FilterLotsNameToken
        {
            get => _filterLotsNameToken;
            private set
            {
                if (Equals(_filterLotsNameToken, value)) return;
                _filterLotsNameToken = value;
                OnPropertyChanged(nameof(FilterLotsNameToken));
            }
        }

        public bool Synced
        {
            get => _synced;
            private set
            {
                if (_synced == value) return;
                _synced = value;
                OnPropertyChanged(nameof(Synced));
            }
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            // This runs after base initialization, so IsInitialized-dependent refresh logic is not
            // involved in the first load.
            await InitializeLots();
        }

        public override async Task OnActivated()
        {
            await base.OnActivated();
            // The flag is cleared only after the reload returns, so a reload that throws leaves it
            // set and the next activation tries again.
            if (_refreshMaterials)
            {
                await RefreshMaterials();
                _refreshMaterials = false;
            }
        }

        private async Task InitializeLots()
        {
            // The context must exist before ApplyViewFilter runs, because that method writes
            // LotsContext.FixedFilter.
            LotsContext = CreateCompositionContext();
            InitializeCompositionControls();
            ApplyViewFilter();
            await RefreshMaterials();
        }

        /// <summary>
        /// Replaces the whole collection; the grid pulls rows through its DynamicItems delegate, so
        /// it sees the new collection without being rebuilt.
        /// </summary>
        public async Task RefreshMaterials()
        {
            LotRows = await _materialsController.BuildLotRows(Synced);
        }

        public async Task OnAfterSolutionChanged()
        {
            await RefreshInstantlyOrDelayed();
        }

        public async Task SyncStateChanged(bool synced)
        {
            // A repeated report of the same state is ignored, so no reload happens.
            if (Synced == synced) return;
            Synced = synced;

            // Before initialization only the value is stored, and the first load in InitializeLots
            // uses it.
            if (IsInitialized)
            {
                await RefreshInstantlyOrDelayed();
            }
        }

        public void RefreshOnNextActivate()
        {
            // A hidden, initialized view defers the reload. Before initialization nothing is
            // needed, because InitializeLots loads anyway; an active view is reloaded by
            // RefreshInstantlyOrDelayed directly.
            if (IsInitialized && !IsActive)
            {
                _refreshMaterials = true;
            }
        }

        /// <summary>
        /// Example: if the solution changes while this tab is hidden, the flag is set; when the tab
        /// is shown, OnActivated reloads once.
        /// </summary>
        protected async Task RefreshInstantlyOrDelayed()
        {
            if (IsInitialized && IsActive)
            {
                await RefreshMaterials();
            }
            else
            {
                RefreshOnNextActivate();
            }
        }

        #region Lot view filter (All / Available / In composition / Rejected)

        private void InitializeCompositionControls()
        {
            CompositionFilterDropdownContext = CreateCompositionFilterContext();
            var lotsButton = new NorrorelMenuFilterButton(CompositionFilterDropdownContext);
            // FilterEdited is called once at creation; OnLotsViewFilterFieldEdited calls it again
            // on the same button after each selection.
            lotsButton.Filtercontext.FilterEdited();
            CompositionButtons = new NorrorelMenuItemCollection { lotsButton };
        }

        private NorrorelFilterDropdownContext CreateCompositionFilterContext()
        {
            var filterContext = new NorrorelFilterDropdownContext();
            // All view options come from GetAll. The current one is looked up by the saved name,
            // and OnLotsViewFilterFieldEdited is the callback.
            filterContext.AddEnumFilterCheckFieldsOr(
                BestmixProductionOrderProjectFilterLots.GetAll(),
                BestmixProductionOrderProjectFilterLots.GetByName(FilterLotsName),
                BestmixToken.UiLabel_FormulaMaterialView,
                OnLotsViewFilterFieldEdited);

            // All is registered as the default value of this filter.
            filterContext.DefaultFilterValues
                .Add(BestmixProductionOrderProjectFilterLots.All);

            FilterLotsNameToken = BestmixToken.UiLabel_FormulaMaterialView;
            // Selected values are kept per token as a set; here it holds just the current view
            // name.
            filterContext.SelectedFilterValues
                .Add(FilterLotsNameToken, new System.Collections.Generic.HashSet<string>());
            filterContext.SelectedFilterValues[FilterLotsNameToken].Add(FilterLotsName);

            return filterContext;
        }

        private Task OnLotsViewFilterFieldEdited(FilterArgs arg)
        {
            // The chosen name is saved at once, so the next instance restores it in its
            // constructor.
            FilterLotsName = arg.FilterFieldName;
            UserSettingsService.Data.SetValueForKey(
                _lotViewSettingKey.Name, FilterLotsName);
            ApplyViewFilter();
            // Clearing before adding keeps exactly one selected view name in the set.
            CompositionFilterDropdownContext.SelectedFilterValues[FilterLotsNameToken].Clear();
            CompositionFilterDropdownContext.SelectedFilterValues[FilterLotsNameToken].Add(FilterLotsName);
            // Uses the single filter button created in InitializeCompositionControls.
            CompositionButtons
                .OfType<NorrorelMenuFilterButton>()
                .First().Filtercontext.FilterEdited();
            return Task.CompletedTask;
        }

        private void ApplyViewFilter()
        {
            // A fresh filter replaces the previous one each time. Each recognized view name adds
            // one And condition on Available or Allocated. All, or any unrecognized name, adds
            // none, so every row is shown.
            var fixedFilter = new NorrorelFilter<ProductionOrderProjectProductionOrderLotRow>();

            if (FilterLotsName == BestmixProductionOrderProjectFilterLots.Available.Name)
            {
                fixedFilter.AddFilterField(
                    NorrorelBooleanOperator.And,
                    x => x.Available, NorrorelFilterOperator.Equals, true);
            }
            else if (FilterLotsName == BestmixProductionOrderProjectFilterLots.InComposition.Name)
            {
                fixedFilter.AddFilterField(
                    NorrorelBooleanOperator.And,
                    x => x.Allocated, NorrorelFilterOperator.Equals, true);
            }
            else if (FilterLotsName == BestmixProductionOrderProjectFilterLots.Rejected.Name)
            {
                fixedFilter.AddFilterField(
                    NorrorelBooleanOperator.And,
                    x => x.Allocated, NorrorelFilterOperator.Equals, false);
            }

            LotsContext.FixedFilter = fixedFilter;
        }

        #endregion

        #region Composition lots grid

        private NorrorelGridContext<ProductionOrderProjectProductionOrderLotRow>
            CreateCompositionContext()
        {
            // The grid is built with an auto-filter row, so users can filter further on top of the
            // fixed view filter.
            NorrorelGridContext<ProductionOrderProjectProductionOrderLotRow>? context =
                new NorrorelGridContext<ProductionOrderProjectProductionOrderLotRow>()
                {
                    ShowAutoFilterRow = true
                };

            // The row fields that MaterialRestrictionsDecorator reads; they are passed with each
            // decorated column.
            Expression<Func<ProductionOrderProjectProductionOrderLotRow, object>>[] restrictionFields =
            {
                x => x.AllocatedQuantity,
                x => x.VisualMinimum,
                x => x.VisualMaximum,
            };

            #region Header

            context.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
            context.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
            context.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.ExtendedDescription)
                .WithIsVisible(false);
            context.AddFieldLabel(BestmixToken.Field_InternalReference, x => x.InternalReference);
            context.AddFieldLabel(BestmixToken.Field_Site, x => x.SiteDescription);
            context.AddFieldLabel(BestmixToken.Field_StorageBin, x => x.StorageBin);
            context.AddFieldLabel(BestmixToken.Field_StorageLocation, x => x.StorageLocation);
            context.AddFieldLabel(BestmixToken.Field_Packaging, x => x.LotPackaging);
            context.AddFieldLabel(BestmixToken.Field_AveragePackagingSize, x => x.AveragePackagingSizeWithUnit);
            // Packaging count always shows two decimals, regardless of the user setting.
            context.AddFieldNumeric(BestmixToken.Field_NumberOfPackagings, x => x.NumberOfPackagings, false, 2);
            // Without statuses enabled, the grid has no Status column at all.
            if (_applicationSettings.UseStatuses)
            {
                context.AddFieldLabel(BestmixToken.Field_Status, x => x.Status);
            }
            context.AddFieldNumeric(BestmixToken.Field_AvailableQuantity, x => x.AvailableQuantity, false, _compositionDecimals);
            // The allocated cell is decorated with the same minimum, maximum and allocated values
            // as the constraint columns, identified by its own field name.
            context.AddFieldNumeric(BestmixToken.Field_AllocatedQuantity, x => x.AllocatedQuantity, false, _compositionDecimals)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderProjectProductionOrderLotRow.AllocatedQuantity)), restrictionFields);
            context.AddFieldCheckBox(BestmixToken.Field_Allocated, x => x.Allocated);
            context.AddFieldDate(BestmixToken.Field_IntakeDate, x => x.IntakeDateLocal);
            context.AddFieldDate(BestmixToken.Field_AvailableDate, x => x.AvailableDateLocal);
            context.AddFieldDate(BestmixToken.Field_ShelflifeDate, x => x.ShelflifeDateLocal);
            context.AddFieldNumeric(BestmixToken.Field_Price, x => x.VisualPrice, false, 2);

            context.AddFieldLabel(BestmixToken.Field_MaterialCode, x => x.LinkedMaterialCode);
            context.AddFieldLabel(BestmixToken.Field_MaterialDescription, x => x.LinkedMaterialDescription);
            context.AddFieldLabel(BestmixToken.Field_MaterialExtendedDescription, x => x.LinkedMaterialExtendedDescription)
                .WithIsVisible(false);
            context.AddFieldLabel(BestmixToken.Field_MaterialSite, x => x.LinkedMaterialSite);
            context.AddFieldNumericInt(BestmixToken.Field_MaterialVersion, x => x.LinkedMaterialVersion);

            #endregion

            #region Constraints

            // Minimum and Maximum are the only columns here added with true and an edit callback;
            // each callback passes its field name so one handler serves both.
            context.AddFieldNumeric(BestmixToken.Field_Minimum, x => x.VisualMinimum, true, _compositionDecimals,
                    arg => OnGlobalLotConstraintValueEdited(nameof(ProductionOrderProjectProductionOrderLotRow.VisualMinimum), arg))
                .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderProjectProductionOrderLotRow.VisualMinimum)), restrictionFields);
            context.AddFieldNumeric(BestmixToken.Field_Maximum, x => x.VisualMaximum, true, _compositionDecimals,
                    arg => OnGlobalLotConstraintValueEdited(nameof(ProductionOrderProjectProductionOrderLotRow.VisualMaximum), arg))
                .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderProjectProductionOrderLotRow.VisualMaximum)), restrictionFields);

            #endregion

            // This delegate reads LotRows each time it is called, which is why RefreshMaterials
            // only needs to replace that property.
            context.DynamicItems = () => LotRows;
            context.HideEntitiesBlockedBySecurity = true;
            context.EnableCustomRowColoring = true;

            // Column layout is stored under a template key derived through the view model helper.
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
                _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.ProductionOrderProject_Material_Lots_Grid));

            return context;
        }

        #endregion

        #region Global lot constraints

        private async Task OnGlobalLotConstraintValueEdited(string gridFieldName, RowCellValue arg)
        {
            // The new value is taken from the row's property named by gridFieldName, not from the
            // cell argument.
            var row = (ProductionOrderProjectProductionOrderLotRow)arg.CurrentRow;

            // Only the two constraint callbacks call this handler, passing VisualMinimum or
            // VisualMaximum; any other name throws.
            double? newValue = gridFieldName switch
            {
                nameof(ProductionOrderProjectProductionOrderLotRow.VisualMinimum) => row.VisualMinimum,
                nameof(ProductionOrderProjectProductionOrderLotRow.VisualMaximum) => row.VisualMaximum,
                _ => throw new NotImplementedException($"Field {gridFieldName} has not been implemented."),
            };

            // The edit is keyed by the row's MaterialTypedId rather than the lot, and is sent with
            // the field name and the nullable new value.
            var funcArg = new ProductionOrderProjectSetGlobalMaterialConstraintValueArg(
                materialTypedId: row.MaterialTypedId,
                fieldName: gridFieldName,
                newValue: newValue);

            await _materialsController.OnGlobalLotConstraintValueEdited(funcArg);
        }

        #endregion

        #region Row coloring

        private static NorrorelGridCellDecoration MaterialRestrictionsDecorator
            (RowCellValue rowCell, string fieldName)
        {
            // The row may be null; the null-conditional reads then leave minimum, maximum and the
            // current value all null.
            var row = (ProductionOrderProjectProductionOrderLotRow)rowCell.CurrentRow;

            double? minimum = null;
            double? maximum = null;

            if (row?.VisualMinimum is not null)
            {
                // Minimum and maximum stay null unless the row carries a value for them.
                minimum = double.Parse(row?.VisualMinimum.ToString()!);
            }

            if (row?.VisualMaximum is not null)
            {
                maximum = double.Parse(row?.VisualMaximum.ToString()!);
            }

            // Every decorated column compares against AllocatedQuantity. Example: a Minimum cell
            // with minimum 10, maximum 20 and allocated 15 passes VisualMinimum, 10, 20 and 15.
            double? currentValue = row?.AllocatedQuantity;

            // Only the field name, minimum, maximum, current value and row come from this grid.
            // Every other positional argument is a fixed null, false, true or default value.
            return CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(
                fieldName, minimum, maximum,
                null, null,
                currentValue,
                row,
                null, null, null, null, null, null,
                null,
                true,
                null, null, null, null,
                false,
                null,
                false,
                null,
                false,
                true,
                null, null,
                null, null,
                default(OptimizationType),
                null, null,
                null,
                false));
        }

        #endregion
    }
}
