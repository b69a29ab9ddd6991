/*
 * Shows contracts in an overview grid that builds on the template-based overview base. It passes
 * the base the message tokens for the case of no contract templates and for the create-contract
 * title. Creating a new contract is handed to a helper tied to the contract create dialog. The
 * templates offered for creation are limited to those the user may create through the contract's
 * TemplateId security property.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.ListObjects;
using AutoMapper;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Main.Contracts;

public sealed class ContractOverviewViewModel : HasTemplateOverviewViewModel<ListContract, Contract, ListContractTemplate>
{
    protected override NorrorelImage EntityImage => DomainType.Image;
    /// <summary>
    /// False when nothing is selected, the selection is not a ListContract, or the contract has no
    /// template.
    /// </summary>
    public override bool HasAccessReadOnTemplate => (SelectedItem as ListContract)?.ContractTemplate?.HasReadPermission ?? false;
    protected override bool HasCustomerSpecificEntities => false;

    public ContractOverviewViewModel() : base(BestmixToken.MsgBox_NoExistingContractTemplates, BestmixToken.MsgBox_CreateNewContractTitle) { }

    protected override Task<Contract> CreateNewEntity(NorrorelDomainSubType subtype)
    {
        // A new helper is built on each call and given this view model.
        var helper = new HasTemplateOverviewViewModelHelper<ListContract, Contract, ListContractTemplate, ContractCreateDialogViewModel>(this);

        return helper.CreateNewEntity(subtype);
    }

    protected override List<ListContractTemplate> FilterTemplatesOnCreatePermission(List<ListContractTemplate> templates, bool isCustomerSpecific = false)
    {
        // The isCustomerSpecific argument plays no part here; filtering uses only the Contract
        // domain type, its TemplateId property and the Create permission.
        return Permissions.FilterForGivenDomainTypeSecurityProperty(templates, BestmixDomainType.Contract, nameof(Contract.TemplateId), EntityPermission.Create);
    }
}
