/*
 * Builds the field layouts for the application settings dialog, each as a form context bound to
 * the dialog's WorkingCopy. The first method adds MyLivestock connector fields, a parameter lookup
 * and a cross-reference table lookup whose choices it loads through the API client. The second
 * adds the Sfr connector fields, and both of these add nothing when their visibility flag is
 * false. In these two, the API key field appears only with full data and full function
 * permissions. The third always adds a CalveTix section through two helper methods.
 */
using System.Linq;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Common
{
    public sealed partial class EditApplicationSettingsViewModel : Norrorel.Framework.Frontend.ViewModels.Base.DialogViewModelBase,
                                                                   Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.ICanConfirm,
                                                                   Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions.ICanCancel
    {
        /// <summary>
        /// When MyLivestockVisible is false this returns a context with no fields and makes no API
        /// call; otherwise it awaits the cross-reference table request before returning.
        /// </summary>
        private async System.Threading.Tasks.Task<Norrorel.Framework.Frontend.Classes.Form.NorrorelFormContext<Bestmix.Domain.Helpers.ApplicationSettings>> GetFormContextInternal()
        {
            var formContext = new Norrorel.Framework.Frontend.Classes.Form.NorrorelFormContext<Bestmix.Domain.Helpers.ApplicationSettings>(this);

            if (this.MyLivestockVisible)
            {
                formContext.AddFieldTitle(Bestmix.Domain.TranslateTokens.BestmixToken.Navigation_MyLivestockConnector);
                // Each text field is capped at 256 characters and reports edits through its own
                // handler on this view model.
                formContext.AddFieldText(Bestmix.Domain.TranslateTokens.BestmixToken.Field_Connector_Url, x => x.MyLivestockConnectorUrl, Norrorel.Framework.Enums.DisplayWidth.M, this.OnMyLivestockConnectorUrlEdit, null, null).WithMaxLength(256);
                formContext.AddFieldText(Bestmix.Domain.TranslateTokens.BestmixToken.Field_MySfrConnector_ApiUser, x => x.MyLivestockConnectorApiUser, Norrorel.Framework.Enums.DisplayWidth.M, this.OnMyLivestockConnectorApiUserEdit, null, null).WithMaxLength(256);
                // Both permissions must hold; a user with only one of them gets the URL and user
                // fields but no key field.
                if (this.Permissions.HasFullDataPermission && this.Permissions.HasFullFunctionPermission)
                {
                    formContext.AddFieldText(Bestmix.Domain.TranslateTokens.BestmixToken.Field_MySfrConnector_ApiKey, x => x.MyLivestockConnectorApiKey, Norrorel.Framework.Enums.DisplayWidth.M, this.OnMyLivestockConnectorApiKeyEdit, null, null).WithMaxLength(256);
                }
                // Limits the parameter lookup to list parameters whose DataTypeName is in the set
                // given here, which holds only the Table data type's name.
                var listParameters = new Norrorel.Framework.DynamicQueries.NorrorelFilter<Bestmix.Domain.ListObjects.ListParameter>(x => x.DataTypeName, Norrorel.Framework.DynamicQueries.NorrorelFilterOperator.In, Norrorel.Framework.NorrorelEnums.NorrorelDataType.Table.Name);
                // Choices come from the _allParameters field, narrowed by the filter above; the
                // chosen value is written to MyLivestockApiParameter.
                formContext.AddFieldForeignKeyLookup(null, this, Bestmix.Domain.TranslateTokens.BestmixToken.Field_Connector_ApiParameter, x => x.MyLivestockApiParameter, this._allParameters, listParameters, null, this.OnMyLivestockApiParameterIdEdit, false, false, null, false, false, null, false);
                // Requests every cross-reference table from the API each time this form is built,
                // so the list reflects the server state at that moment.
                var listCrossReferenceTables = await this.ApiClient.GetListObjects<Bestmix.Domain.ListObjects.ListCrossReferenceTable>(null, false);
                // Keeps only parameter cross-reference tables; Where is lazy, so the filtering
                // runs when the lookup enumerates the result.
                var selectableCrossReferenceTables = listCrossReferenceTables.Where(x => x.DomainSubTypeName == Bestmix.Domain.NorrorelEnums.BestmixCrossReferenceTableType.ParameterCrossReferenceTable.Name);
                // Expresses the same subtype condition as the Where above, passed as the lookup's
                // filter so it matches the preselected list.
                var filterCrossReferenceTables = new Norrorel.Framework.DynamicQueries.NorrorelFilter<Bestmix.Domain.ListObjects.ListCrossReferenceTable>(x => x.DomainSubTypeName, Bestmix.Domain.NorrorelEnums.BestmixCrossReferenceTableType.ParameterCrossReferenceTable.Name);
                // Binds to a nested property of MyLivestockConnectorCrossReferenceTables and
                // attaches an information dialog that explains the cross-reference field using the
                // connector image.
                formContext.AddFieldForeignKeyLookup(null, this, Bestmix.Domain.TranslateTokens.BestmixToken.Field_EntityCrossReferences.WithParams(Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_Parameter), x => x.MyLivestockConnectorCrossReferenceTables.ParameterCrossReference, selectableCrossReferenceTables, filterCrossReferenceTables, null, this.OnMyLivestockCrossReferenceTableChanged, false, true, null, false, false, null, false)
                    .WithInformationTokenDialogCommand(Norrorel.Framework.Frontend.ViewModels.CommonDialogs.FieldInformationDialogViewModel.CreateDialogCommand(Bestmix.Domain.NorrorelEnums.BestmixImage.Connectors,
                                                                                                                                                             Bestmix.Domain.TranslateTokens.BestmixToken.Field_Connector_CrossReferenceInformation.WithParams(Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_Parameter),
                                                                                                                                                             Bestmix.Domain.TranslateTokens.BestmixToken.UiLabel_MyLivestockConnector_CrossReference_ContainsCodesOfEntitesWhichAreKnown.WithParamsToLower(Bestmix.Domain.DomainTypes.BestmixDomainType.Parameter.TranslateToken),
                                                                                                                                                             this));
            }
            // The entity is assigned only after all fields have been added, so the context binds
            // the finished field list to the working copy.
            formContext.Entity = this.WorkingCopy;
            return formContext;
        }

        private async System.Threading.Tasks.Task<Norrorel.Framework.Frontend.Classes.Form.NorrorelFormContext<Bestmix.Domain.Helpers.ApplicationSettings>> GetFormContextInternal2()
        {
            // Awaiting an already completed task lets this async method run to the end without
            // suspending.
            await System.Threading.Tasks.Task.FromResult(true);
            var formContext = new Norrorel.Framework.Frontend.Classes.Form.NorrorelFormContext<Bestmix.Domain.Helpers.ApplicationSettings>(this);

            if (this.SfrVisible)
            {
                formContext.AddFieldTitle(Bestmix.Domain.TranslateTokens.BestmixToken.Navigation_MySfrConnector);
                formContext.AddFieldText(Bestmix.Domain.TranslateTokens.BestmixToken.Field_MySfrConnector_Url, x => x.MySfrConnectorUrl, Norrorel.Framework.Enums.DisplayWidth.M, this.OnMySfrConnectorUrlEdit, null, null).WithMaxLength(256);
                formContext.AddFieldText(Bestmix.Domain.TranslateTokens.BestmixToken.Field_MySfrConnector_ApiUser, x => x.MySfrConnectorApiUser, Norrorel.Framework.Enums.DisplayWidth.M, this.OnMySfrConnectorApiUserEdit, null, null).WithMaxLength(256);
                if (this.Permissions.HasFullDataPermission && this.Permissions.HasFullFunctionPermission)
                {
                    formContext.AddFieldText(Bestmix.Domain.TranslateTokens.BestmixToken.Field_MySfrConnector_ApiKey, x => x.MySfrConnectorApiKey, Norrorel.Framework.Enums.DisplayWidth.M, this.OnMySfrConnectorApiKeyEdit, null, null).WithMaxLength(256);
                }
            }

            formContext.Entity = this.WorkingCopy;
            return formContext;
        }

        private async System.Threading.Tasks.Task<Norrorel.Framework.Frontend.Classes.Form.NorrorelFormContext<Bestmix.Domain.Helpers.ApplicationSettings>> GetFormContextInternal3()
        {
            var formContext = new Norrorel.Framework.Frontend.Classes.Form.NorrorelFormContext<Bestmix.Domain.Helpers.ApplicationSettings>(this);
            // Unlike the other two methods, this section has no visibility check and is always
            // added.
            formContext.AddFieldTitle(Bestmix.Domain.TranslateTokens.BestmixToken.Navigation_CalveTix);
            // The base fields are awaited before the LCIA fields start, so both helpers add to the
            // same context in a fixed order.
            await this.AddCalveTixBaseFields(formContext);
            await this.AddCalveTixLciaFields(formContext);

            formContext.Entity = this.WorkingCopy;
            return formContext;
        }
    }
}
