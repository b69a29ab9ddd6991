/*
 * Presents a dialog for picking products to activate and sends the chosen ids to the
 * ActivateProducts API function. OnInitialized builds the list control, so it must run before
 * selection handling or Confirm. The list shows only the products the user may update and whose
 * blocked recipes they may bypass, with the ids passed in selected at the start. Whenever the
 * selection changes, rows whose products share a ProductMasterId with another selected product
 * turn red. Confirm applies the same master-id check, plus a check for an empty selection, before
 * it calls the API.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Selection;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

namespace Bestmix.Frontend.ViewModels.Main.Products;

public class ProductActivateDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    public override NorrorelImage Image => Domain.NorrorelEnums.BestmixImage.ActiveProduct;

    /// <summary>
    /// The full candidate list from the caller; OnInitialized shows only a filtered subset of it.
    /// </summary>
    private readonly List<ListProduct> _productsToShow;
    private readonly List<int> _selectedIds;

    private bool _warningNoProductsVisible;

    /// <summary>
    /// Confirm sets this when the selection is empty and clears it at the start of every Confirm
    /// call.
    /// </summary>
    public bool WarningNoProductsVisible
    {
        get => _warningNoProductsVisible;
        set
        {
            if (_warningNoProductsVisible == value) return;
            _warningNoProductsVisible = value;
            OnPropertyChanged();
        }
    }

    private bool _warningActivateMultipleVersions;

    /// <summary>
    /// Confirm sets this when two or more selected products share a ProductMasterId.
    /// </summary>
    public bool WarningActivateMultipleVersions
    {
        get => _warningActivateMultipleVersions;
        set
        {
            if (_warningActivateMultipleVersions == value) return;
            _warningActivateMultipleVersions = value;
            OnPropertyChanged();
        }
    }

    private SelectProductFromListControlViewModel _listControlViewModel;

    public SelectProductFromListControlViewModel ListControlViewModel
    {
        get => _listControlViewModel;
        set
        {
            if (Equals(_listControlViewModel, value)) return;
            _listControlViewModel = value;
            OnPropertyChanged();
        }
    }


    public ProductActivateDialogViewModel(List<int> selectedIds, List<ListProduct> productsToShow)
    {
        UseModernStyle = false;
        _selectedIds = selectedIds;
        _productsToShow = productsToShow;
        // Loads the stored window setting for this dialog, or creates one sized 800 by 600.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(Domain.NorrorelEnums.UserSettingKey.Product_ActivateDialog, 800, 600);
        ConfirmOverrideToken = BestmixToken.Button_Activate;
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Button_ActivateProducts;

    public override Task OnInitialized()
    {
        // A product without update permission is always dropped. A blocked one stays only if the
        // user holds IgnoreBlockedRecipe: with that permission a product that is blocked and
        // updatable is shown, without it the product is hidden.
        var filteredProducts = _productsToShow.Where(x => x.HasUpdatePermission && (!x.BlockedRecipe || Permissions.HasFunctionPermission(Domain.DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false))).ToList();

        var gridOptions = new SelectGridOptions()
            .WithExcludeHeaders(NorrorelTranslateToken.Field_CreatedBy, NorrorelTranslateToken.Field_CreatedOn, BestmixToken.Field_Template, BestmixToken.Field_ReportCustomer, BestmixToken.Field_ValidFrom, BestmixToken.Field_ValidTill, BestmixToken.Field_InclusionRate, BestmixToken.Navigation_CommunicationStatus, NorrorelTranslateToken.Field_Type);

        var context = new SelectFromListContext<ListProduct>()
        {
            CustomItems = filteredProducts,
            GridOptions = gridOptions
        };

        // The constructor receives the filtered products through the context and _selectedIds as
        // the initial selection.
        ListControlViewModel = new SelectProductFromListControlViewModel(true, null, null, null, null, null, context, null, false, _selectedIds, null);
        ListControlViewModel.HideFunnelFilter = true;

        // Recolours the rows after every selection change.
        ListControlViewModel.OnSelectedItemsChanged += OnSelectedItemsChanged;

        ListControlViewModel.SetParentConductor(this);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Builds the set of ids whose master is selected more than once, then paints those rows red
    /// and resets all others. Example: selected A and B with master 5 and C with master 7 makes A
    /// and B red and leaves C with default colours.
    /// </summary>
    private void OnSelectedItemsChanged(IReadOnlyCollection<SelectionValue<ListProduct>> selectionValues)
    {
        var productsHavingMultipleVersionsSelected = GetProductsHavingMultipleVersionsSelected().Select(x => x.Id).ToHashSet();

        bool SelectionIsValid(SelectionValue<ListProduct> selectionValue)
        {
            if (productsHavingMultipleVersionsSelected.Contains(selectionValue.Id)) return false;
            return true;
        }
        
        foreach (var value in selectionValues)
        {
            if (SelectionIsValid(value))
            {
                // Clearing is needed so a row that was red returns to normal once its conflict is
                // removed from the selection.
                value.RowColor = null;
                value.AlternateRowColor = null;
            }
            else
            {
                value.RowColor = Domain.NorrorelEnums.BestmixColor.GridCellColorDarkRed;
                value.AlternateRowColor = Domain.NorrorelEnums.BestmixColor.GridCellColorLightRed;
            }
        }
    }


    public override async Task<bool> Confirm()
    {
        // Resetting both flags first keeps a warning from an earlier attempt from staying on
        // screen.
        WarningNoProductsVisible = false;
        WarningActivateMultipleVersions = false;
        
        if (ListControlViewModel.SelectedItems.IsNullOrEmpty())
        {
            WarningNoProductsVisible = true;
            // Returning false ends Confirm without calling the API.
            return false;
        }

        if (GetProductsHavingMultipleVersionsSelected().Any())
        {
            WarningActivateMultipleVersions = true;
            return false;
        }
        
        var functionArgument = new FunctionArgument()
            .WithIntList(ListControlViewModel.SelectedItems.Select(x => x.Id));

        // An empty Product is passed as the target; the products to activate are carried only by
        // the id list. The method returns true only after this call has been awaited.
        await ExecuteFunction(Domain.ApiFunctions.ApiFunction.ActivateProducts, new Domain.DomainObjects.Formulas.Product(), functionArgument);
        return true;
    }

    private IEnumerable<ListProduct> GetProductsHavingMultipleVersionsSelected()
    {
        // Groups by ProductMasterId and flattens every group with more than one member, using the
        // same rule as the row colouring so the warning matches the red rows.
        return ListControlViewModel.SelectedItems
            .GroupBy(x => x.ProductMasterId)
            .Where(g => g.Count() > 1)
            .SelectMany(x => x);
    }

}
