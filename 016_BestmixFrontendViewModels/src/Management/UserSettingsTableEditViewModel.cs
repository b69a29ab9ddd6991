/*
 * Edit view model for UserSettingsTable that extends the base header form with one read-only
 * field.
 */
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.Management;

public class UserSettingsTableEditViewModel : EditViewModelBase<UserSettingsTable>
{
    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<UserSettingsTable> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);
        // The field shows the translated name of the entity's domain subtype; WithIsReadOnly keeps
        // it from being edited.
        formContext.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubType.TranslateToken.TokenTranslatedValue, DisplayWidth.Width300).WithIsReadOnly(true);
    }
}
