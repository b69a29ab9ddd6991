/*
 * Shows the wizard page where a template is chosen for a contract. The lookup lists templates,
 * limited to the current template's subtype when there is one, and then filtered to those the user
 * may read. Picking a template loads it, replaces the ContractValidator and signals pending
 * changes to the wizard. EvaluatePage fails while no template is set, and Cleanup disposes the
 * validator.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Validators;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System.Linq.Expressions;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Contracts
{
    public sealed class SelectContractTemplateViewModel : WizardPageViewModelBase,
        IHasEntity<Contract>
    {
        /// <summary>
        /// The validator is null until a template is known. It is replaced on each template pick
        /// and disposed in Cleanup.
        /// </summary>
        private Norrorel.Framework.Validation.Validator<Contract>? _validator;

        public override NorrorelTranslateToken DisplayToken => BestmixToken.Field_Template;
        public INorrorelFormContext? FormContext { get; private set; }
        IDomainObject? IHasEntity.Entity => Entity;
        public Contract? Entity { get; }
        public bool IsNewlyCreatedEntity { get; set; } = true;

        public SelectContractTemplateViewModel(Contract contract)
        {
            Entity = contract;
            Header = BestmixToken.SelectTemplate;
        }

        public override async Task OnInitialized()
        {
            await base.OnInitialized();
            FormContext = await CreateFormContext();

            // A validator is created at start only if the contract already carries a template;
            // otherwise it waits for OnTemplateEdited.
            if (Entity!.ContractTemplate is not null)
            {
                var template = await ApiClient.Get<ContractTemplate>(Entity.TemplateId);
                _validator = new ContractValidator(this, template);
                _validator.Subscribe(Entity);
            }
        }

        public async Task<INorrorelFormContext> CreateFormContext()
        {
            var ctx = new NorrorelFormContext<Contract>();

            // With no current template subtype, every template is listed; otherwise the API is
            // filtered on DomainSubTypeName.
            IList<ListContractTemplate>? listContractTemplate = Entity!.ContractTemplate?.DomainSubTypeName == null ? 
                await ApiClient.GetListObjects<ListContractTemplate>() : 
                await ApiClient.GetListObjects<ListContractTemplate>(new Norrorel.Framework.Core.ApiFilter { { "DomainSubTypeName", Entity!.ContractTemplate?.DomainSubTypeName! } });
            
            // Templates the user cannot read through the contract's TemplateId property are
            // removed from the list.
            listContractTemplate = Permissions.FilterForGivenDomainTypeSecurityProperty(listContractTemplate, BestmixDomainType.Contract, nameof(Contract.TemplateId), Norrorel.Framework.Enums.EntityPermission.Read, new HashSet<string>());

            ctx
                .AddFieldForeignKeyLookup(this, this, BestmixToken.Field_Template,
                    x => x.ContractTemplate!,
                    listContractTemplate,
                    null, null, OnTemplateEdited);
            // The form reads the entity through a lambda rather than holding a fixed reference.
            ctx.DynamicEntity = () => Entity;
            return ctx;
        }

        private async Task OnTemplateEdited(ListContractTemplate? listTemplate)
        {
            if (listTemplate == null)
            {
                // Clearing the selection still notifies the wizard but keeps the existing
                // validator.
                await Wizard!.TriggerPendingChanges(null);
                return;
            }
            var template = await ApiClient.Get<ContractTemplate>(Entity!.TemplateId);

            // The old validator is disposed before the new one subscribes to the same entity, and
            // stale field and page errors are cleared.
            _validator?.Dispose();
            FormContext!.FieldErrors.Clear();
            _validator = new ContractValidator(this, template);
            _validator.Subscribe(Entity);
            Errors.Clear();
            await Wizard!.TriggerPendingChanges(null);
        }

        public override async Task<bool> EvaluatePage()
        {
            Errors.Clear();
            // A TemplateId of 0 counts as no template chosen.
            var templateMissing = Entity!.TemplateId == 0;
            // The validator runs only on the active page and only once a template has been picked
            // so that it exists.
            if (IsActive && _validator is not null)
            {
                // Only the TemplateId property is validated here.
                await _validator.Validate(Entity, nameof(Entity.TemplateId));
            }
            if (templateMissing)
            {
                Errors.Add(BestmixToken.UILabel_TemplateIsRequired);
            }
            // The page passes only when neither the validator nor the missing-template check added
            // an error.
            return Errors.Count == 0;
        }

        public override Task Cleanup()
        {
            _validator?.Dispose();

            return base.Cleanup();
        }
    }
}
