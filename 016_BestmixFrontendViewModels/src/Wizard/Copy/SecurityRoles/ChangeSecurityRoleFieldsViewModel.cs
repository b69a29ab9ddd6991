/*
 * Copy-wizard page for a security role that adds an editable memo field, wide and 300 pixels tall,
 * to the header fields built by the base.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.SecurityRoles;

[UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
internal class ChangeSecurityRoleFieldsViewModel : ChangeEntityFieldsViewModel<SecurityRole>
{
    public ChangeSecurityRoleFieldsViewModel(CopyContext<SecurityRole> copyContext)
        : base(copyContext)
    {
    }

    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<SecurityRole> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);
        // Unlike the type fields on the sibling pages, the memo is not marked read-only, so it can
        // be changed while copying.
        formContext.AddFieldText(BestmixToken.Field_Memo, x => x.Memo, Norrorel.Framework.Enums.DisplayWidth.Large).WithDisplayHeightInPixels(300);
    }
}
