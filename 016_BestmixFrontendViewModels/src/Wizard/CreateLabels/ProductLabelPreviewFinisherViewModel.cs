/*
 * Saves the shared product's labels when the product label wizard finishes, reusing the product
 * label preview screen. OnFinish reads the product, the labels and the communication flag from the
 * shared wizard state and sends one save call. It then passes the returned argument to the
 * optional product communications and to the pending-approval log dialog.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.WizardEx;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.PostProcessing;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.MultiUserDataControl.EntityLockHelper;
using Bestmix.Frontend.ViewModels.Dtos;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.CreateProducts;
using Bestmix.Frontend.ViewModels.Wizard.Generic;
using ProductSaveProductLabelsArg = Bestmix.Domain.FunctionArguments.Products.ProductSaveProductLabelsArg;
using Product = Bestmix.Domain.DomainObjects.Formulas.Product;
using Recipe = Bestmix.Domain.DomainObjects.Formulas.Recipe;
using ProductMaster = Bestmix.Domain.DomainObjects.ProductMaster;
using Label = Bestmix.Domain.DomainObjects.Label;

namespace Bestmix.Frontend.ViewModels.Wizard.CreateLabels;

[UseViewFrom(typeof(ProductLabelPreviewViewModel))]
public class ProductLabelPreviewFinisherViewModel : ProductLabelPreviewViewModel, IWizardExFinisher
{
    private readonly ISharedCreateLabels _sharedCreateLabel;

    public ProductLabelPreviewFinisherViewModel(ISharedCreateLabels sharedState) : base(sharedState)
    {
        _sharedCreateLabel = sharedState;
        // The header is filled in with the translated name of the label domain type.
        Header = BestmixToken.Navigation_LabelPreview.WithParams(BestmixDomainType.Label.TranslateToken.TokenTranslatedValue);

    }
    public override NorrorelTranslateToken DisplayToken => BestmixToken.Button_LabelPreview;
    /// <summary>
    /// Joins three text parts: the translated label type name, " - ", and the selected label's
    /// display value, which is null when no label is selected.
    /// </summary>
    public override NorrorelTranslateToken SelectedLabelToken => NorrorelTranslateToken.FromText( new string?[] { BestmixDomainType.Label.TranslateToken.TokenTranslatedValue, " - " , SelectedLabel?.DisplayValue });
    public NorrorelTranslateToken GoToFinishButtonText => NorrorelTranslateToken.Button_WizardFinish;
    public NorrorelTranslateToken FinishButtonText => NorrorelTranslateToken.Button_WizardFinish;
    public async Task<bool> OnFinish()
    {

        // These are direct casts, so a shared entity that is not a Product throws
        // InvalidCastException here, before anything is sent.
        Product entity = (Product)_sharedCreateLabel.Entity;
        // The recipe and product master that are sent are new objects holding only the Id and
        // FolderId copied from the product's own recipe and product master.
        Recipe recipe = new Recipe();
        recipe.Id = ((Product)_sharedCreateLabel.Entity).Recipe.Id;
        recipe.FolderId = ((Product)_sharedCreateLabel.Entity).Recipe.FolderId;
        ProductMaster productMaster = new ProductMaster { Id = ((Product)_sharedCreateLabel.Entity).ProductMaster.Id, FolderId = ((Product)_sharedCreateLabel.Entity).ProductMaster.FolderId};
        // Cast<Label> throws during enumeration if any shared label is not a Label.
        ProductSaveProductLabelsArg productLabelsArg = new ProductSaveProductLabelsArg( entity, recipe, productMaster, _sharedCreateLabel.Labels.Cast<Label>().ToList(), Environment.UserName, _sharedCreateLabel.CanSendProductCommunications);
        // From here on, the returned argument is used for communications and pending-approval
        // data, not productLabelsArg.
        ProductSaveProductLabelsArg productSaveProductLabelsResult = await ApiClient.ExecuteTypedFunction<ProductSaveProductLabelsArg, ProductSaveProductLabelsArg>(ApiFunction.ProductSaveProductLabels, new Product(), productLabelsArg);
        if (_sharedCreateLabel.CanSendProductCommunications)
        {
            SendProductsViewModelHelperDto helperDto = new SendProductsViewModelHelperDto(productSaveProductLabelsResult);
            await SendProductsViewModelHelper.SendProductCommunications(this, helperDto);
        }
        // The log is built only from the result's pending-approval data; the other three
        // constructor arguments stay null.
        EntityCreationLog creationLog = new EntityCreationLog();
        creationLog.CombineCreationLogs(new EntityCreationLog(null, null, null, productSaveProductLabelsResult.PendingApprovalLogData));
        // The log file dialog appears only when that data produced at least one event.
        if (creationLog.AnyLoggedEvents())
        {
            await EntityCreationLogHelper.WriteEventsToLogFileAndShowOpenLogFileDialog(this, creationLog, SharedBusinessServices, BestmixToken.MsgBox_PostProcessingSucceededWithComments);
        }
        // No path returns false; a failing call throws instead.
        return await Task.FromResult(true);
    }

    /// <summary>
    /// Returns true when the product label permission is held; otherwise it shows a warning box and
    /// returns false.
    /// </summary>
    protected override bool ValidateFunctionalPermission()
    {
        if (Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductFunction_CreateLabelEditListOfIngredients, false))
            return true;

        DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_EditListOfIngredientsNoPermission, BestmixToken.MsgBox_EditListOfIngredientsTitle, Norrorel.Framework.Frontend.Enums.MsgBoxButton.OK, Norrorel.Framework.Frontend.Enums.MsgBoxImage.Warning);
        return false;
    }
}
