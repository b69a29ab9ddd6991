/*
 * Copy-wizard page for a query definition that builds on the is-private base page, passing it the
 * permission for creating public items, and sets up its own form and validator when initialized.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Business.Validators.QueryDefinitions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Common;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.QueryDefinitions;

[UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
public class ChangeQueryDefinitionFieldsViewModel : ChangeEntityWithIsPrivateViewModel<QueryDefinition>
{
    public ChangeQueryDefinitionFieldsViewModel(CopyContext<QueryDefinition> copyContext)
        : base(copyContext, BestmixFunctionPermission.QueryDefinitionFunction_CreatePublicItem)
    {
    }

    public override async Task OnInitialized()
    {
        // Replaces the base initialization: the form is built first, then the validator is given
        // this page, the list object cache and the permissions.
        FormContext = await CreateFormContext();
        Validator = new QueryDefinitionValidator(this, ApiClient.ListObjectCache, Permissions);
    }
}
