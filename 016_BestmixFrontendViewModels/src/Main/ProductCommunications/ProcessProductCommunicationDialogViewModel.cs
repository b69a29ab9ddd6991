/*
 * Drives a dialog for picking product communications either to send or to reactivate, with a tree
 * of communication routes on one side and a grid of the focused route's communication rows on the
 * other. SelectedProductCommunications is the shared selection across all routes: ticking a route
 * node fetches that route's rows and adds or removes all of them, while ticking grid rows updates
 * the route node's three-state checkbox. Rows are matched by ProductCommunicationId, so rows
 * fetched again after a reload still show their earlier selection. Callers construct the model,
 * await Initialize, and then OnViewLoaded runs; route checkbox events are ignored until that last
 * step. The dialog's primary button either validates the selected routes' export paths and closes
 * (send) or just closes (reactivate).
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.UserSettings;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.ProductCommunications;
using Bestmix.Domain.FunctionArguments.ProductCommunications;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.ProductCommunications;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.ProductCommunications;

/// <summary>
/// Implements ICanCancel, so the dialog can also be dismissed without running Send or
/// AddToReactivate.
/// </summary>
public class ProcessProductCommunicationDialogViewModel : DialogViewModelBase, ICanCancel
{
    /// <summary>
    /// Fixed at construction; chooses the initial status filter, the title and image, which primary
    /// button is added, the starting selection and the extra update-permission filter on fetched
    /// rows.
    /// </summary>
    private readonly ProductCommunicationType _type;
    /// <summary>
    /// Route to focus in the tree once the view has loaded; null leaves the tree without a preset
    /// focus.
    /// </summary>
    private int? _communicationRouteId;
    /// <summary>
    /// Optional product ids handed to the filter helper on every fetch to narrow the rows; null is
    /// passed through unchanged.
    /// </summary>
    private IEnumerable<int> _productIds;
    /// <summary>
    /// Set near the end of Initialize and applied to every fetch, so GetProductCommunicationRows
    /// must not run before Initialize has set it.
    /// </summary>
    private INorrorelFilter _gridFilter;
    /// <summary>
    /// Guard for OnCommunicationRouteSelected: false until OnViewLoaded, and briefly false again
    /// while the code itself writes a route's three-state value.
    /// </summary>
    private bool _selectCommunicationRoute;

    /// <summary>
    /// Owns the status and product filters; when they change, its callback reloads the rows for the
    /// route in focus.
    /// </summary>
    public ProductCommunicationFilterHelper ProductCommunicationFilterHelper;

    public override NorrorelTranslateToken DisplayToken { get; }

    public override NorrorelImage Image { get; }

    public NorrorelTranslateToken NavigationDisplayToken => BestmixDomainType.ProductCommunication.TranslateTokenPlural;

    #region Properties

    private NorrorelTranslateToken productCommunicationFilterToolTip;

    public NorrorelTranslateToken ProductCommunicationFilterToolTip
    {
        get => productCommunicationFilterToolTip;
        private set => this.SetPropertyValue(ref productCommunicationFilterToolTip, value);
    }

    /// <summary>
    /// Selected rows from every route, not only the one shown; each ProductCommunicationId appears
    /// at most once because SelectProductCommunicationRow checks before adding.
    /// </summary>
    private List<ProductCommunicationRow> selectedProductCommunications;

    public List<ProductCommunicationRow> SelectedProductCommunications
    {
        get => selectedProductCommunications;
        private set => this.SetPropertyValue(ref selectedProductCommunications, value);
    }

    private IList<SelectionValue<ListCommunicationRoute>> communicationRoutes;

    public IList<SelectionValue<ListCommunicationRoute>> CommunicationRoutes
    {
        get => communicationRoutes;
        private set => this.SetPropertyValue(ref communicationRoutes, value);
    }

    private IList<ProductCommunicationRow> productCommunicationRows;

    public IList<ProductCommunicationRow> ProductCommunicationRows
    {
        get => productCommunicationRows;
        private set => this.SetPropertyValue(ref productCommunicationRows, value);
    }

    private NorrorelGridContext<SelectionValue<ListCommunicationRoute>> navigationContext;

    public NorrorelGridContext<SelectionValue<ListCommunicationRoute>> NavigationContext
    {
        get => navigationContext;
        private set => this.SetPropertyValue(ref navigationContext, value);
    }

    private NorrorelGridContext<ProductCommunicationRow> gridContext;

    public NorrorelGridContext<ProductCommunicationRow> GridContext
    {
        get => gridContext;
        private set => this.SetPropertyValue(ref gridContext, value);
    }

    private IUserSetting gridLayoutUserSettings;

    public IUserSetting GridLayoutUserSettings
    {
        get => gridLayoutUserSettings;
        private set => this.SetPropertyValue(ref gridLayoutUserSettings, value);
    }

    private NorrorelMenuItemCollection gridButtons;

    public NorrorelMenuItemCollection GridButtons
    {
        get => gridButtons;
        private set => this.SetPropertyValue(ref gridButtons, value);
    }

    #endregion Properties

    #region Constructors and destructors

    public ProcessProductCommunicationDialogViewModel(
        ProductCommunicationType type,
        string filterProductsName,
        string userFilterProductsName
    )
    {
        _type = type;

        ApplicationSettings applicationSettings = new ApplicationSettings(ClientContext);

        // Send mode starts by showing only NotSent communications and reactivate mode only Sent
        // ones; the user can change these through the filter button.
        ProductCommunicationFilterHelper = new ProductCommunicationFilterHelper(
            () => RefreshProductCommunicationRows(),
            UserSettingsService,
            applicationSettings,
            false,
            true
        )
        {
            FilterVersionName = filterProductsName,
            FilterProductCommunications =
                _type == ProductCommunicationType.SendProducts
                    ? new()
                    {
                        BestmixProductCommunicationStatus.NotSent
                    }
                    : new()
                    {
                        BestmixProductCommunicationStatus.Sent
                    },
            FilterMyProductsName = userFilterProductsName
        };

        // Title and icon follow the same two-way choice as the initial status filter.
        DisplayToken = _type == ProductCommunicationType.SendProducts
            ? BestmixToken.UILabel_SendProducts
            : BestmixToken.UILabel_ReactivateRoute;
        Image = _type == ProductCommunicationType.SendProducts
            ? BestmixImage.ExportProduct
            : BestmixImage.ReactivateProduct;

        UseModernStyle = false;
    }

    /// <summary>
    /// Must complete before the view loads, since OnViewLoaded reads NavigationContext and
    /// CommunicationRoutes. The wait cursor stays for the whole load, including the awaited API
    /// calls.
    /// </summary>
    public async Task Initialize(int? communicationRouteId, IEnumerable<ProductCommunicationRow> productCommunicationRows, IEnumerable<int> productIds = null)
    {
        using (WaitCursor.CreateWaitCursor(false))
        {
            _communicationRouteId = communicationRouteId;
            _productIds = productIds;

            // Reactivate starts with an empty selection and ignores the rows passed in; send
            // starts from a new list copied from them, so later adds and removes leave the
            // caller's sequence unchanged.
            if (_type == ProductCommunicationType.Reactivate)
            {
                SelectedProductCommunications = new List<ProductCommunicationRow>();
            }
            else
            {
                SelectedProductCommunications = productCommunicationRows.ToList();
            }

            NavigationContext = await CreateNavigationContext();

            // Routes with the PublicAPI file layout are left out. Sorting is by description, or by
            // code when there is none, and ties are broken by code.
            IList<ListCommunicationRoute> communicationRoutes = (await ApiClient.GetListObjects<ListCommunicationRoute>())
                .Where(c => c.FileLayoutName != BestmixImportExportFileLayoutType.PublicAPI.Name)
                .OrderBy(item => item.DescriptionOrNoDescription == (string)NorrorelTranslateToken.NoDescription ? item.Code.ToString() : item.Description.ToString())
                .ThenBy(x => x.Code)
                .ToList();

            CommunicationRoutes = communicationRoutes.Select(x => new SelectionValue<ListCommunicationRoute>(x)).ToList();

            GridContext = await CreateGridContext();
            GridLayoutUserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(NorrorelUserSettingKey.CommonOverview_GridLayout);

            BuildGridButtons();
            // Must come before the first RefreshProductCommunicationRows call, because
            // GetProductCommunicationRows reads _gridFilter.FilterFields.
            _gridFilter = ProductCommunicationFilterHelper.SetGridWorkingDataSetFilter(ClientContext);

            // Only one of the two primary buttons is ever added, matching the guard at the top of
            // Send and AddToReactivate.
            if (_type == ProductCommunicationType.SendProducts)
            {
                CustomButtons.Add(new DialogButton(NorrorelTranslateToken.Button_Send, CommandBuilder.CreateAsync(async () => { await Send(); }), ButtonColorStyle.Primary));
            }
            else if (_type == ProductCommunicationType.Reactivate)
            {
                CustomButtons.Add(new DialogButton(NorrorelTranslateToken.Ok, CommandBuilder.CreateAsync(async () => { await AddToReactivate(); }), ButtonColorStyle.Primary));
            }

            // Loads rows for NavigationContext.SelectedItem; if nothing is focused yet,
            // LoadProductCommunicationRows sets the rows to null.
            await RefreshProductCommunicationRows();
        }
    }

    /// <summary>
    /// Focuses the preset route first and only then enables the route checkbox handler, so that
    /// setting the focus cannot be taken as a route tick.
    /// </summary>
    public override async Task OnViewLoaded()
    {
        if (_communicationRouteId != null)
        {
            NavigationContext.SelectedItem = CommunicationRoutes.FirstOrDefault(x => x.Value.Id == _communicationRouteId);
        }

        _selectCommunicationRoute = true;

        await Task.CompletedTask;
    }

    #endregion Constructors and destructors

    #region Navigation context

    /// <summary>
    /// A flat, header-less tree with one column of route display values. Checkboxes are bound to
    /// IsSelectedThreeState, which gives checked, unchecked and partial (null) states.
    /// </summary>
    private Task<NorrorelGridContext<SelectionValue<ListCommunicationRoute>>> CreateNavigationContext()
    {
        NorrorelGridContext<SelectionValue<ListCommunicationRoute>> context = new NorrorelGridContext<SelectionValue<ListCommunicationRoute>>();

        context.AddFieldLabel(NorrorelTranslateToken.NullToken, x => x.Value.NavigationDisplayValue).WidthInStars = 1;
        context.ShowAutoFilterRow = false;
        context.ShowColumnHeaders = false;
        context.ShowGridLines = false;
        context.IsMultiSelect = false;
        context.AlternateRowColor = NorrorelColor.None;
        context.LookupDisplayMember = "DisplayValue";
        context.LookupValueMember = null;
        context.ShowFooter = false;
        context.HideTreeLines = true;
        context.IsHierarchical = true;
        // Changing the focused route loads that route's rows into the grid; ticking a node is
        // handled on its own by NodeCheckHandler.
        context.SelectedItemChanged = async f => await LoadProductCommunicationRows(f);
        context.DynamicItems = () => CommunicationRoutes;
        context.ShowCheckBoxes = true;
        context.CheckboxFieldName = "IsSelectedThreeState";
        context.NodeCheckHandler = OnCommunicationRouteSelected;

        return Task.FromResult(context);
    }

    /// <summary>
    /// A route tick adds or removes every row of that route, fetched afresh with the current
    /// filters, so rows never shown in the grid are selected too. A null state counts as unticked.
    /// </summary>
    private async Task OnCommunicationRouteSelected(object arg)
    {
        // Also returns while _selectCommunicationRoute is false, which keeps the code's own
        // three-state updates from re-applying the route's state to all of its rows.
        if (arg == null || _selectCommunicationRoute == false)
        {
            return;
        }

        // If arg is not a route selection value this yields null, and the next line would throw.
        SelectionValue<ListCommunicationRoute> communicationRoute = arg as SelectionValue<ListCommunicationRoute>;

        IList<ProductCommunicationRow> productCommunicationRows = await GetProductCommunicationRows(communicationRoute.Value.Id);
        productCommunicationRows.ForEach(
            x =>
            {
                SelectProductCommunicationRow(x, communicationRoute.IsSelectedThreeState ?? false);
            }
        );

        // Updates only the Selected flags of the rows currently in the grid; the route's own state
        // was set by the user.
        RefreshProductCommunicationSelected();
        await Task.CompletedTask;
    }

    /// <summary>
    /// Derives a route's three-state value from the grid rows. Example: 3 rows with 2 selected
    /// gives null (partial), all 3 gives true, none gives false. With no rows, All is true but Any
    /// is false, so the result is false.
    /// </summary>
    private void RefreshCommunicationRouteSelected(int? communicationRouteId)
    {
        if (communicationRouteId == null || ProductCommunicationRows == null)
        {
            return;
        }

        // Returns early if the route id is not in the current route list.
        SelectionValue<ListCommunicationRoute> communicationRoute = CommunicationRoutes.FirstOrDefault(x => x.Value.Id == communicationRouteId.Value);

        if (communicationRoute == null)
        {
            return;
        }

        bool? isSelected = null;

        if (ProductCommunicationRows.All(x => x.Selected))
        {
            isSelected = true;
        }

        if (ProductCommunicationRows.Any(x => x.Selected) == false)
        {
            isSelected = false;
        }

        // The flag is lowered around the write so that a NodeCheckHandler call caused by this
        // assignment returns early, leaving the row selection unchanged.
        _selectCommunicationRoute = false;
        communicationRoute.IsSelectedThreeState = isSelected;
        _selectCommunicationRoute = true;
    }

    #endregion Navigation context

    #region Grid context

    /// <summary>
    /// Starts from the shared product communication column layout and adds a selection checkbox
    /// column with a header checkbox. Column layout is stored under a setting key specific to this
    /// grid.
    /// </summary>
    private Task<NorrorelGridContext<ProductCommunicationRow>> CreateGridContext()
    {
        NorrorelGridContext<ProductCommunicationRow> context = ProductCommunicationHelper.CreateProductCommunicationRowContext(new ApplicationSettings(ClientContext), false);

        context.AddFieldCheckBox(BestmixToken.Field_Select, x => x.Selected, true, OnProductCommunicationRowSelected)
               .WithWidthInPixels(60)
               .WithShowHeaderCheckBox()
               .WithHeaderCheckboxChanged(HeaderCheckBoxChanged);

        // The grid reads ProductCommunicationRows each time it needs items, so assigning a new
        // list or null changes what it shows.
        context.DynamicItems = () => ProductCommunicationRows;
        context.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ProductCommunication_SendProduct_Grid);

        return Task.FromResult(context);
    }

    /// <summary>
    /// Handles one row's checkbox: updates the shared selection, syncs the flags and recalculates
    /// the three-state value of that row's route.
    /// </summary>
    private async Task OnProductCommunicationRowSelected(RowCellValue arg)
    {
        ProductCommunicationRow row = (ProductCommunicationRow)arg.CurrentRow;
        bool value = (bool)arg.CellValue;

        SelectProductCommunicationRow(row, value);

        RefreshProductCommunicationSelected();
        RefreshCommunicationRouteSelected(row.CommunicationRouteId);
        await Task.CompletedTask;
    }

    /// <summary>
    /// The header checkbox affects only the rows the grid currently shows after its own filtering;
    /// hidden rows keep their selection. The route state is then recalculated from all loaded rows.
    /// </summary>
    private async void HeaderCheckBoxChanged(bool selected)
    {
        GridContext.VisibleItems?.Invoke().OfType<ProductCommunicationRow>().ForEach(x => { SelectProductCommunicationRow(x, selected); });

        RefreshProductCommunicationSelected();
        RefreshCommunicationRouteSelected(NavigationContext.SelectedItem?.Value?.Id);
        await Task.CompletedTask;
    }

    /// <summary>
    /// Adds or removes by ProductCommunicationId, so repeated calls with the same state change
    /// nothing and an equal row from another fetch is treated as the same item.
    /// </summary>
    private void SelectProductCommunicationRow(ProductCommunicationRow productCommunicationRow, bool selected)
    {
        List<int> selectedProductCommunicationIds = SelectedProductCommunications.Select(x => x.ProductCommunicationId).ToList();

        if (selected && selectedProductCommunicationIds.Contains(productCommunicationRow.ProductCommunicationId) == false)
        {
            SelectedProductCommunications.Add(productCommunicationRow);
        }
        else if (selected == false && selectedProductCommunicationIds.Contains(productCommunicationRow.ProductCommunicationId))
        {
            // Removes the stored instance with the matching id, which can be a different object
            // from the row passed in.
            SelectedProductCommunications.Remove(
                SelectedProductCommunications.Where(x => x.ProductCommunicationId == productCommunicationRow.ProductCommunicationId).Single()
            );
        }
    }

    #endregion Grid context

    #region Get product communications

    /// <summary>
    /// Loads the grid for the focused route, keeps the focused grid row when it is still there
    /// after the reload, and then syncs the checkboxes of the rows and of the route.
    /// </summary>
    private async Task LoadProductCommunicationRows(SelectionValue<ListCommunicationRoute> selectedItem)
    {
        // No route, or an empty status filter, clears the grid by setting the rows to null.
        if (selectedItem == null || selectedItem.Value == null || this.ProductCommunicationFilterHelper.FilterProductCommunications.Any() == false)
        {
            ProductCommunicationRows = null;
            return;
        }

        // Captured before the reload, because the reload replaces every row object.
        int? productCommunicationId = GridContext.SelectedItem?.ProductCommunicationId;
        ProductCommunicationRows = await GetProductCommunicationRows(selectedItem.Value.Id);

        if (productCommunicationId != null && ProductCommunicationRows.Any(x => x.ProductCommunicationId == productCommunicationId.Value))
        {
            GridContext.SelectedItem = ProductCommunicationRows.First(x => x.ProductCommunicationId == productCommunicationId.Value);
        }

        RefreshProductCommunicationSelected();
        RefreshCommunicationRouteSelected(selectedItem.Value.Id);
    }

    /// <summary>
    /// Fetches rows through the API and then narrows them in turn: grid filter fields, blocked
    /// recipes unless the user may ignore them, update permission in reactivate mode, read
    /// permission always, and approved status when the filter uses approval roles.
    /// </summary>
    private async Task<List<ProductCommunicationRow>> GetProductCommunicationRows(int communicationRouteId)
    {
        ProductCommunicationsFilter filter = this.ProductCommunicationFilterHelper.GetProductCommunicationsFilter(communicationRouteId, _productIds);

        List<ProductCommunicationRow> result = (await ApiClient.ExecuteFunction(ApiFunction.GetProductCommunicationRowsByFilter, new ProductCommunication(), new FunctionArgument().WithJsonObject(filter))).Result.Json
            .FromJson<List<ProductCommunicationRow>>();

        // With no filter fields the API result is kept as it is.
        if (_gridFilter.FilterFields.Any())
        {
            result = _gridFilter.Apply(result.ToList());
        }

        if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe) == false)
        {
            result = result.Where(x => x.Product.BlockedRecipe == false).ToList();
        }

        if (_type == ProductCommunicationType.Reactivate)
        {
            result = result.Where(x => x.Product.HasUpdatePermission).ToList();
        }

        result = result.Where(x => x.Product.HasReadPermission).ToList();

        // UseApprovalRoles is nullable; only an explicit true turns this filter on.
        if (filter.UseApprovalRoles == true)
        {
            result = result.Where(x => x.Product.ApprovalStatusName == BestmixApprovalStatus.Approved.Name).ToList();
        }

        return result;
    }

    /// <summary>
    /// Callback target for the filter helper and the initial load; reloads whichever route is
    /// focused.
    /// </summary>
    private async Task RefreshProductCommunicationRows()
    {
        await LoadProductCommunicationRows(NavigationContext.SelectedItem);
    }

    /// <summary>
    /// Holds a single filter button supplied by the filter helper.
    /// </summary>
    private void BuildGridButtons()
    {
        NorrorelMenuItemCollection buttons = new NorrorelMenuItemCollection();

        NorrorelMenuFilterButton filterButton = ProductCommunicationFilterHelper.CreateProductCommunicationFilterButton();

        buttons.Add(filterButton );

        GridButtons = buttons;
    }

    #endregion Get product communications

    /// <summary>
    /// Returns false and keeps the dialog open when the mode is wrong, nothing is selected or any
    /// target route has an export path problem. Otherwise it closes the dialog with true.
    /// </summary>
    public async Task<bool> Send()
    {
        if (_type != ProductCommunicationType.SendProducts)
        {
            return false;
        }

        // Both start as null; appending to a null string yields just the added text, so they stay
        // null until a problem is found.
        string pathNotExists = null;
        string noAccessToPath = null;

        if (SelectedProductCommunications.Any() == false)
        {
            DialogProvider.ShowMessageBox(
                this,
                NorrorelTranslateToken.MsgBox_PleaseSelectItems,
                NorrorelTranslateToken.MsgBox_NoItemsSelected,
                MsgBoxButton.OK,
                MsgBoxImage.Warning
            );
            return false;
        }

        ImportExportWizardHelper helper = new ImportExportWizardHelper(this);

        // Checks routes that are ticked or partly ticked (null counts as true); routes set to
        // false are skipped even if the user never changed them.
        foreach (ListCommunicationRoute communicationRoute in CommunicationRoutes.Where(x => x.IsSelectedThreeState ?? true)
                                                                                 .Select(x => x.Value)
                )
        {
            (NorrorelTranslateToken token, string message, _) = helper.ValidateCommunicationRoute(communicationRoute);

            if (token == BestmixToken.UILabel_ExportPathDoesNotExists)
            {
                // Each problem route adds one tab-indented line with its validation message.
                pathNotExists += $"-\t{message}\n";
            }
            else if (token == BestmixToken.UILabel_ExportPathNoAccess)
            {
                noAccessToPath += $"-\t{message}\n";
            }
        }

        // Missing paths are reported first; if any exist, access problems are not shown in the
        // same pass.
        if (pathNotExists.IsNullOrEmpty() == false)
        {
            DialogProvider.ShowMessageBox(
                this,
                $"{BestmixToken.UILabel_ExportPathDoesNotExists.TokenTranslatedValue}\n{pathNotExists}".AsToken(),
                BestmixToken.UILabel_SendProducts,
                MsgBoxButton.OK,
                MsgBoxImage.Warning
            );
            return false;
        }

        if (noAccessToPath.IsNullOrEmpty() == false)
        {
            DialogProvider.ShowMessageBox(
                this,
                $"{BestmixToken.UILabel_ExportPathNoAccess.TokenTranslatedValue}\n{noAccessToPath}".AsToken(),
                BestmixToken.UILabel_SendProducts,
                MsgBoxButton.OK,
                MsgBoxImage.Warning
            );
            return false;
        }

        // Without a CloseDialog callback, the method still returns true but the dialog stays open.
        if (CloseDialog is not null)
        {
            await CloseDialog.Invoke(true);
        }

        return true;
    }

    /// <summary>
    /// Sets each loaded row's Selected flag from the shared selection, so rows from a new fetch
    /// show earlier choices. Does nothing while the grid has no rows.
    /// </summary>
    private void RefreshProductCommunicationSelected()
    {
        if (ProductCommunicationRows is null)
        {
            return;
        }

        List<int> selectedProductCommunicationIds = SelectedProductCommunications.Select(x => x.ProductCommunicationId).ToList();

        foreach (ProductCommunicationRow productCommunicationRow in ProductCommunicationRows)
        {
            productCommunicationRow.Selected = selectedProductCommunicationIds.Contains(productCommunicationRow.ProductCommunicationId);
        }
    }

    /// <summary>
    /// Has no checks of its own; in reactivate mode it just closes with true and leaves
    /// SelectedProductCommunications to the caller.
    /// </summary>
    public async Task<bool> AddToReactivate()
    {
        if (_type != ProductCommunicationType.Reactivate)
        {
            return false;
        }

        if (CloseDialog is not null)
        {
            await CloseDialog.Invoke(true);
        }

        return true;
    }
}
