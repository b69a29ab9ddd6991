/*
 * Drives the materials grid of a production order's composition, with its toolbar, view filter,
 * context menu and the editing of included production orders. The constructor stores its
 * collaborators and reads the decimals setting. InitializeMaterialsComposition then sets the order
 * and rows, builds the grid, buttons and fixed filter on its first call only, and selects the
 * first visible row. The material view name (All, Available, InComposition or Rejected) is shared
 * state: it is loaded from a user setting and changed through the filter dropdown. ApplyViewFilter
 * uses it for selection, and SetCompositionView uses it for the grid's fixed filter. Adds,
 * removes, selections and constraint edits are handed to the controller; Synced decides whether
 * included orders may be opened.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.FilterDropdown;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Procision;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using DomainObjectFunctionPermissions = Bestmix.Domain.DomainObjectFunctionPermissions;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls;

/// <summary>
/// Holds no data logic of its own: every change to the order goes through the injected controller,
/// and this class only keeps the grid and its selection in step.
/// </summary>
public sealed class ProductionOrderCompositionMaterialsControlViewModel : ViewModelBase
{
    /// <summary>
    /// Decimal places for most numeric columns, read once from the production order setting, with 4
    /// as the fallback. The three integer optimization columns use a separate recipe setting read
    /// in CreateCompositionContext.
    /// </summary>
    private readonly int _compositionDecimals;

    /// <summary>
    /// Only passed on to the toggle view control created in InitializeCompositionShellControls.
    /// </summary>
    private readonly IProductionOrderCompositionControl _compositionControl;

    /// <summary>
    /// Required collaborator, so the constructor throws on null. It receives ingredient adds and
    /// removes, material selection, constraint edits, and the setup and result of the include edit
    /// dialog.
    /// </summary>
    private readonly IProductionOrderCompositionController _controller;

    /// <summary>
    /// Key of the stored grid layout, applied to the grid context before the template settings.
    /// </summary>
    private readonly NorrorelUserSettingKey _materialCompositionGridSettingKey;

    /// <summary>
    /// Key under which the chosen material view name is stored. It is read on each
    /// InitializeMaterialsComposition and written when the filter changes.
    /// </summary>
    private readonly NorrorelUserSettingKey _materialCompositionViewFilterSettingKey;

    private readonly List<NorrorelGridTemplateSetting> _materialGridTemplateSettings;

    /// <summary>
    /// Gates double-click and context menu editing of included production orders, and sets the
    /// initial Synced value.
    /// </summary>
    private readonly bool _allowEditingIncludes;

    /// <summary>
    /// Set once the grid, buttons and filter exist. The remove command also checks it before it can
    /// run.
    /// </summary>
    private bool _initialized;

    private NorrorelMenuItemCollection _compositionButtons;

    private string _materialViewName;

    private NorrorelEnum _materialViewToken;

    private NorrorelFilterDropdownContext _productionOrderCompositionMaterialsFilterDropdownContext;

    private ProductionOrderCompositionToggleViewControlViewModel _toggleViewControl;

    private Bestmix.Domain.DomainObjects.Procision.ProductionOrder _productionOrder;

    /// <summary>
    /// While false, CanEditInclude rejects every row, so included orders cannot be opened.
    /// </summary>
    private bool _synced;

    public ProductionOrderCompositionMaterialsControlViewModel(
        IProductionOrderCompositionControl compositionControl,
        IProductionOrderCompositionController controller,
        NorrorelUserSettingKey materialCompositionGridSettingKey,
        NorrorelUserSettingKey materialCompositionViewFilterSettingKey,
        List<NorrorelGridTemplateSetting> materialGridTemplateSettings,
        bool isViewMode,
        bool allowEditingIncludes)
    {
        _compositionControl = compositionControl;
        _controller = controller ?? throw new ArgumentNullException(nameof(controller));
        _materialCompositionGridSettingKey = materialCompositionGridSettingKey;
        _materialCompositionViewFilterSettingKey = materialCompositionViewFilterSettingKey;
        _materialGridTemplateSettings = materialGridTemplateSettings;
        _allowEditingIncludes = allowEditingIncludes;
        IsViewMode = isViewMode;
        // When editing includes is not allowed, Synced starts false and stays so until
        // SyncStateChanged(true) is called.
        Synced = _allowEditingIncludes;
        // A missing setting gives null through the null-conditional chain, so the fallback is 4; a
        // stored 2 gives two decimal places.
        _compositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsProductionOrder_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
    }

    public bool Initialized
    {
        get => _initialized;
        private set
        {
            if (_initialized == value) return;
            _initialized = value;
            OnPropertyChanged(nameof(Initialized));
        }
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Materials;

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

    public string MaterialViewName
    {
        get => _materialViewName;
        set
        {
            if (string.Equals(_materialViewName, value)) return;
            _materialViewName = value;
            OnPropertyChanged(nameof(MaterialViewName));
        }
    }

    public NorrorelEnum MaterialViewToken
    {
        get => _materialViewToken;
        private set
        {
            if (Equals(_materialViewToken, value)) return;
            _materialViewToken = value;
            OnPropertyChanged(nameof(MaterialViewToken));
        }
    }

    public NorrorelFilterDropdownContext ProductionOrderCompositionMaterialsFilterDropdownContext
    {
        get => _productionOrderCompositionMaterialsFilterDropdownContext;
        private set
        {
            if (Equals(_productionOrderCompositionMaterialsFilterDropdownContext, value)) return;
            _productionOrderCompositionMaterialsFilterDropdownContext = value;
            OnPropertyChanged(nameof(ProductionOrderCompositionMaterialsFilterDropdownContext));
        }
    }

    public ProductionOrderCompositionToggleViewControlViewModel ToggleViewControl
    {
        get => _toggleViewControl;
        private set
        {
            if (Equals(_toggleViewControl, value)) return;
            _toggleViewControl = value;
            OnPropertyChanged(nameof(ToggleViewControl));
        }
    }

    public Bestmix.Domain.DomainObjects.Procision.ProductionOrder ProductionOrder
    {
        get => _productionOrder;
        private set
        {
            if (Equals(_productionOrder, value)) return;
            _productionOrder = value;
            // HasAccessRead is computed from ProductionOrder, so bindings to it are refreshed
            // whenever the order is replaced.
            OnPropertyChanged(nameof(HasAccessRead));
            OnPropertyChanged(nameof(ProductionOrder));
        }
    }

    public bool IsViewMode { get; }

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

    /// <summary>
    /// Passed as the extra predicate of both context menu buttons; it is evaluated against the
    /// current order each time.
    /// </summary>
    private bool HasAccessRead => Permissions.HasDataPermission(ProductionOrder, EntityPermission.Read);

    private bool HasFunctionManageLowerAndUpperLimits => Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.ProductionOrderFunction_ManageLowerAndUpperLimits);

    private ProductionOrderMaterialCompositionRowCollection _composition;

    public ProductionOrderMaterialCompositionRowCollection Composition
    {
        get => _composition;
        private set
        {
            if (Equals(_composition, value)) return;
            _composition = value;
            OnPropertyChanged(nameof(Composition));
        }
    }

    private NorrorelGridContext<ProductionOrderMaterialCompositionRow> _compositionContext;

    public NorrorelGridContext<ProductionOrderMaterialCompositionRow> CompositionContext
    {
        get => _compositionContext;
        private set
        {
            if (Equals(_compositionContext, value)) return;
            _compositionContext = value;
            OnPropertyChanged(nameof(CompositionContext));
        }
    }

    /// <summary>
    /// May be called repeatedly. Each call replaces the order and rows and reloads the view name,
    /// but the grid columns, buttons and fixed filter are built only from the order given on the
    /// first call.
    /// </summary>
    public void InitializeMaterialsComposition(
       Bestmix.Domain.DomainObjects.Procision.ProductionOrder productionOrder,
       ProductionOrderMaterialCompositionRowCollection composition)
    {
        ProductionOrder = productionOrder;
        string materialViewName = UserSettingsService.Data.GetValueForKey(_materialCompositionViewFilterSettingKey.Name);
        // Falls back to the All view when no name has been stored yet.
        MaterialViewName = materialViewName ?? BestmixProductionOrderFilterMaterials.All.Name;

        Composition = composition;

        if (!Initialized)
        {
            CompositionContext = CreateCompositionContext();
            InitializeCompositionShellControls();
            SetCompositionView();
            Initialized = true;
        }

        // Selects the first row that passes the current view, or null when none does. The
        // controller is then told about that selection directly, including a null one.
        CompositionContext.SelectedItem = Composition.FirstOrDefault(ApplyViewFilter);
        SelectedMaterialChanged(CompositionContext.SelectedItem);
    }

    /// <summary>
    /// Applies the view to rows in memory, mirroring SetCompositionView. For example, the Available
    /// view keeps only rows with Available set. A name outside the four known views throws
    /// NotImplementedException, whereas SetCompositionView simply applies no condition.
    /// </summary>
    private bool ApplyViewFilter(ProductionOrderMaterialCompositionRow row)
    {
        if (MaterialViewName == BestmixProductionOrderFilterMaterials.All.Name)
        {
            return true;
        }

        if (MaterialViewName == BestmixProductionOrderFilterMaterials.Available.Name)
        {
            return row.Available;
        }

        if (MaterialViewName == BestmixProductionOrderFilterMaterials.InComposition.Name)
        {
            return row.InComposition;
        }

        if (MaterialViewName == BestmixProductionOrderFilterMaterials.Rejected.Name)
        {
            return row.Rejected;
        }

        throw new NotImplementedException($"{nameof(BestmixProductionOrderFilterMaterials)} {MaterialViewName}");
    }

    /// <summary>
    /// Empties the shared collection in place; the grid reads the same instance through
    /// DynamicItems.
    /// </summary>
    public void Clear()
    {
        Composition.Clear();
    }

    /// <summary>
    /// Adding ingredients needs the order to be outside a project and both function permissions.
    /// The same flag also decides whether the context menu and its remove button exist.
    /// </summary>
    private bool HasAddIngredients => !_controller.InProject &&
            Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.ProductionOrderFunction_AddIngredients) &&
            Permissions.HasFunctionPermission(DomainObjectFunctionPermissions.BestmixFunctionPermission.ProductionOrderEdit_Tab_AddIngredient);

    /// <summary>
    /// The plus button comes first and only appears for editable, non-include orders. The filter
    /// button is always added, which OnMaterialViewFilterFieldEdited relies on when it looks the
    /// button up by type.
    /// </summary>
    private void InitializeCompositionShellControls()
    {
        NorrorelMenuItemCollection buttons = new NorrorelMenuItemCollection();

        if (!IsViewMode && !ProductionOrder.IsInclude && HasAddIngredients)
        {
            buttons.Add(CreatePlusButton());
        }

        var filterButton = CreateCompositionFilterButton();
        filterButton.Filtercontext.FilterEdited();
        buttons.Add(filterButton);

        CompositionButtons = buttons;

        // The toggle control is told whether the order allows multiple levels.
        ToggleViewControl = new(_compositionControl, ProductionOrder.AllowMultilevel);
    }

    /// <summary>
    /// The flyout loads its candidates through GetIngredientsForProductionOrder, and the ids of the
    /// chosen entities go to OnAddedIngredientsSelected.
    /// </summary>
    private NorrorelMenuFlyoutButton CreatePlusButton()
    {
        var flyoutViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create(GetIngredientsForProductionOrder);
        flyoutViewModel.EntitiesSelected += (_, args) =>
        {
            OnAddedIngredientsSelected(args.Entities.Select(x => x.Id).ToList());
        };

        return NorrorelPlusButtonBuilder.Create(BestmixToken.UiLabel_AddIngredient, flyoutViewModel);
    }

    /// <summary>
    /// Fetches every list ingredient and narrows it to the product's site. It then keeps only
    /// ingredients whose CustomerId is in the set, which holds just -1.
    /// </summary>
    private async Task<IEnumerable<ListIngredient>> GetIngredientsForProductionOrder()
    {
        HashSet<int> possibleCustomerIds =
            [
                -1
            ];
        IEnumerable<ListIngredient> ingredients = await FilterHelper.FilterIngredientsBySite(await ApiClient.GetListObjects<ListIngredient>(), ProductionOrder.Product.SiteId);
        return ingredients.Where(x => possibleCustomerIds.Contains(x.CustomerId)).ToList();
    }

    /// <summary>
    /// An approved order is only answered with a warning. An empty id list is ignored, so the
    /// controller is called only with at least one id.
    /// </summary>
    private void OnAddedIngredientsSelected(List<int> ingredientIds)
    {
        if (ProductionOrder.IsApproved)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_UnapproveFirstToEditProductionOrder, ProductionOrder.GetMappedDomainType().TranslateToken, MsgBoxButton.Ok, MsgBoxImage.WarningCircle, false);
            return;
        }

        if (ingredientIds.Any())
        {
            _controller.AddIngredients(ingredientIds, ProductionOrder);
        }
    }

    /// <summary>
    /// Enables removal when at least one selected row is an added material; an empty selection
    /// gives false.
    /// </summary>
    private static bool CanRemove(NorrorelObservableCollection<ProductionOrderMaterialCompositionRow> selectedItems)
    {
        return selectedItems.Any(row => row.IsAddedMaterial);
    }

    /// <summary>
    /// Runs synchronously and returns a completed task. Approved orders get a warning instead;
    /// otherwise the user confirms, and the ids of all selected rows go to the controller.
    /// </summary>
    private Task Remove(NorrorelObservableCollection<ProductionOrderMaterialCompositionRow> selectedItems)
    {
        if (ProductionOrder.IsApproved)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_UnapproveFirstToEditProductionOrder, ProductionOrder.GetMappedDomainType().TranslateToken, MsgBoxButton.Ok, MsgBoxImage.WarningCircle, false);
        }
        else if (selectedItems.Any())
        {
            bool? result = DialogProvider.ShowMessageBox(
                this,
                BestmixToken.MsgBox_RemoveSelectedEntities.WithParamsToLower(NorrorelDomainType.GetByType<Bestmix.Domain.DomainObjects.Ingredient>().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                BestmixToken.MsgBox_RemoveSelectedEntitiesTitle.WithParamsToLower(NorrorelDomainType.GetByType<Bestmix.Domain.DomainObjects.Ingredient>().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                MsgBoxButton.YesNo,
                MsgBoxImage.Question);

            // A null result is treated like No, so nothing is removed.
            if (result.GetValueOrDefault())
            {
                _controller.RemoveIngredients(selectedItems.Select(x => x.Id).ToList(), ProductionOrder);
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Offers all material views with the current one checked and All as the default. It also sets
    /// MaterialViewToken and stores the dropdown context in the property that later handlers index
    /// into.
    /// </summary>
    private NorrorelMenuFilterButton CreateCompositionFilterButton()
    {
        NorrorelFilterDropdownContext materialsFilterDropdownContext = new NorrorelFilterDropdownContext();
        materialsFilterDropdownContext.AddEnumFilterCheckFieldsOr(
            BestmixProductionOrderFilterMaterials.GetAll(),
            BestmixProductionOrderFilterMaterials.GetByName(MaterialViewName),
            BestmixToken.UiLabel_FormulaMaterialView,
            OnMaterialViewFilterFieldEdited);
        materialsFilterDropdownContext.DefaultFilterValues.Add(BestmixProductionOrderFilterMaterials.All);

        MaterialViewToken = BestmixToken.UiLabel_FormulaMaterialView;
        // Creates the value list under the view token. OnMaterialViewFilterFieldEdited assumes
        // this entry exists when it clears and refills it.
        materialsFilterDropdownContext.SelectedFilterValues.Add(MaterialViewToken, []);
        materialsFilterDropdownContext.SelectedFilterValues[MaterialViewToken].Add(MaterialViewName);

        ProductionOrderCompositionMaterialsFilterDropdownContext = materialsFilterDropdownContext;

        return new(ProductionOrderCompositionMaterialsFilterDropdownContext);
    }

    /// <summary>
    /// The order matters: set the name, store it without notifying the control, reset the checked
    /// value to that single name, signal the filter button, then rebuild the fixed filter. The
    /// current selection is not re-evaluated here.
    /// </summary>
    private Task OnMaterialViewFilterFieldEdited(FilterArgs arg)
    {
        MaterialViewName = arg.FilterFieldName;
        UserSettingsService.Data.SetValueForKey(_materialCompositionViewFilterSettingKey.Name, MaterialViewName, notifyControl: false);
        ProductionOrderCompositionMaterialsFilterDropdownContext.SelectedFilterValues[MaterialViewToken].Clear();
        ProductionOrderCompositionMaterialsFilterDropdownContext.SelectedFilterValues[MaterialViewToken].Add(MaterialViewName);

        // First() would throw without a filter button, but InitializeCompositionShellControls
        // always adds one.
        CompositionButtons.OfType<NorrorelMenuFilterButton>().First().Filtercontext.FilterEdited();

        SetCompositionView();

        return Task.CompletedTask;
    }

    /// <summary>
    /// The All view, and any unknown name, gives an empty filter that shows every row.
    /// CompositionContext must already exist, which is why InitializeMaterialsComposition calls
    /// this after CreateCompositionContext.
    /// </summary>
    private void SetCompositionView()
    {
        NorrorelFilter<ProductionOrderMaterialCompositionRow> fixedFilter = new();
        if (MaterialViewName == BestmixProductionOrderFilterMaterials.Available.Name)
        {
            fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Available, NorrorelFilterOperator.EqualTo, true);
        }
        else if (MaterialViewName == BestmixProductionOrderFilterMaterials.InComposition.Name)
        {
            fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.InComposition, NorrorelFilterOperator.EqualTo, true);
        }
        else if (MaterialViewName == BestmixProductionOrderFilterMaterials.Rejected.Name)
        {
            fixedFilter.AddFilterField(NorrorelBooleanOperator.And, x => x.Rejected, NorrorelFilterOperator.EqualTo, true);
        }
        CompositionContext.FixedFilter = fixedFilter;
    }

    /// <summary>
    /// Column choices depend on IsMain, the integer optimization feature, permissions and
    /// IsViewMode. They are evaluated once, when the context is built.
    /// </summary>
    private NorrorelGridContext<ProductionOrderMaterialCompositionRow> CreateCompositionContext()
    {
        var ctx = new NorrorelGridContext<ProductionOrderMaterialCompositionRow>
        {
            ShowAutoFilterRow = false,
        };

        // Reads the recipe decimals setting, separate from _compositionDecimals, and falls back to
        // 4 in the same way.
        int decimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;

        ctx.AddFieldLabel(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Code, x => x.Code)
            .WithDecorator<ProductionOrderMaterialCompositionRow>(ValueDecoratingCode, x => x.Image);
        ctx.AddFieldLabel(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Descr, x => x.Description);
        ctx.AddFieldLabel(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.ExtDescr, x => x.ExtendedDescription).WithIsVisible(false);
        ctx.AddFieldLabel(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Site, x => x.Site);
        ctx.AddFieldNumericInt(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Version, x => x.Version);
        // The weight column exists only for main orders, as do the previous-order percentage,
        // per-batch quantity and batch limit columns below.
        if (ProductionOrder.IsMain) ctx.AddFieldNumeric(BestmixToken.Field_ProductIW, x => x.ProductVisualAmountAbsolute, numberOfDecimals: _compositionDecimals).WithFieldKey(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Weight);
        ctx.AddFieldLabel(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Type, x => x.ConstraintTypeText);
        ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.OnType, x => x.ProductVisualAmountOnType, numberOfDecimals: _compositionDecimals);

        // These three columns get the production parameters icon from
        // MaterialRestrictionsDecorator when their value comes from production parameters.
        if (Permissions.HasFeature(BestmixFeature.IntegerOptimization))
        {
            ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.ProductionMinimum, x => x.VisualProductionMinimum, numberOfDecimals: decimals)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderMaterialCompositionRow.VisualProductionMinimum)));

            ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Capacity, x => x.VisualCapacity, numberOfDecimals: decimals)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderMaterialCompositionRow.VisualCapacity)));

            ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.StepValue, x => x.VisualStepValue, numberOfDecimals: decimals)
                .WithDecorator(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderMaterialCompositionRow.VisualStepValue)));
        }

        // Editable only outside view mode and with the limits permission. An edit is routed
        // through SetProductionOrderMaterialConstraintValue under the row property name.
        ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.LowerLimit, x => x.VisualLowerLimit, !IsViewMode && HasFunctionManageLowerAndUpperLimits, numberOfDecimals: _compositionDecimals, x => SetProductionOrderMaterialConstraintValue(nameof(ProductionOrderMaterialCompositionRow.VisualLowerLimit), x))
            .WithDecorator<ProductionOrderMaterialCompositionRow>(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderMaterialCompositionRow.VisualLowerLimit)),
                x => x.VisualMinimum,
                x => x.VisualMaximum,
                x => x.VisualLowerLimit,
                x => x.VisualUpperLimit,
                x => x.VisualCapacity,
                x => x.ProductionOrderVisualAmountOnType);

        ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.UpperLimit, x => x.VisualUpperLimit, !IsViewMode && HasFunctionManageLowerAndUpperLimits, numberOfDecimals: _compositionDecimals, x => SetProductionOrderMaterialConstraintValue(nameof(ProductionOrderMaterialCompositionRow.VisualUpperLimit), x))
            .WithDecorator<ProductionOrderMaterialCompositionRow>(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderMaterialCompositionRow.VisualUpperLimit)),
                x => x.VisualMinimum,
                x => x.VisualMaximum,
                x => x.VisualLowerLimit,
                x => x.VisualUpperLimit,
                x => x.VisualCapacity,
                x => x.ProductionOrderVisualAmountOnType);

        ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Percentage, x => x.ProductionOrderVisualAmountPercentageOnLevel, numberOfDecimals: _compositionDecimals);

        // The decorator gets the literal "VisualAmountOnType" instead of a nameof, so it is
        // matched by that text in the shared restrictions decorator.
        ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.OnTypePO, x => x.ProductionOrderVisualAmountOnType, numberOfDecimals: _compositionDecimals)
            .WithDecorator<ProductionOrderMaterialCompositionRow>(x => MaterialRestrictionsDecorator(x, "VisualAmountOnType"),
                x => x.VisualMinimum,
                x => x.VisualMaximum,
                x => x.VisualLowerLimit,
                x => x.VisualUpperLimit,
                x => x.VisualCapacity,
                x => x.ProductionOrderVisualAmountOnType);
        if (ProductionOrder.IsMain) ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.PercentagePreviousPO, x => x.PreviousProductionOrderVisualAmountPercentage, numberOfDecimals: _compositionDecimals);
        ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.PercentageProduct, x => x.ProductVisualAmountPercentage, numberOfDecimals: _compositionDecimals);
        ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.AllocatedQuantity, x => x.AllocatedQuantity, numberOfDecimals: _compositionDecimals);
        if (ProductionOrder.IsMain) ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.QuantityPerBatch, x => x.QuantityPerBatch, numberOfDecimals: _compositionDecimals);
        ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.AvailableQuantity, x => x.AvailableQuantity, numberOfDecimals: _compositionDecimals);

        ctx.AddFieldNumericInt(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Lots, x => x.NumberOfLots);
        ctx.AddFieldNumericInt(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Allocated, x => x.AllocatedLots);

        // Editable whenever the grid is not in view mode, but each row can still lock the cell
        // through IsReadonly.
        ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Minimum, x => x.VisualMinimum, !IsViewMode, numberOfDecimals: _compositionDecimals, x => SetProductionOrderMaterialConstraintValue(nameof(ProductionOrderMaterialCompositionRow.VisualMinimum), x))
            .WithDynamicIsReadonly<ProductionOrderMaterialCompositionRow>(x => x.IsReadonly)
            .WithDecorator<ProductionOrderMaterialCompositionRow>(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderMaterialCompositionRow.VisualMinimum)),
                x => x.VisualMinimum,
                x => x.VisualMaximum,
                x => x.VisualLowerLimit,
                x => x.VisualUpperLimit,
                x => x.VisualCapacity,
                x => x.ProductionOrderVisualAmountOnType);

        ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Maximum, x => x.VisualMaximum, !IsViewMode, numberOfDecimals: _compositionDecimals, x => SetProductionOrderMaterialConstraintValue(nameof(ProductionOrderMaterialCompositionRow.VisualMaximum), x))
            .WithDynamicIsReadonly<ProductionOrderMaterialCompositionRow>(x => x.IsReadonly)
            .WithDecorator<ProductionOrderMaterialCompositionRow>(x => MaterialRestrictionsDecorator(x, nameof(ProductionOrderMaterialCompositionRow.VisualMaximum)),
                x => x.VisualMinimum,
                x => x.VisualMaximum,
                x => x.VisualLowerLimit,
                x => x.VisualUpperLimit,
                x => x.VisualCapacity,
                x => x.ProductionOrderVisualAmountOnType);

        ctx.AddFieldCheckBox(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Use, x => x.Use, !IsViewMode, x => SetProductionOrderMaterialConstraintValue(nameof(ProductionOrderMaterialCompositionRow.Use), x));

        // Quantity and batch limits are locked per row by IsReadOnlyQuantity rather than
        // IsReadonly.
        ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.MinimumQuantity, x => x.VisualMinimumQuantity, !IsViewMode, numberOfDecimals: _compositionDecimals, x => SetProductionOrderMaterialConstraintValue(nameof(ProductionOrderMaterialCompositionRow.VisualMinimumQuantity), x))
            .WithDynamicIsReadonly<ProductionOrderMaterialCompositionRow>(x => x.IsReadOnlyQuantity);

        ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.MaximumQuantity, x => x.VisualMaximumQuantity, !IsViewMode, numberOfDecimals: _compositionDecimals, x => SetProductionOrderMaterialConstraintValue(nameof(ProductionOrderMaterialCompositionRow.VisualMaximumQuantity), x))
            .WithDynamicIsReadonly<ProductionOrderMaterialCompositionRow>(x => x.IsReadOnlyQuantity);

        if (ProductionOrder.IsMain) ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.MinimumBatch, x => x.VisualMinimumBatch, !IsViewMode, numberOfDecimals: _compositionDecimals, x => SetProductionOrderMaterialConstraintValue(nameof(ProductionOrderMaterialCompositionRow.VisualMinimumBatch), x))
                .WithDynamicIsReadonly<ProductionOrderMaterialCompositionRow>(x => x.IsReadOnlyQuantity);
        if (ProductionOrder.IsMain) ctx.AddFieldNumeric(GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.MaximumBatch, x => x.VisualMaximumBatch, !IsViewMode, numberOfDecimals: _compositionDecimals, x => SetProductionOrderMaterialConstraintValue(nameof(ProductionOrderMaterialCompositionRow.VisualMaximumBatch), x))
            .WithDynamicIsReadonly<ProductionOrderMaterialCompositionRow>(x => x.IsReadOnlyQuantity);

        // The lambda reads Composition each time it runs, so a collection assigned later is picked
        // up without rebuilding the context.
        ctx.DynamicItems = () => Composition;
        ctx.SelectedItemChanged += SelectedMaterialChanged;
        ctx.IsHierarchical = true;
        ctx.IsMultiSelect = false;
        ctx.HideEntitiesBlockedBySecurity = true;
        ctx.EnableCustomRowColoring = true;

        // Include editing needs a multilevel order that either has included orders or is itself an
        // include with at least one constraint marked IsProductionOrder.
        bool canEditIncludeProductionOrders = ProductionOrder.AllowMultilevel &&
            (ProductionOrder.HasIncludedProductionOrders ||
            (ProductionOrder.IsInclude && ProductionOrder.ProductionOrderMaterialConstraints.Any(x => x.IsProductionOrder)));
        // A double-click goes straight to EditIncludeProductionOrder, which repeats the
        // CanEditInclude check itself.
        if (_allowEditingIncludes && canEditIncludeProductionOrders)
        {
            ctx.RowDoubleClicked += EditIncludeProductionOrder;
        }

        // The menu exists only when adding or include editing is possible. Each button then has
        // its own stricter condition.
        if (HasAddIngredients || canEditIncludeProductionOrders)
        {
            ctx.ContextMenuItems = [];
            if (_allowEditingIncludes && canEditIncludeProductionOrders)
            {
                ctx.ContextMenuItems.Add(new NorrorelMenuButton(
                        BestmixToken.Button_Edit_WithParams.WithParams(BestmixDomainType.ProductionOrder.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()),
                        NorrorelImage.Edit,
                        CommandBuilder.CreateAsync(async () => await EditIncludeProductionOrder(ctx.SelectedItem), () => CanEditInclude(ctx.SelectedItem)),
                        () => HasAccessRead)
                {
                    AutomationTokenParams = [BestmixDomainType.ProductionOrder.TranslateToken]
                });
            }
            if (!IsViewMode && HasAddIngredients)
            {
                // Bound to the Delete key. It can run only after initialization, with a selection
                // in which CanRemove finds an added material.
                ctx.ContextMenuItems.Add(new NorrorelMenuButton(BestmixToken.Button_RemoveIngredients, NorrorelImage.Delete, CommandBuilder.CreateAsync(async _ => await Remove(ctx.SelectedItems), _ => Initialized && ctx.SelectedItem is not null && CanRemove(ctx.SelectedItems), Key.Delete), () => HasAccessRead));
            }
        }

        // The stored layout is applied first and the template settings afterwards.
        ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_materialCompositionGridSettingKey);
        ctx.ApplyTemplateSettings(_materialGridTemplateSettings);

        ctx.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback));

        ctx.AutomationId = AutomationIdHelper.GetCustomAutomationIdForNorrorelGridControl(DisplayToken.TokenDefaultValue);

        return ctx;
    }

    /// <summary>
    /// Needs Synced, a row that refers to a production order, and read permission on that order. A
    /// null row gives false.
    /// </summary>
    private bool CanEditInclude(ProductionOrderMaterialCompositionRow row)
    {
        return Synced && row?.ProductionOrderId is not null && _controller.HasDataPermissionOnProductionOrder(row.ProductionOrderId.Value, EntityPermission.Read);
    }

    /// <summary>
    /// Rechecks CanEditInclude because the double-click path skips the command's can-execute. The
    /// busy indicator is disposed when the method leaves, early returns included.
    /// </summary>
    private async Task EditIncludeProductionOrder(ProductionOrderMaterialCompositionRow row)
    {
        if (!CanEditInclude(row))
        {
            return;
        }

        using BusyIndicator busyIndicator = new BusyIndicator(this, CompositionContext);
        IncludeProductionOrderEditDialogViewModel? dialog = await _controller.InitializeIncludeProductionOrderEditDialog(row.ProductionOrderId.Value);
        if (dialog is null)
        {
            return;
        }
        // An accepted dialog passes its edited rows to the controller; otherwise its pending
        // changes are undone.
        if (await DialogProvider.ShowWindow(dialog, isModal: true, this))
        {
            _controller.OnIncludedProductionOrderEdited(dialog.CompositionViewModel.CompositionMaterialRows);
        }
        else
        {
            dialog.UndoPendingChanges();
        }
    }

    /// <summary>
    /// Shows the row's Image as an icon next to the code. The cast throws if the cell belongs to
    /// another row type.
    /// </summary>
    private static NorrorelGridCellDecoration ValueDecoratingCode(RowCellValue x)
    {
        NorrorelGridCellDecoration decoration = new NorrorelGridCellDecoration();

        ProductionOrderMaterialCompositionRow typedRow = (ProductionOrderMaterialCompositionRow)x.CurrentRow;
        decoration.Icons.Add(new(typedRow.Image));

        return decoration;
    }

    /// <summary>
    /// Skips any change while the manager holds its state. Active grid filters or a non-All view
    /// give NoResults; otherwise the grid is reported as Empty.
    /// </summary>
    public void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
    {
        if (ctx.EmptyStatesManager.HoldCurrentState)
        {
            return;
        }

        if (gridFiltersActive || MaterialViewName != BestmixProductionOrderFilterMaterials.All.Name)
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
        }
        else
        {
            ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
        }
    }

    /// <summary>
    /// Cells of other row types are ignored. After the controller finishes, the edited row's
    /// constraint values are copied to every row with the same ParentProductId and MaterialTypedId,
    /// the edited row included.
    /// </summary>
    private async Task SetProductionOrderMaterialConstraintValue(string gridFieldName, RowCellValue arg)
    {
        if (arg.CurrentRow is ProductionOrderMaterialCompositionRow row)
        {
            await _controller.OnMaterialConstraintValueEdited(ProductionOrder, row, gridFieldName);
            Composition.Where(x => x.ParentProductId == row.ParentProductId && x.MaterialTypedId == row.MaterialTypedId).ForEach(x => x.UpdateConstraintValues(row));
        }
    }

    /// <summary>
    /// Pairs rows by the (ParentProductId, MaterialTypedId) tuple; rows without a partner are left
    /// unchanged. If several include rows match one target, the join visits them in order, so the
    /// last one's values remain.
    /// </summary>
    public void UpdateConstraintsForInclude(ProductionOrderMaterialCompositionRowCollection includeRows)
    {
        foreach ((ProductionOrderMaterialCompositionRow target, ProductionOrderMaterialCompositionRow source) in from target in Composition
                                                                                                                join source in includeRows on (target.ParentProductId, target.MaterialTypedId) equals (source.ParentProductId, source.MaterialTypedId)
                                                                                                                select (target, source))
        {
            target.UpdateConstraintValues(source);
        }
    }

    /// <summary>
    /// Starts from the shared restrictions decoration for the named field. For the three integer
    /// optimization fields it also adds a production parameters icon when the value is present and
    /// comes from production parameters.
    /// </summary>
    private static NorrorelGridCellDecoration MaterialRestrictionsDecorator(RowCellValue x, string fieldName)
    {
        ProductionOrderMaterialCompositionRow typedRow = (ProductionOrderMaterialCompositionRow)x.CurrentRow;

        NorrorelGridCellDecoration decoration = CommonGridCellDecorators.RestrictionsDecorator(new RestrictionsDecoratorArg(fieldName, typedRow.VisualMinimum, typedRow.VisualMaximum, typedRow.VisualLowerLimit, typedRow.VisualUpperLimit, typedRow.ProductionOrderVisualAmountOnType, typedRow, minimumFromEquation: true));

        if ((fieldName == nameof(ProductionOrderMaterialCompositionRow.VisualProductionMinimum) && typedRow.VisualProductionMinimum.HasValue && typedRow.ProductionMinimumFromProductionParameters) ||
            (fieldName == nameof(ProductionOrderMaterialCompositionRow.VisualCapacity) && typedRow.VisualCapacity.HasValue && typedRow.CapacityFromProductionParameters) ||
            (fieldName == nameof(ProductionOrderMaterialCompositionRow.VisualStepValue) && typedRow.VisualStepValue.HasValue && typedRow.StepValueFromProductionParameters))
        {
            decoration.Icons.Add(new(BestmixImage.ProductionParameters, BestmixToken.ErrMsg_FromProductionParameters));
        }

        return decoration;
    }

    /// <summary>
    /// Forwards the row, which may be null, to the controller.
    /// </summary>
    private Task SelectedMaterialChanged(ProductionOrderMaterialCompositionRow row)
    {
        _controller.OnMaterialSelected(row);

        return Task.CompletedTask;
    }

    /// <summary>
    /// NorrorelTypedId.None leaves the selection unchanged. Rows are matched by MaterialTypedId and
    /// ParentId. If no row matches, or the match is hidden by the current view, the first visible
    /// row is selected instead.
    /// </summary>
    public void SelectMaterialRow(NorrorelTypedId materialTypedId, int parentId)
    {
        if (materialTypedId == NorrorelTypedId.None)
        {
            return;
        }

        ProductionOrderMaterialCompositionRow materialRow = Composition.FirstOrDefault(row => row.MaterialTypedId == materialTypedId && row.ParentId == parentId);
        if (materialRow is not null && ApplyViewFilter(materialRow))
        {
            CompositionContext.SelectedItem = materialRow;
        }
        else
        {
            CompositionContext.SelectedItem = Composition.FirstOrDefault(ApplyViewFilter);
        }
    }

    /// <summary>
    /// Leaving the synced state clears the selection; entering it keeps the current selection.
    /// </summary>
    public void SyncStateChanged(bool synced)
    {
        Synced = synced;
        if (!synced)
        {
            CompositionContext.SelectedItem = null;
        }
    }
}
