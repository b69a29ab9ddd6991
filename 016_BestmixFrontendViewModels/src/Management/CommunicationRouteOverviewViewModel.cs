/*
 * Builds the "create new" button for the communication route overview, shaped by which route
 * subtypes the current permissions allow. CreateNewButton hands off to CreateCustomNewButton. When
 * at most one subtype is allowed, that method returns a plain Ctrl+N button that creates a
 * Products route; otherwise it returns a split button with one child item per allowed subtype.
 */
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Management;

[UseViewFrom(typeof(OverviewViewModel<ListCommunicationRoute>))]
public class CommunicationRouteOverviewViewModel : BestmixOverviewViewModel<ListCommunicationRoute>
{
    protected override NorrorelMenuItem CreateNewButton()
    {
        return CreateCustomNewButton();
    }

    public NorrorelMenuButton CreateCustomNewButton()
    {
        var allowedSubtypes = BestmixCommunicationRouteType.GetAllByPermissions(Permissions);

        // A null, empty or single-item list takes this branch, so the split-button path below only
        // runs with two or more subtypes.
        if (allowedSubtypes.IsNullOrEmpty() || allowedSubtypes!.Count == 1)
        {
            var onlyRoute = CommandBuilder.CreateAsync(
                async _ => { await CreateNew(BestmixCommunicationRouteType.Products); },
                _ => CanCreateNew,
                Key.N,
                ModifierKeys.Control,
                useFocusCleanerDuringCommand: true);

            return new NorrorelMenuButton(
                NorrorelTranslateToken.Button_CreateNew,
                NorrorelImage.CreateNew,
                onlyRoute,
                () => HasAccessCreate);
        }

        // The split button's own command has no execute action and only reports CanCreateNew;
        // creation happens through the child items.
        var baseButton = CommandBuilder.Create(
            syncexecute: null,
            _ => CanCreateNew);

        var button = new NorrorelMenuButton(
            NorrorelTranslateToken.Button_CreateNew,
            NorrorelImage.CreateNew,
            baseButton,
            () => HasAccessCreate)
        {
            Type = NorrorelMenuButton.ButtonType.SplitButton
        };

        foreach (var subtype in allowedSubtypes)
        {
            // A foreach variable is fresh on each pass, so each lambda captures its own subtype.
            var routeCommand = CommandBuilder.CreateAsync(
                async _ => { await CreateNew(subtype); },
                _ => CanCreateNew);

            button.Add(new NorrorelMenuButton(
                subtype.TranslateToken,
                image: null,
                command: routeCommand,
                hasAccess: () => HasAccessCreate));
        }

        return button;
    }
}
