/*
 * Shows the copy wizard page where the target contract's header and contract-specific fields are
 * edited. The constructor sets the header from the copy method and, for CopyToNew, marks the
 * entity as newly created. Each time the page is activated with pending changes, it reloads the
 * contract's template. It then clears old field errors, rebuilds the form from that template's
 * intermediate-screen settings and subscribes a new ContractValidator. Fields and errors are read
 * through Entity, which always points at the copy context's current target.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Business.Validators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using FormFieldKeys = Bestmix.Domain.NorrorelEnums.FormFieldKeys;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Contracts
{
    [UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
    public sealed class ChangeContractFieldsViewModel : CopyWizardFinisherPageViewModelBase<Contract>,
        IHasEntity<Contract>, IHasFieldErrors
    {
        public override NorrorelTranslateToken DisplayToken => BestmixDomainType.Contract.TranslateToken;

        public NorrorelFormContext2<ChangeContractFieldsViewModel> FormContext { get; private set; }

        /// <summary>
        /// The explicit interface member exposes the same contract as the untyped domain object.
        /// </summary>
        IDomainObject? IHasEntity.Entity => Entity;

        public Contract? Entity => this.CopyContext.TargetEntity;

        public bool IsNewlyCreatedEntity { get; set; }

        public NorrorelFieldErrors FieldErrors => Entity.FieldErrors;

        public ChangeContractFieldsViewModel(CopyContext<Contract> copyContext) : base(copyContext)
        {
            switch (this.CopyContext.CopyMethod)
            {
                case CopyMethod.CopyToNew:
                    base.Header = BestmixToken.UILabel_NewEntity.WithParamsToLower(BestmixDomainType.Contract.TranslateToken.TokenTranslatedValue);
                    // Only a copy to a new contract sets this flag, and it decides how the folder
                    // field is bound.
                    IsNewlyCreatedEntity = true;
                    break;
                case CopyMethod.CopyToExisting:
                    base.Header = BestmixToken.UILabel_ExistingEntity.WithParamsToLower(BestmixDomainType.Contract.TranslateToken.TokenTranslatedValue);
                    break;
            }
        }

        public override Task OnActivated()
        {
            return InitializeView();
        }

        private async Task InitializeView()
        {
            // Without pending changes the form, validator and errors from the previous activation
            // are kept as they are.
            if (!HasPendingChanges)
            {
                return;
            }
            // The template is fetched by the ID of the contract's current template, so a template
            // changed on an earlier page is picked up here.
            var template = await ApiClient.Get<ContractTemplate>(Entity!.ContractTemplate.Id);
            // Errors from the previous build are cleared before the new validator starts
            // reporting.
            Entity.FieldErrors.Clear();
            FormContext = await CreateFormContext(template);
            Validator = new ContractValidator(this, template);
            Validator.Subscribe(Entity);
            // Resetting the flag means the next activation skips rebuilding unless new changes are
            // flagged.
            HasPendingChanges = false;
        }

        private async Task<NorrorelFormContext2<ChangeContractFieldsViewModel>> CreateFormContext(ContractTemplate template)
        {
            var ctx = await HeaderFormContextBuilder.CreateHeaderForm<ChangeContractFieldsViewModel, Contract>(this);
            // The header fields get keys from the ContractFormFieldKey enum, the same key type
            // used for the template settings passed to AddContractFields below.
            ctx.GetField(x => x.Entity!.Code).Key = (NorrorelFormFieldKey)FormFieldKeys.ContractFormFieldKey.Code;
            ctx.GetField(x => x.Entity!.Description).Key = (NorrorelFormFieldKey)FormFieldKeys.ContractFormFieldKey.Descr;
            ctx.GetField(x => x.Entity!.ExtendedDescription).Key = (NorrorelFormFieldKey)FormFieldKeys.ContractFormFieldKey.ExtDescr;

            if (IsNewlyCreatedEntity)
            {
                // A new contract binds the Folder object itself, while an existing one binds only
                // its display value.
                ctx.GetField(x => x.Entity!.Folder).Key = (NorrorelFormFieldKey)FormFieldKeys.ContractFormFieldKey.Folder;
            }
            else
            {
                ctx.GetField(x => x.Entity!.Folder.DisplayValue).Key = (NorrorelFormFieldKey)FormFieldKeys.ContractFormFieldKey.Folder;
            }

            // The field settings come from the template's intermediate-screen settings for the
            // template's domain type.
            var formTemplateSettings = TemplateSettingsHelper.GetFormTemplateSettingsForNew<FormFieldKeys.ContractFormFieldKey>(template.TemplateSettings.IntermediateScreenSettings, template.ForDomainType);
            ApplicationSettings applicationSettings = new(ClientContext);
            WorkingDataSet workingDataSet = new(ClientContext);
            // The contract fields are appended after the header fields, using application settings
            // and working data set objects built from the same client context.
            await ContractFormContextBuilder.AddContractFields(ctx, applicationSettings, workingDataSet, formTemplateSettings);
            return ctx;
        }
    }
}
