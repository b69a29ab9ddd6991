/*
 * Replaces the standard create-new button of the spreadsheet definition overview with a dropdown.
 * The dropdown has one entry for each spreadsheet definition type that the current permissions
 * allow, and picking an entry creates a new definition of that type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common;

namespace Bestmix.Frontend.ViewModels.DomainObjectViewModels;

[UseViewFrom(typeof(OverviewViewModel<ListSpreadsheetDefinition>))]
public class SpreadsheetDefinitionOverviewViewModel : BestmixOverviewViewModel<ListSpreadsheetDefinition>
{
    protected override NorrorelMenuItem CreateNewButton()
    {
        return CreateCustomNewButton();
    }

    public NorrorelMenuButton CreateCustomNewButton()
    {
        // Only types returned for the current Permissions get an entry; an empty list leaves the
        // dropdown without children.
        List<BestmixSpreadsheetDefinitionType> spreadsheetSubTypes = BestmixSpreadsheetDefinitionType.GetAllByPermissions(Permissions);

        // The top button has no action of its own; its Dropdown type makes it a container for the
        // per-type entries added below.
        var commandCreateNew = CommandBuilder.Create((Action<object>?)null, canExecute: o => CanCreateNew);
        var buttonNew = new NorrorelMenuButton(NorrorelTranslateToken.Button_CreateNew, NorrorelImage.CreateNew, commandCreateNew, () => HasAccessCreate) {Type = NorrorelMenuButton.ButtonType.Dropdown};

        foreach (BestmixSpreadsheetDefinitionType subtype in spreadsheetSubTypes)
        {
            // Each command captures its own loop subtype, so every entry creates a definition of
            // the type it is labelled with.
            var command = CommandBuilder.CreateAsync(async o => await CreateNew(subtype), canExecute: o => CanCreateNew);
            buttonNew.Add(new NorrorelMenuButton(subtype.TranslateToken, null, command, () => HasAccessCreate));
        }

        return buttonNew;
    }
}
