/*
 * Copy-wizard page for a status that adds a read-only field to the base header form showing the
 * display value of the status's domain subtype.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Frontend.Attributes;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy.Statuses;

[UseViewFrom(typeof(ChangeEntityFieldsViewModel<>))]
internal class ChangeStatusFieldsViewModel : ChangeEntityFieldsViewModel<Status>
{
    public ChangeStatusFieldsViewModel(CopyContext<Status> copyContext)
        : base(copyContext)
    {
    }

    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<Status> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);
        // The field is both read-only and one-way bound, so the nested DisplayValue path is only
        // read and never written back to the entity.
        formContext.AddFieldText(NorrorelTranslateToken.Field_Type, s => s.DomainSubType.DisplayValue, Norrorel.Framework.Enums.DisplayWidth.Medium).WithIsReadOnly().WithIsOneWayBinding();
    }
}
