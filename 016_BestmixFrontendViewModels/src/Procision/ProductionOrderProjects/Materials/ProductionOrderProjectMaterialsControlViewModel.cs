/*
 * A view model for a materials tab in a production order project. The constructor reads two user
 * settings: the chosen material view and the number of decimals. On first initialization it builds
 * the materials grid and a single filter dropdown button, applies the view filter, and loads rows
 * from the materials controller. Solution or sync-state changes reload the rows at once when the
 * tab is active, or set a flag that OnActivated consumes later. Minimum and maximum edits go back
 * to the controller, and the allocated, minimum and maximum cells are drawn by a shared
 * restrictions decorator.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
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
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.SharedState;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Materials;

public class ProductionOrderProjectMaterialsControlViewModel : ViewModelBase, IProductionOrderProjectMaterialsControlViewModel
{
    /// <summary>
    /// Read only in the constructor and used only when the grid columns are built, so a later
    /// change to the setting has no effect on this instance.
    /// </summary>
    private readonly int _compositionDecimals;
    private readonly ProductionOrderProjectViewModelHelper _viewModelHelper;
    private readonly IProductionOrderProjectMaterialsController _materialsController;
    private readonly NorrorelUserSettingKey _materialViewSettingKey;
    /// <summary>
    /// Set by RefreshOnNextActivate when a refresh is requested while the tab is not active;
    /// OnActivated clears it.
    /// </summary>
    private bool _refreshMaterials;

    public ProductionOrderProjectMaterialsControlViewModel(
        ProductionOrderProjectViewModelHelper viewModelHelper,
        ProductionOrderProjectMaterialsController materialsController)
    {
        _viewModelHelper = viewModelHelper;
        _materialsController = materialsController;
        _materialViewSettingKey = UserSettingKey.ProductionOrderProject_MaterialsTab_MaterialsViewFilter;
        // The view name is stored as a plain string, the one written by
        // OnMaterialViewFilterFieldEdited, so it is used without JSON conversion.
        var storedViewFilter = UserSettingsService.Data.GetValueForKey(_materialViewSettingKey.Name);
        FilterMaterialsName = storedViewFilter ?? BestmixProductionOrderProjectFilterMaterials.All.Name;
        var storedDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsProductionOrder_CompositionDecimals.Name);
        // The decimals setting is JSON. If nothing is stored, the null flows through and the value
        // is 4.
        _compositionDecimals = storedDecimals?.FromJson<int>() ?? 4;
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Materials;

    public NorrorelGridContext<ProductionOrderProjectProductionOrderMaterialRow> MaterialsContext
    {
        get;
        private set
        {
            // Every property setter here returns early on an equal value, so OnPropertyChanged
            // fires only on a real change.
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(MaterialsContext));
        }
    }

    public ProductionOrderProjectMaterialConsumptionMaterialRowCollection MaterialRows
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(MaterialRows));
        }
    }

    public NorrorelMenuItemCollection CompositionButtons
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(CompositionButtons));
        }
    }

    public NorrorelFilterDropdownContext CompositionFilterDropdownContext
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(CompositionFilterDropdownContext));
        }
    }

    public string FilterMaterialsName
    {
        get;
        private set
        {
            // The comparison is ordinal, so names that differ only in case still count as a
            // change.
            if (string.Equals(field, value, StringComparison.Ordinal))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(FilterMaterialsName));
        }
    }

    public NorrorelEnum FilterMaterialsToken
    {
        get;
        private set
        {
            if (Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(FilterMaterialsToken));
        }
    }

    /// <summary>
    /// Passed to BuildMaterialRows on each refresh. It changes only through SyncStateChanged.
    /// </summary>
    public bool Synced
    {
        get;
        private set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(Synced));
        }
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        // The rows load here, after the base initialization, rather than in the constructor.
        await InitializeMaterials();
    }

    public override async Task OnActivated()
    {
        await base.OnActivated();
        if (_refreshMaterials)
        {
            // The flag is cleared only after the refresh completes. If RefreshMaterials throws,
            // the flag stays set and the next activation tries again.
            await RefreshMaterials();
            _refreshMaterials = false;
        }
    }

    private async Task InitializeMaterials()
    {
        // The order matters. ApplyViewFilter writes MaterialsContext.FixedFilter, so the grid must
        // exist first, and the dropdown uses FilterMaterialsName, which the constructor has
        // already set.
        MaterialsContext = CreateMaterialsContext();
        CompositionFilterDropdownContext = CreateCompositionFilterContext();
        var filterDropdownButton = new NorrorelMenuFilterButton(CompositionFilterDropdownContext);
        // This is the same call made after every selection change, so the first display matches
        // the stored selection.
        filterDropdownButton.Filtercontext.FilterEdited();
        CompositionButtons = new NorrorelMenuItemCollection
        {
            filterDropdownButton
        };
        // The filter is set before the rows load, so the first load is already filtered.
        ApplyViewFilter();
        await RefreshMaterials();
    }

    public async Task RefreshMaterials()
    {
        // The whole collection is replaced. The grid reads it through the DynamicItems lambda, so
        // no new grid context is needed.
        MaterialRows = await _materialsController.BuildMaterialRows(Synced);
    }

    public async Task OnAfterSolutionChanged()
    {
        await RefreshInstantlyOrDelayed();
    }

    public async Task SyncStateChanged(bool synced)
    {
        // A repeated value does nothing. Before initialization only the value is stored, and
        // InitializeMaterials then uses it in its first load.
        if (Synced != synced)
        {
            Synced = synced;
            if (IsInitialized)
            {
                await RefreshInstantlyOrDelayed();
            }
        }
    }

    public void RefreshOnNextActivate()
    {
        // Before initialization nothing is flagged, because OnInitialized loads anyway. While the
        // tab is active this call also does nothing, so callers that need an immediate reload use
        // RefreshInstantlyOrDelayed.
        if (IsInitialized && !IsActive)
        {
            _refreshMaterials = true;
        }
    }

    protected async Task RefreshInstantlyOrDelayed()
    {
        // Rows reload right away only when the tab is initialized and visible; in every other case
        // the reload is deferred.
        if (IsInitialized && IsActive)
        {
            await RefreshMaterials();
        }
        else
        {
            RefreshOnNextActivate();
        }
    }

    private NorrorelFilterDropdownContext CreateCompositionFilterContext()
    {
        var filterContext = new NorrorelFilterDropdownContext();

        // Offers every material view value as OR checkboxes, preselects the current name and
        // routes edits to OnMaterialViewFilterFieldEdited.
        filterContext.AddEnumFilterCheckFieldsOr(
            BestmixProductionOrderProjectFilterMaterials.GetAll(),
            BestmixProductionOrderProjectFilterMaterials.GetByName(FilterMaterialsName),
            BestmixToken.UiLabel_FormulaMaterialView,
            OnMaterialViewFilterFieldEdited);

        filterContext.DefaultFilterValues.Add(BestmixProductionOrderProjectFilterMaterials.All);

        // This token is the key under which SelectedFilterValues holds the chosen name.
        // OnMaterialViewFilterFieldEdited indexes by it, so it must be added here before any edit.
        FilterMaterialsToken = BestmixToken.UiLabel_FormulaMaterialView;
        filterContext.SelectedFilterValues.Add(FilterMaterialsToken, []);
        filterContext.SelectedFilterValues[FilterMaterialsToken].Add(FilterMaterialsName);

        return filterContext;
    }

    private Task OnMaterialViewFilterFieldEdited(FilterArgs arg)
    {
        // The new name is saved at once as a raw string, which the constructor reads back next
        // time.
        FilterMaterialsName = arg.FilterFieldName;

        UserSettingsService.Data.SetValueForKey(_materialViewSettingKey.Name, FilterMaterialsName);
        // The list is cleared before the add so that it always holds exactly one view name.
        CompositionFilterDropdownContext.SelectedFilterValues[FilterMaterialsToken].Clear();
        CompositionFilterDropdownContext.SelectedFilterValues[FilterMaterialsToken].Add(FilterMaterialsName);
        // InitializeMaterials puts only one filter button in CompositionButtons, so First finds
        // the button built from this context.
        CompositionButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();
        ApplyViewFilter();

        return Task.CompletedTask;
    }

    private void ApplyViewFilter()
    {
        var materialsFilter = new NorrorelFilter<ProductionOrderProjectProductionOrderMaterialRow>();

        // Example: for the Available name the filter keeps rows with Available == true. For any
        // other name, All included, the filter stays empty and all rows show.
        if (FilterMaterialsName == BestmixProductionOrderProjectFilterMaterials.Available.Name)
        {
            materialsFilter.AddFilterField(x => x.Available, NorrorelFilterOperator.Equal, filterValue: true);
        }
        else if (FilterMaterialsName == BestmixProductionOrderProjectFilterMaterials.WithConstraints.Name)
        {
            materialsFilter.AddFilterField(x => x.IsWithConstraints, NorrorelFilterOperator.Equal, filterValue: true);
        }

        // Each call replaces the previous fixed filter rather than adding to it.
        MaterialsContext.FixedFilter = materialsFilter;
    }

    private NorrorelGridContext<ProductionOrderProjectProductionOrderMaterialRow> CreateMaterialsContext()
    {
        var gridContext = new NorrorelGridContext<ProductionOrderProjectProductionOrderMaterialRow>();
        // These three fields are passed with the decorator on each of the allocated, minimum and
        // maximum columns, because that decorator reads these same three values.
        var restrictionFields = new Expression<Func<ProductionOrderProjectProductionOrderMaterialRow, object>>[]
        {
            x => x.AllocatedQuantity,
            x => x.VisualMinimum,
            x => x.VisualMaximum
        };

        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Object.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Object.DescriptionText);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Object.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(BestmixToken.Field_ProductSite, x => x.ProductSite);
        gridContext.AddFieldLabel(BestmixToken.Field_ProductCustomer, x => x.ProductCustomer).WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => (IComparable) x.Version);
        gridContext.AddFieldNumeric(BestmixToken.Field_AvailableQuantity, x => x.AvailableQuantity, isEditable: false, numberOfDecimals: _compositionDecimals);
        gridContext
            .AddFieldNumeric(BestmixToken.Field_AllocatedQuantity, x => x.AllocatedQuantity, isEditable: false, numberOfDecimals: _compositionDecimals)
            .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderProjectProductionOrderMaterialRow.AllocatedQuantity)), restrictionFields);
        // The false means not editable. No decimals are given, unlike the other numeric columns.
        gridContext.AddFieldNumeric(BestmixToken.Field_Lots, x => x.NumberOfLots, false);
        // Minimum and maximum are the only editable columns. An edit sends the field name so that
        // one handler serves both.
        gridContext
            .AddFieldNumeric(
                BestmixToken.Field_Minimum,
                x => x.VisualMinimum,
                true,
                _compositionDecimals,
                arg => OnGlobalMaterialConstraintValueEdited(nameof(ProductionOrderProjectProductionOrderMaterialRow.VisualMinimum), arg))
            .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderProjectProductionOrderMaterialRow.VisualMinimum)), restrictionFields);
        gridContext
            .AddFieldNumeric(
                BestmixToken.Field_Maximum,
                x => x.VisualMaximum,
                true,
                _compositionDecimals,
                arg => OnGlobalMaterialConstraintValueEdited(nameof(ProductionOrderProjectProductionOrderMaterialRow.VisualMaximum), arg))
            .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderProjectProductionOrderMaterialRow.VisualMaximum)), restrictionFields);
        // The lambda reads MaterialRows each time it is called, so replacing the collection in
        // RefreshMaterials is picked up.
        gridContext.DynamicItems = () => MaterialRows;
        gridContext.HideEntitiesBlockedBySecurity = true;
        gridContext.EnableCustomRowColoring = true;
        // The grid settings key is resolved through the helper rather than used directly.
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(
            _viewModelHelper.GetOrCreateUserTemplateKey(
                UserSettingKey.ProductionOrderProject_Material_Materials_Grid));

        return gridContext;
    }

    private async Task OnGlobalMaterialConstraintValueEdited(string gridFieldName, RowCellValue arg)
    {
        // A row of any other type would throw InvalidCastException here.
        var material = (ProductionOrderProjectProductionOrderMaterialRow) arg.CurrentRow;
        double? constraintValue;
        // The field name chooses which row value to send. Only these two names are wired up in
        // CreateMaterialsContext; any other name throws.
        if (gridFieldName == nameof(ProductionOrderProjectProductionOrderMaterialRow.VisualMinimum))
        {
            constraintValue = material.VisualMinimum;
        }
        else if (gridFieldName == nameof(ProductionOrderProjectProductionOrderMaterialRow.VisualMaximum))
        {
            constraintValue = material.VisualMaximum;
        }
        else
        {
            throw new NotImplementedException($"Field {gridFieldName} has not been implemented.");
        }

        // The row's current value, which may be null, is sent with the material id and field name.
        // The controller handles the rest.
        var arg2 = new ProductionOrderProjectSetGlobalMaterialConstraintValueArg(material.MaterialTypedId, gridFieldName, constraintValue);
        await _materialsController.OnGlobalMaterialConstraintValueEdited(arg2);
    }

    private static NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue rowCell, string fieldName)
    {
        // A null CurrentRow is tolerated: the null checks below leave both limits and the amount
        // null.
        var row = (ProductionOrderProjectProductionOrderMaterialRow) rowCell.CurrentRow;
        double? productionOrderMinimum = null;
        if (row?.VisualMinimum != null)
        {
            // The limits are converted through text into plain nullable doubles for the decorator
            // argument.
            productionOrderMinimum = double.Parse(row.VisualMinimum.ToString());
        }
        double? productionOrderMaximum = null;
        if (row?.VisualMaximum != null)
        {
            productionOrderMaximum = double.Parse(row.VisualMaximum.ToString());
        }

        // The allocated quantity is the amount that the decorator compares against the minimum and
        // maximum.
        var productionOrderAmount = row?.AllocatedQuantity;
        // Only the field name, minimum, maximum, amount and row carry data. The rest are fixed
        // nulls, flags and a default OptimizationType, in the positions the constructor expects.
        var arg = new RestrictionsDecoratorArg(
            fieldName,
            productionOrderMinimum,
            productionOrderMaximum,
            null,
            null,
            productionOrderAmount,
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
            null, null, null,
            false);

        // The cell's look comes entirely from the shared RestrictionsDecorator; this method only
        // builds its argument.
        return CommonGridCellDecorators.RestrictionsDecorator(arg);
    }
}
