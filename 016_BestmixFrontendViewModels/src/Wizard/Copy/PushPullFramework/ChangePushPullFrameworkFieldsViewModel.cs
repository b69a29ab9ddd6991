/*
 * Copy-wizard page for a push-pull framework that reuses the generic change-fields view and
 * extends the header form the base builds with one more field.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Form;
using DomainObjects = Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Frontend.Attributes;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.PushPullFramework;

[UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
internal class ChangePushPullFrameworkFieldsViewModel : ChangeEntityFieldsViewModel<DomainObjects.PushPullFramework>
{
    public ChangePushPullFrameworkFieldsViewModel(CopyContext<DomainObjects.PushPullFramework> copyContext)
        : base(copyContext)
    {
    }

    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<DomainObjects.PushPullFramework> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);
        // The base header fields are built first; the added type field shows DomainSubTypeName and
        // cannot be edited during the copy.
        formContext.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubTypeName, Norrorel.Framework.Enums.DisplayWidth.Medium).WithIsReadOnly();
    }
}
