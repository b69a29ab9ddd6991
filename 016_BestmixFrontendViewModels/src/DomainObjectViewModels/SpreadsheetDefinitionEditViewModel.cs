/*
 * Adds a read-only field to the base header form of a spreadsheet definition edit view, showing
 * the definition's subtype.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.DomainObjectViewModels;

public class SpreadsheetDefinitionEditViewModel : EditViewModelBase<SpreadsheetDefinition>
{
    public override async Task CustomizeHeaderFormContext(NorrorelFormContext<SpreadsheetDefinition> formContext)
    {
        await base.CustomizeHeaderFormContext(formContext);

        // Read-only and bound one way, so the subtype text is only displayed and never written
        // back to the entity.
        formContext.AddFieldText(NorrorelTranslateToken.Field_Type, x => x.DomainSubType.DisplayValue, DisplayWidth.NormalTextBox) .WithIsReadOnly(true) .WithIsOneWayBinding();
    }
}
