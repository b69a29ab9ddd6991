/*
 * Builds the form contexts behind part of the application settings dialog: DairySim connection and
 * cross-reference fields, a read-only diagnostics form, internal config settings, a read-table
 * monitoring checkbox and post-processing thread-count spinners. Most forms bind to WorkingCopy
 * and write edits back into it through callbacks, while the config form binds to the view model
 * itself so that its checkbox reaches ApiClient directly. The context properties notify the view
 * only when a different context is assigned, and the Create methods read WorkingCopy at call time,
 * so WorkingCopy must be set before they run. Small handlers open tool dialogs owned by this view
 * model.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Startup.Tools;
using Jaldatia.Shared.Environment;

namespace Bestmix.Frontend.ViewModels.Common
{
    public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        /// <summary>
        /// Adds the six DairySim connection text fields; a null edit is stored as an empty string.
        /// For the API key, company key and client secret, the field reads a Display-prefixed
        /// property while the callback writes the underlying property, so what the field shows and
        /// what an edit stores are different members.
        /// </summary>
        public void AddDairySimBaseFields(NorrorelFormContext<ApplicationSettings> ctx)
        {
            ctx.AddFieldText(BestmixToken.           Field_URL,           x => x.DairySimURLConnector,    DisplayWidth.W600, x => { WorkingCopy.DairySimURLConnector = x      ?? ""; return Task.CompletedTask; });
            ctx.AddFieldText(BestmixToken.Field_URL_Authenticator,           x => x.DairySimURLAuthenticator, DisplayWidth.W600, x => { WorkingCopy.DairySimURLAuthenticator = x      ?? ""; return Task.CompletedTask; });
            ctx.AddFieldText(BestmixToken.Field_ApiKey,           x => x.DisplayDairySimAPIKey, DisplayWidth.W300, x => { WorkingCopy.DairySimAPIKey = x      ?? ""; return Task.CompletedTask; });
            ctx.AddFieldText(BestmixToken.Field_CompanyKey,        x => x.DisplayDairySimCompanyKey, DisplayWidth.W300, x => { WorkingCopy.DairySimCompanyKey = x      ?? ""; return Task.CompletedTask; });
            ctx.AddFieldText(BestmixToken.Field_ClientId,        x => x.DairySimClientId, DisplayWidth.W300, x => { WorkingCopy.DairySimClientId = x      ?? ""; return Task.CompletedTask; });
            ctx.AddFieldText(BestmixToken.Field_ClientSecret,    x => x.DisplayDairySimClientSecret, DisplayWidth.W300, x => { WorkingCopy.DairySimClientSecret = x      ?? ""; return Task.CompletedTask; });
        }

        /// <summary>
        /// Adds a label and then the cross-reference lookups beneath it, indented by 25. It makes
        /// three API requests before any lookup is added. Clearing a lookup stores a null Id
        /// through x?.Id.
        /// </summary>
        public async Task AddDairySimCrossReferenceFields(NorrorelFormContext<ApplicationSettings> ctx)
        {
            ctx.AddFieldLabel(BestmixToken.Field_CrossReferences);
            // Only tables the user may read are offered to the customer and nutrient lookups; this
            // filter is applied on the client after the full list arrives.
            var allRelationTables= (await ApiClient.GetListObjects<ListCrossReferenceTable>()).Where(x => x.HasReadPermission);
            // These two lists are filtered on the server by DomainSubTypeName and are not checked
            // for read permission, unlike allRelationTables.
            var coefficientSetRelationTables = await ApiClient.GetListObjects<ListCrossReferenceTable>(ApiFilter.ForField("DomainSubTypeName",BestmixCrossReferenceTableType.CoefficientSetCrossReferenceTable));
            var parameterRelationTables = await ApiClient.GetListObjects<ListCrossReferenceTable>(ApiFilter.ForField("DomainSubTypeName",BestmixCrossReferenceTableType.ParameterCrossReferenceTable));

            var coefficientLookupEditContext = GridContextBuilder.CreateLookupEditContext(coefficientSetRelationTables);
            // The same lookup context serves both the input and the result parameter fields below.
            var parameterLookupEditContext   = GridContextBuilder.CreateLookupEditContext(parameterRelationTables);

            AddCrossReferenceTableLookup(ctx, allRelationTables, BestmixCrossReferenceTableType.CustomerCrossReferenceTable.Name, BestmixToken.Field_Customer, x => x.DairySimConnectorCrossReferenceTables.CustomerCrossReference, "CustomerCrossReferenceId", BestmixConnectorType.DairySim.Name, BestmixDomainType.Customer.TranslateTokenPlural, null, 25, false); 
            
            ctx.AddFieldLookupedit(BestmixToken.      Field_EntityCrossReferences.WithParams(BestmixToken.Field_CoefficientSet), x => x.DairySimCoefficientSetCrossReference,  coefficientLookupEditContext, DisplayWidth.W300, x => { WorkingCopy.DairySimCoefficientSetCrossReferenceId = x?.Id; return Task.CompletedTask; }).WithIndentation(25);
            AddCrossReferenceTableLookup(ctx, allRelationTables, BestmixCrossReferenceTableType.NutrientCrossReferenceTable.Name,    BestmixToken.Field_Nutrient,            x => x.DairySimConnectorCrossReferenceTables.NutrientCrossReference,    "NutrientCrossReferenceId",    BestmixConnectorType.DairySim.Name,BestmixDomainType.Nutrient.TranslateTokenPlural, null, 25, false);
            ctx.AddFieldLookupedit(BestmixToken.Field_InputParameterCrossReference,    x => x.DairySimInputParameterCrossReference,  parameterLookupEditContext, DisplayWidth.W300, x => { WorkingCopy.DairySimInputParameterCrossReferenceId = x?.Id; return Task.CompletedTask; }).WithIndentation(25);
            ctx.AddFieldLookupedit(BestmixToken.Field_ResultParameterCrossReference,    x => x.DairySimResultParameterCrossReference,  parameterLookupEditContext, DisplayWidth.W300, x => { WorkingCopy.DairySimResultParameterCrossReferenceId = x?.Id; return Task.CompletedTask; }).WithIndentation(25);
        }

        /// <summary>
        /// Builds a read-only diagnostics form whose fields are created at runtime from a key/value
        /// dictionary. The server's diagnostics come first, then client-side environment and
        /// endpoint values are written with the indexer, so a server entry with the same key is
        /// replaced rather than duplicated.
        /// </summary>
        public async Task<NorrorelFormContext<object>> CreateDiagnosticsFormContext()
        {
            var functionResult   =   await ExecuteFunction(ApiFunction.GetDiagnostics, new User());
            var dictionary       =   functionResult.Result.Json.FromJson<Dictionary<string, string>>();
            var config           =   NorrorelApplication.CurrentApplication.BestmixEnvironmentConfiguration;
            // When the environment configuration has no Environment, these five keys are still
            // added, with null values.
            dictionary["EnvironmentCode"]       =         config.Environment?.Code;
            dictionary["EnvironmentLocation"]   =         config.Environment?.Location;
            dictionary["EnvironmentPurpose"]   =          config.Environment?.Purpose;
            dictionary["EnvironmentVariant"]   =          config.Environment?.Variant;
            dictionary["EnvironmentScope"]   =            config.Environment?.Scope;
            dictionary["LoginUrl"]              =          ClientContext.LoginServerUrl;
            dictionary["BestmixUrl"]            =         ClientContext.ApiUrl(NorrorelDomain.Bestmix);
            dictionary["NotificationUrl"]       =         ClientContext.ApiUrl(NorrorelDomain.Notification);
            dictionary["TranslationUrl"]        =         ClientContext.ApiUrl(NorrorelDomain.Translation);
            var ctx = new NorrorelFormContext<object>();
            var expandoObject = new ExpandoObject();
            // Dictionary keys are unique, so each TryAdd succeeds and each key yields exactly one
            // text field whose label is the key's own text and whose binding path is the key. For
            // example, the key LoginUrl becomes a field labelled LoginUrl and bound to the expando
            // property LoginUrl.
            foreach (var kv in dictionary)
            {
                expandoObject.TryAdd(kv.Key, kv.Value);
                ctx.FormFields.Add(new NorrorelFormField<string>(ctx, NorrorelFormFieldType.Text, NorrorelTranslateToken.FromText(kv.Key), kv.Key, DisplayWidth.W600, false));
            }

            // The entity is an ExpandoObject, so the fields bind by name to the dynamic members
            // added above; validation is turned off because the form only displays values.
            ctx.Entity               =      expandoObject;
            ctx.NoValidationRequired =      true;
            return ctx;
        }

        /// <summary>
        /// Outside the internal scope the form is still created and assigned, but it has no fields.
        /// The entity is this view model, so the checkbox binds to CompressRequest below rather
        /// than to WorkingCopy.
        /// </summary>
        private void CreateConfigSettings()
        {
            var ctx = new NorrorelFormContext<EditApplicationSettingsViewModel>();
            if (NorrorelApplication.CurrentApplication.IsInternalScope)
            {
                ctx.AddFieldCheckBox(BestmixToken.UiLabel_CompressRequest, x => x.CompressRequest, OnCompressRequestEdited);
            }

            ctx.Entity = this;
            ConfigSettings = ctx;
        }

        private NorrorelFormContext<EditApplicationSettingsViewModel> _configSettings;
        public NorrorelFormContext<EditApplicationSettingsViewModel> ConfigSettings
        {
            get => _configSettings;
            set
            {
                // Assigning the same context again raises no PropertyChanged, so the view does not
                // rebuild the form needlessly.
                if (Equals(_configSettings, value)) return;
                _configSettings = value;
                OnPropertyChanged();
            }
        }
        private NorrorelFormContext<ApplicationSettings> _monitorContext;
        public NorrorelFormContext<ApplicationSettings> MonitorContext
        {
            get => _monitorContext;
            set
            {
                if (Equals(_monitorContext, value)) return;
                _monitorContext = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Builds a one-checkbox form for MonitorReadTables with an information button that opens a
        /// dialog with the title and explanation tokens. Because the entity is WorkingCopy, a
        /// context built before WorkingCopy is replaced keeps pointing at the old object.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> CreateMonitorContext()
        {
            var ctx = new NorrorelFormContext<ApplicationSettings>(this);
            var infoDialog = FieldInformationDialogViewModel.CreateDialogCommand(
                NorrorelImage.General,
                BestmixToken.Field_MonitorReadTables_Title,
                BestmixToken.Field_MonitorReadTables_Information, this);
            ctx.AddFieldCheckBox(BestmixApplicationSettingKey.MonitorReadTables.TranslateToken, x => x.MonitorReadTables)
                .WithInformationTokenDialogCommand(infoDialog);
            ctx.Entity = WorkingCopy;
            return ctx;
        }
        private NorrorelFormContext<ApplicationSettings> _parallelizationContext;
        public NorrorelFormContext<ApplicationSettings> ParallelizationContext
        {
            get => _parallelizationContext;
            set
            {
                if (Equals(_parallelizationContext, value)) return;
                _parallelizationContext = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Both thread counts are limited to the range 1 to 3 by the shared min and max passed to
        /// each spinner. The form binds to WorkingCopy, so the edited counts live there.
        /// </summary>
        private NorrorelFormContext<ApplicationSettings> CreateParallelizationContext()
        {
            var min = 1;
            var max = 3;
            var ctx = new NorrorelFormContext<ApplicationSettings>(this);
            ctx.AddFieldNumericSpin(BestmixApplicationSettingKey.ThreadCountRecipeMultiblendExecutePostProcessing.TranslateToken, x => x.ThreadCountRecipeMultiblendExecutePostProcessing,DisplayWidth.W150,min,max,1,true);
            ctx.AddFieldNumericSpin(BestmixApplicationSettingKey.ThreadCountBatchProcessingExecutePostProcessing.TranslateToken, x => x.ThreadCountBatchProcessingExecutePostProcessing,DisplayWidth.W150,min,max,1,true);
            ctx.Entity = WorkingCopy;
            return ctx;
        }
        /// <summary>
        /// Checkbox callback for the config form; routing through the property makes it raise
        /// PropertyChanged.
        /// </summary>
        private Task OnCompressRequestEdited(bool arg)
        {
            CompressRequest = arg;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Has no backing field: reading and writing go straight to ApiClient.CompressRequest, so a
        /// change applies to the client as soon as the checkbox is edited and is not held in
        /// WorkingCopy. Writing the current value is ignored and raises no notification.
        /// </summary>
        public bool CompressRequest
        {
            get => ApiClient.CompressRequest;
            set
            {
                if (CompressRequest == value) return;
                ApiClient.CompressRequest = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Opens the user information dialog with this view model as owner and waits until it
        /// closes; the handlers below follow the same pattern and create a fresh dialog view model
        /// on every click.
        /// </summary>
        private async Task UserInfoClicked()
        {
            var vm = new UserInfoViewModel();
            await DialogProvider.ShowDialog(vm, this);
        }
       
        /// <summary>
        /// Opens the bulk blending dialog, owned by this view model.
        /// </summary>
        private async Task BulkBlendingClicked()
        {
            var vm = new BulkBlendingDialogViewModel();
            await DialogProvider.ShowDialog(vm, this);
        }
        
        /// <summary>
        /// Opens the public API dialog, owned by this view model.
        /// </summary>
        private async Task PublicAPIClicked()
        {
            var vm = new PublicApiDialogViewModel();
            await DialogProvider.ShowDialog(vm, this);
        }
        
        /// <summary>
        /// Opens the dialog that updates reference maps.
        /// </summary>
        private async Task UpdateRefMapsClicked()
        {
            var vm = new UpdateRefMapsViewModel();
            await DialogProvider.ShowDialog(vm, this);
        }

        /// <summary>
        /// Opens the read-table verification dialog, the tool related to the MonitorReadTables
        /// setting above.
        /// </summary>
        private async Task ReadTableVerificationClicked()
        {
            var vm = new ReadTableVerificationViewModel();
            await DialogProvider.ShowDialog(vm, this);
        }
    }
}
