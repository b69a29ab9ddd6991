/*
 * Builds the form contexts for the ingredient and connector sections of the application settings
 * dialog, each with a title and fields bound to the dialog's WorkingCopy. The ingredient builders
 * are public and return a fresh context on every call. CreateConnectorsFormContexts gathers every
 * connector form, stores most of them in properties and wraps all of them in ConnectorSettingsDto
 * entries. It then sorts the entries by translated title and marks the final visible one so that
 * no grid splitter follows it. The CNCPS form differs from the others: instead of editing
 * settings, its button opens a cross-reference dialog.
 */
using System.Diagnostics;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Autofac;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Caliburn.Micro;
using Microsoft.ApplicationInsights;

namespace Bestmix.Frontend.ViewModels.Common;

public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    /// <summary>
    /// Returns a general section with a single checkbox for IngredientsDefaultSiteAvailability; a
    /// new context is created on each call, so callers should not expect shared field state between
    /// calls.
    /// </summary>
    public NorrorelFormContext<ApplicationSettings> CreateGeneralIngredientFormContext()
    {
        NorrorelFormContext<ApplicationSettings> formContext = new NorrorelFormContext<ApplicationSettings>(this);
        formContext.AddFieldTitle(BestmixToken.Navigation_GeneralSettings);
        formContext.AddFieldCheckBox(BestmixToken.Field_IngredientsDefaultSiteAvailability, x => (object)x.IngredientsDefaultSiteAvailability);
        // Binding the entity to WorkingCopy makes checkbox edits land on the dialog's working copy
        // of the settings.
        formContext.Entity = WorkingCopy;
        return formContext;
    }

    public NorrorelFormContext<ApplicationSettings> CreateIngredientSaveAsIngredientContext()
    {
        NorrorelFormContext<ApplicationSettings> formContext = new NorrorelFormContext<ApplicationSettings>(this);
        formContext.AddFieldTitle(BestmixToken.UiLabel_SaveAsIngredient);
        List<BestmixAnalysisSaveAsOverlay> saveAsOverlays = BestmixAnalysisSaveAsOverlay.GetAll();
        // The site and customer lookups share one overlay list; each stores its own choice.
        formContext.AddFieldEnumLookup(BestmixToken.Field_SaveSiteSpecificAnalysisValues, (ApplicationSettings x) => x.IngredientAnalysisSiteSaveAsName, saveAsOverlays, async delegate(string value)
        {
            string value2 = value;
            await OnIngredientParameterAnalysisSiteSaveAsName(value2);
        }, DisplayWidth._300);
        // Same pattern as the site lookup, but the value goes to
        // IngredientAnalysisCustomerSaveAsName and the customer handler.
        formContext.AddFieldEnumLookup(BestmixToken.Field_SaveCustomerSpecificAnalysisValues, (ApplicationSettings x) => x.IngredientAnalysisCustomerSaveAsName, saveAsOverlays, async delegate(string value)
        {
            string value2 = value;
            await OnIngredientParameterAnalysisCustomerSaveAsName(value2);
        }, DisplayWidth._300);
        formContext.AddFieldCheckBox(BestmixToken.Field_UpdateIngredientDecriptions, x => (object)x.UpdateIngredientDecriptions);
        formContext.Entity = WorkingCopy;
        return formContext;
    }

    /// <summary>
    /// Price list section with one checkbox bound to UseFixedCosts.
    /// </summary>
    public NorrorelFormContext<ApplicationSettings> CreateIngredientsPriceListsSettingsFormContext()
    {
        NorrorelFormContext<ApplicationSettings> formContext = new NorrorelFormContext<ApplicationSettings>(this);
        formContext.AddFieldTitle(BestmixToken.UiLabel_IngredientPriceListSettings);
        formContext.AddFieldCheckBox(BestmixToken.Field_UseFixedCosts, x => (object)x.UseFixedCosts);
        formContext.Entity = WorkingCopy;
        return formContext;
    }

    /// <summary>
    /// Builders are awaited one after another in the listed order rather than concurrently.
    /// Properties are assigned only after every await has finished, so an exception in any builder
    /// leaves all connector properties with their previous values.
    /// </summary>
    private async Task CreateConnectorsFormContexts()
    {
        NorrorelFormContext<ApplicationSettings> mySfrConnectorFormContext = await GetFormContextInternal2();
        NorrorelFormContext<ApplicationSettings> importSamplesFormContext = await InitializeImportSamplesFormFields();
        NorrorelFormContext<ApplicationSettings> calveTixFormContext = await GetFormContextInternal3();
        NorrorelFormContext<ApplicationSettings> sustellFormContext = await GetSustellFormContext();
        NorrorelFormContext<ApplicationSettings> myAfzConnectorFormContext = await InitializeFormFields();
        NorrorelFormContext<ApplicationSettings> myCvbConnectorFormContext = await GetForm();
        NorrorelFormContext<ApplicationSettings> myFeedPrintFormContext = await CreateInputContext();
        NorrorelFormContext<ApplicationSettings> myLivestockConnectorFormContext = await GetFormContextInternal();
        NorrorelFormContext<ApplicationSettings> exessConnectorFormContext = await GetExessSettingsForm();
        // The Bestmix Connect and CNCPS contexts are built synchronously, unlike the others.
        NorrorelFormContext<ApplicationSettings> bestmixConnectFormContext = CreateBestmixConnectFormContext();
        NorrorelFormContext<ApplicationSettings> cncpsFormContext = CreateCNCPSFormContext();
        NorrorelFormContext<ApplicationSettings> dairySimFormContext = await GetApplicationSettingsForm();
        NorrorelFormContext<ApplicationSettings> upHPredictionFormContext = await CreateNorrorelFormContextAsync();
        MySfrConnectorFormContext = mySfrConnectorFormContext;
        ImportSamplesFormContext = importSamplesFormContext;
        CalveTixFormContext = calveTixFormContext;
        SustellFormContext = sustellFormContext;
        MyAfzConnectorFormContext = myAfzConnectorFormContext;
        MyCvbConnectorFormContext = myCvbConnectorFormContext;
        MyLivestockConnectorFormContext = myLivestockConnectorFormContext;
        MyFeedPrintFormContext = myFeedPrintFormContext;
        ExessConnectorFormContext = exessConnectorFormContext;
        BestmixConnectFormContext = bestmixConnectFormContext;
        // Each entry pairs a title token, a form context and a visibility flag; Import Samples and
        // Bestmix Connect are passed true, while the rest follow their feature flags.
        List<ConnectorSettingsDto> list = new List<ConnectorSettingsDto>
        {
            new ConnectorSettingsDto(BestmixToken.Navigation_MySfrConnector, mySfrConnectorFormContext, SfrVisible),
            new ConnectorSettingsDto(BestmixToken.UiLabel_ImportSamples, importSamplesFormContext, visibility: true),
            new ConnectorSettingsDto(BestmixToken.Navigation_CalveTix, calveTixFormContext, CalveTixVisible),
            new ConnectorSettingsDto(BestmixToken.Navigation_Sustell, sustellFormContext, SustellVisible),
            new ConnectorSettingsDto(BestmixToken.Navigation_MyAFZConnector, myAfzConnectorFormContext, MyAfzVisible),
            new ConnectorSettingsDto(BestmixToken.Navigation_MyCVBConnector, myCvbConnectorFormContext, MyCvbVisible),
            new ConnectorSettingsDto(BestmixToken.Navigation_MyLivestockConnector, myLivestockConnectorFormContext, MyLivestockVisible),
            new ConnectorSettingsDto(BestmixToken.Navigation_MyFeedPrint, myFeedPrintFormContext, MyFeedPrintIsVisible),
            new ConnectorSettingsDto(BestmixToken.Navigation_Exess, exessConnectorFormContext, ExessConnectorVisible),
            new ConnectorSettingsDto(BestmixToken.Navigation_BestmixConnect, BestmixConnectFormContext, visibility: true),
            new ConnectorSettingsDto(BestmixToken.Navigation_CNCPS, cncpsFormContext, CNCPSVisible),
            new ConnectorSettingsDto(BestmixToken.Navigation_DairySim, dairySimFormContext, DairySimVisible),
            new ConnectorSettingsDto(BestmixToken.Navigation_UpHPrediction, upHPredictionFormContext, UpHPredictionVisible)
        };
        // Entries are ordered ascending by translated title text, so the on-screen order depends
        // on the current UI language rather than on the order of this list.
        ConnectorSettings = (from x in list.OrderBy((ConnectorSettingsDto x) => x?.Token.TokenTranslatedValue)
            select x).ToList();
        // Only the last visible entry after sorting loses its splitter, and hidden entries are
        // skipped. For example, if the sorted list ends with a hidden UpH entry, the splitter is
        // turned off on the visible entry just before it.
        ConnectorSettings.LastOrDefault((ConnectorSettingsDto x) => x.Visibility).GridSplitterVisibility = false;
    }

    /// <summary>
    /// The URL field always appears, with width 600, a 256-character limit and an edit handler. The
    /// API key field is added only when HasAdminPermissions is true at build time, so a later
    /// permission change does not alter an existing context.
    /// </summary>
    private NorrorelFormContext<ApplicationSettings> CreateBestmixConnectFormContext()
    {
        NorrorelFormContext<ApplicationSettings> formContext = new NorrorelFormContext<ApplicationSettings>(this);
        formContext.AddFieldTitle(BestmixToken.Navigation_BestmixConnect);
        formContext.AddFieldText(BestmixApplicationSettingKey.BestmixConnectUrl.TranslateToken, (ApplicationSettings x) => (object)x.BestmixConnectUrl, DisplayWidth._600, OnBestmixConnectUrlEdit).WithMaxLength(256);
        if (HasAdminPermissions)
        {
            formContext.AddFieldText(BestmixApplicationSettingKey.BestmixConnectApiKey.TranslateToken, (ApplicationSettings x) => (object)x.BestmixConnectApiKey, DisplayWidth._600, OnBestmixConnectApiKeyEdit).WithMaxLength(256);
        }
        formContext.Entity = WorkingCopy;
        return formContext;
    }

    public NorrorelFormContext<ApplicationSettings> CreateCNCPSFormContext()
    {
        NorrorelFormContext<ApplicationSettings> formContext = new NorrorelFormContext<ApplicationSettings>(this);
        formContext.AddFieldTitle(BestmixToken.Navigation_CNCPS);
        // The button has no label token; clicking it awaits the cross-reference dialog rather than
        // editing any WorkingCopy field.
        formContext.AddFieldRoundedButton((NorrorelTranslateToken?)null, BestmixToken.Button_CrossReference, DisplayWidth._300, async delegate
        {
            await CrossReferenceDialog();
        });
        // WorkingCopy is still attached even though this form has no bound fields, matching the
        // other contexts.
        formContext.Entity = WorkingCopy;
        return formContext;
    }

    private async Task CrossReferenceDialog()
    {
        // A new CrossReferenceCNCPSDialogViewModel is created on each click and shown through the
        // dialog provider, with this view model passed as the owning view model.
        await ((ViewModelBase)this).DialogProvider.ShowWindow((INorrorelViewModel)new CrossReferenceCNCPSDialogViewModel(), true, (INorrorelViewModel)this);
    }
}
