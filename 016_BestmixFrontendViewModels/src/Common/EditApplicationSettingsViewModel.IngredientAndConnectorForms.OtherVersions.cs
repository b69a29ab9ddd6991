// CreateIngredientSaveAsIngredientContext and CreateBestmixConnectFormContext of EditApplicationSettingsViewModel.IngredientAndConnectorForms.cs as
// the first commit has them (moved here unchanged). Their edit handlers queue an EnumItemClickedPayload on the EventBus,
// open the edited connect URL as an API-token link (ToApiTokenLink, DictionaryHelper) and, after the API key is edited,
// send a SaveApplicationSettingsPayload and RefreshBestmixConnectTokenApiClient through DataContext. None of these
// (EventBus, EnumItemClickedPayload, DataContext, SaveApplicationSettingsPayload, RefreshBestmixConnectTokenApiClient,
// ToApiTokenLink, DictionaryHelper) exists anywhere in the tree, so the compiled .IngredientAndConnectorForms.cs stores the edited values through
// the handlers of .ConnectorEditHandlers (OnIngredientParameterAnalysis*SaveAsName, OnBestmixConnectUrlEdit, OnBestmixConnectApiKeyEdit);
// this file is left out of the build.
using System.Diagnostics;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Dialog;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.Eventing;
using Norrorel.Framework.Frontend.Interfaces.Model;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Autofac;
using Bestmix.Backbone.Classes.ApiClientService;
using Bestmix.Backbone.Extensions;
using Bestmix.Backbone.Interfaces.ApiClientService;
using Bestmix.Backbone.Interfaces.Eventing;
using Bestmix.Backbone.Payloads;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Data;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Downloads;
using Bestmix.Frontend.ViewModels.DummySites;
using Bestmix.Frontend.ViewModels.Uploads;
using Bestmix.Shared.Helpers;
using Caliburn.Micro;
using Microsoft.ApplicationInsights;

namespace Bestmix.Frontend.ViewModels.Common;

public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    /// <summary>
    /// Builds the save-as form: a title, two enum lookups for the site-specific and
    /// customer-specific analysis values, and one check box, each bound to an ApplicationSettings
    /// property through a lambda.
    /// </summary>
    public NorrorelFormContext<ApplicationSettings> CreateIngredientSaveAsIngredientContext()
    {
        NorrorelFormContext<ApplicationSettings> formContext = new NorrorelFormContext<ApplicationSettings>(this);
        formContext.AddFieldTitle(BestmixToken.UiLabel_SaveAsIngredient);
        // The overlay list is fetched once, and the same list instance is given to both lookups
        // below.
        List<BestmixAnalysisSaveAsOverlay> saveAsOverlays = BestmixAnalysisSaveAsOverlay.GetAll();
        // Picking an item queues an EnumItemClickedPayload on the EventBus, carrying this view
        // model and the picked string; the handler finishes only after the queue call has been
        // awaited.
        formContext.AddFieldEnumLookup(BestmixToken.Field_SaveSiteSpecificAnalysisValues, (ApplicationSettings x) => x.IngredientAnalysisSiteSaveAsName, saveAsOverlays, async delegate(string value)
        {
            string value2 = value;
            IEventPayload enumItemClicked = new EnumItemClickedPayload(this, value2);
            await EventBus.QueueAsync(enumItemClicked).Go();
        }, DisplayWidth._300);
        formContext.AddFieldEnumLookup(BestmixToken.Field_SaveCustomerSpecificAnalysisValues, (ApplicationSettings x) => x.IngredientAnalysisCustomerSaveAsName, saveAsOverlays, async delegate(string value)
        {
            string value2 = value;
            IEventPayload enumItemClicked = new EnumItemClickedPayload(this, value2);
            await EventBus.QueueAsync(enumItemClicked).Go();
        }, DisplayWidth._300);
        formContext.AddFieldCheckBox(BestmixToken.Field_UpdateIngredientDecriptions, x => (object)x.UpdateIngredientDecriptions);
        // Entity is assigned only after every field has been added, so the finished form edits
        // WorkingCopy.
        formContext.Entity = WorkingCopy;
        return formContext;
    }

    /// <summary>
    /// Builds the connector form: a title and a URL text field for every user, plus an API key
    /// field only when HasAdminPermissions is true.
    /// </summary>
    private NorrorelFormContext<ApplicationSettings> CreateBestmixConnectFormContext()
    {
        NorrorelFormContext<ApplicationSettings> formContext = new NorrorelFormContext<ApplicationSettings>(this);
        formContext.AddFieldTitle(BestmixToken.Navigation_BestmixConnect);
        // The handler gets the current link text and turns it into an API-token link, using the
        // translated Field_ApiToken label resolved from the view model's Scope. It then opens the
        // link through the shell, which hands a URL to the system's default handler.
        formContext.AddFieldText(BestmixApplicationSettingKey.BestmixConnectUrl.TranslateToken, (ApplicationSettings x) => (object)x.BestmixConnectUrl, DisplayWidth._600, delegate(string link)
        {
            string link2 = link;
            Environment.SetEnvironmentVariable("NO_ENVIRONMENT_BANNER", "true");
            new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = link2.ToApiTokenLink(((ViewModelBase)this).Scope.Resolve<DictionaryHelper>().TranslateToken(BestmixToken.Field_ApiToken)),
                    UseShellExecute = true
                }
            }.Start();
            // Everything above runs synchronously, so the handler returns a task that is already
            // completed.
            return Task.CompletedTask;
        }).WithMaxLength(256);
        // Without admin permissions the form holds only the title and the URL field.
        if (HasAdminPermissions)
        {
            // Like the URL field, the key is limited to 256 characters. After an edit, a
            // SaveApplicationSettingsPayload is sent, and the token API client is refreshed only
            // once that send has been awaited.
            formContext.AddFieldText(BestmixApplicationSettingKey.BestmixConnectApiKey.TranslateToken, (ApplicationSettings x) => (object)x.BestmixConnectApiKey, DisplayWidth._600, async delegate
            {
                // The payload carries DataContext.ApplicationSettings.WorkingCopy as read at the
                // moment of the edit, not as it was when the form was built.
                await ((ViewModelBase)this).DataContext.ApplicationSettings.SendAsync((IRequest<IEventPayload>)(object)new SaveApplicationSettingsPayload(((ViewModelBase)this).DataContext.ApplicationSettings.WorkingCopy)).Go();
                await ((ViewModelBase)this).DataContext.RefreshBestmixConnectTokenApiClient().Go();
            }).WithMaxLength(256);
        }
        formContext.Entity = WorkingCopy;
        return formContext;
    }
}
