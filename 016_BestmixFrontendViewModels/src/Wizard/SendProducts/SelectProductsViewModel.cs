/*
 * Lets the user pick products for the send-products wizard and keeps the chosen ids in the shared
 * info for the next page. On initialization it builds one filter from several conditions. Every
 * product must be readable, must be approved when approval roles are on, must fall inside the site
 * and customer working data set, and must not have a blocked recipe unless the user holds the
 * ignore permission. When the shared filter name is the all-versions one, every product is
 * preloaded through the API as custom list items. Each selection change rewrites ProductIds and
 * marks both this page and the shared info as changed, which makes the communication page reload.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Wizard.SendProducts;

public class SelectProductsViewModel : WizardPageViewModelBase
{
    private SelectProductFromListControlViewModel _listControlViewModel;
    private readonly ISharedSendProductsInfo _sharedSendProductsInfo;
    private readonly ApplicationSettings _applicationSettings;
    public override NorrorelTranslateToken DisplayToken => BestmixDomainType.Product.TranslateTokenPlural;

    public SelectProductFromListControlViewModel ListControlViewModel
    {
        get => _listControlViewModel;
        private set
        {
            if (Equals(_listControlViewModel, value)) return;
            _listControlViewModel = value;
            OnPropertyChanged();
        }
    }

    public SelectProductsViewModel(SharedSendProductsInfo sharedSendProductsInfo)
    {
        _sharedSendProductsInfo = sharedSendProductsInfo;
        Header = BestmixToken.UILabel_SelectTheItems.WithParamsToLower(BestmixDomainType.Product.TranslateTokenPlural);
        _applicationSettings = new ApplicationSettings(ClientContext);
    }

    private NorrorelFilter<ListProduct> ProductFilter()
    {
        var filters = new List<INorrorelFilter>();
        // Every condition added to this list is later joined with And, so a product must meet all
        // of them to be listed.
        filters.Add(new NorrorelFilter<ListProduct>(x => x.HasReadPermission, NorrorelFilterOperator.Equal, true));
        if (_applicationSettings.UseApprovalRoles)
        {
            filters.Add(new NorrorelFilter<ListProduct>(x => x.ApprovalStatusName, NorrorelFilterOperator.Equal, ((BestmixApprovalStatus)BestmixApprovalStatus.Approved).Name));
        }

        var workingDataSet = new WorkingDataSet(ClientContext);
        // These helpers append their site and customer conditions to the same list, so they must
        // run before it is turned into an array.
        FilterHelper.AddWorkingDataSetSiteFilter(workingDataSet, filters);
        FilterHelper.AddWorkingDataSetCustomerFilter(workingDataSet, filters);
        if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false))
        {
            filters.Add(new NorrorelFilter<ListProduct>(x => x.BlockedRecipe, false));
        }

        return new NorrorelFilter<ListProduct>(NorrorelBooleanOperator.And, filters.ToArray());
    }

    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        SelectFromListContext<ListProduct> customListContext = null;
        // Only the all-versions filter gets a custom item list; for any other name the context
        // stays null and the control uses its own query.
        if (_sharedSendProductsInfo.FilterProductsName == BestmixProductFilter.AllVersions.Name)
        {
            customListContext = new SelectFromListContext<ListProduct>
            {
                CustomItems = (await ExecuteFunction(ApiFunction.GetAllListProducts, new Product())).Result.Json.FromJson<List<ListProduct>>()
            };
        }

        // The ids already held in the shared info are passed in as the preselection, so returning
        // to this page keeps the earlier choice.
        ListControlViewModel = new SelectProductFromListControlViewModel(true, ProductFilter(), 
            selectContext: customListContext, filterProductsName: _sharedSendProductsInfo.FilterProductsName, showCommunicationFilter: true, 
            selectedProductIds: _sharedSendProductsInfo.ProductIds, userFilterProductsName: _sharedSendProductsInfo.UserFilterProductsName)
        {
            EntitySelectionUpdated = EntitySelectionUpdated
        };
        ListControlViewModel.SetParentConductor(this);
    }
    
    private Task EntitySelectionUpdated()
    {
        // The whole id list is replaced on every change rather than edited in place.
        _sharedSendProductsInfo.ProductIds = ListControlViewModel.SelectedItems.Select(x => x.Id).ToList();
        // Setting both flags makes the next page reload its communication rows for the new
        // selection.
        HasPendingChanges = true;
        _sharedSendProductsInfo.HasPendingChanges = true;
        return Task.CompletedTask;
    }

    public override async Task<bool> EvaluatePage()
    {
        if (!await base.EvaluatePage()) return false;
        Errors.Clear();
        // ProductIds is only set after a selection change; when nothing has been selected or
        // preselected it can be null, which counts as no selection.
        if (_sharedSendProductsInfo.ProductIds == null || !_sharedSendProductsInfo.ProductIds.Any()) Errors.Add(BestmixToken.UILabel_YouNeedToSelectAtLeastOneItem.WithParamsToLower(BestmixDomainType.Product.TranslateToken));
        return !Errors.Any();
    }
}
