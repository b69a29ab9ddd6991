/*
 * Lists the product communication rows for the products picked on an earlier wizard page and sends
 * the ones the user selects. On activation, when this page or the shared info has pending changes,
 * it asks the API for rows matching the shared ProductIds. Unless the user holds the
 * ignore-blocked-recipe permission, it drops rows whose product has a blocked recipe. It then
 * loads the remaining rows into the dialog view model, ticks every communication route those rows
 * use and focuses the first of them. EvaluatePage demands a selection. OnFinish copies the
 * selected communication ids into the shared info and lets the dialog view model send them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.ProductCommunications;
using Bestmix.Domain.FunctionArguments.ProductCommunications;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.ProductCommunications;
using Bestmix.Frontend.ViewModels.Wizard;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Wizard.SendProducts;

public class ProcessProductCommunicationViewModel : WizardPageViewModelBase, IWizardFinisher
{
    private ProcessProductCommunicationDialogViewModel _processProductCommunicationDialogViewModel;
    private readonly ISharedSendProductsInfo _sharedSendProductsInfo;

    public override NorrorelTranslateToken DisplayToken => BestmixDomainType.CommunicationRoute.TranslateTokenPlural;

    public ProcessProductCommunicationDialogViewModel ProcessProductCommunicationDialogViewModel
    {
        get => _processProductCommunicationDialogViewModel;
        private set
        {
            if (Equals(_processProductCommunicationDialogViewModel, value)) return;
            _processProductCommunicationDialogViewModel = value;
            OnPropertyChanged();
        }
    }

    public ProcessProductCommunicationViewModel(SharedSendProductsInfo sharedSendProductsInfo)
    {
        _sharedSendProductsInfo = sharedSendProductsInfo;
        Header = BestmixToken.UILabel_SelectCommRoutesForSelectedProducts;
        // The dialog view model is built once, with the filter names the shared info holds at
        // construction time; activations only feed it new rows.
        ProcessProductCommunicationDialogViewModel = new ProcessProductCommunicationDialogViewModel(ProductCommunicationType.SendProducts, _sharedSendProductsInfo.FilterProductsName, _sharedSendProductsInfo.UserFilterProductsName);
    }

    public override async Task OnActivated()
    {
        if (HasPendingChanges || _sharedSendProductsInfo.HasPendingChanges)
        {
            // Both flags are cleared before the fetch, so after a failure further down the page
            // does not reload until a new selection change sets them again.
            HasPendingChanges = false;
            _sharedSendProductsInfo.HasPendingChanges = false;
            var filter = ProcessProductCommunicationDialogViewModel.ProductCommunicationFilterHelper.GetProductCommunicationsFilter(null, _sharedSendProductsInfo.ProductIds);

            var functionResponse = await ApiClient.ExecuteFunction(ApiFunction.GetProductCommunicationRowsByFilter, new ProductCommunication(), new FunctionArgument().WithJsonObject(filter));
            // The function result carries its rows as JSON, which is turned back into typed rows
            // here.
            var productCommunicationRows = functionResponse.Result.Json.FromJson<List<ProductCommunicationRow>>();
            if (!Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe, false))
            {
                productCommunicationRows = productCommunicationRows.Where(x => !x.Product.BlockedRecipe).ToList();
            }

            // This query is deferred, so it is evaluated again at each use below, always over the
            // already filtered rows.
            var communicationRouteIds = productCommunicationRows.Select(x => x.CommunicationRouteId);

            // Initialize has to run before the routes are ticked and focused, because those lines
            // work on the CommunicationRoutes it fills.
            await ProcessProductCommunicationDialogViewModel.Initialize(null, productCommunicationRows, _sharedSendProductsInfo.ProductIds);
            // Only routes used by at least one remaining row are ticked; routes for products with
            // no rows stay unticked.
            ProcessProductCommunicationDialogViewModel.CommunicationRoutes.Where(x => communicationRouteIds.Contains(x.Value.Id)).ForEach(x => x.IsSelectedThreeState = true);

            // The first route id in row order that also appears in the dialog's route list decides
            // which route gets focus.
            var selectedCommunicationRoute = communicationRouteIds.FirstOrDefault(x => ProcessProductCommunicationDialogViewModel.CommunicationRoutes.Any(y => y.Id == x));
            ProcessProductCommunicationDialogViewModel.NavigationContext.SelectedItem = ProcessProductCommunicationDialogViewModel.CommunicationRoutes.FirstOrDefault(x => x.Value.Id == selectedCommunicationRoute);
        }
    }

    public override async Task<bool> EvaluatePage()
    {
        // Base validation runs first, and old errors are cleared so messages from an earlier check
        // do not linger.
        if (!await base.EvaluatePage()) return false;
        Errors.Clear();
        if (ProcessProductCommunicationDialogViewModel.SelectedProductCommunications?.Any() == false) Errors.Add(BestmixToken.UILabel_YouNeedToSelectAtLeastOneItem.WithParamsToLower(BestmixDomainType.ProductCommunication.TranslateToken));
        return !Errors.Any();
    }

    public virtual async Task<bool> OnFinish()
    {
        var ids = new List<int>();
        // Ids are collected in the order the dialog returns the selected rows.
        foreach (var productCommunicationRow in ProcessProductCommunicationDialogViewModel.SelectedProductCommunications)
        {
            ids.Add(productCommunicationRow.ProductCommunicationId);
        }

        _sharedSendProductsInfo.ProductCommunicationIds = ids;

        // The outcome of Send becomes the wizard's finish result.
        return await ProcessProductCommunicationDialogViewModel.Send();
    }

    public NorrorelTranslateToken GoToFinishButtonText => NorrorelTranslateToken.Button_Send;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_Send;
    public bool FinishFast => true;
}
