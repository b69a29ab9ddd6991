/*
 * Builds plus-image menu flyout buttons that open either a tabbed flyout over several searchable
 * selection view models or a flyout for choosing data from a grid context. Create hands its work
 * to CreateTabbedFlyout, supplying an Insert key gesture and the first view model's extra command.
 */
using System.Windows.Input;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;

namespace Bestmix.Frontend.ViewModels.Builders;

public static class NorrorelPlusButtonBuilder
{
    public static NorrorelMenuFlyoutButton Create(NorrorelTranslateToken tooltipText,
        params ISelectModelsFromSearchableFlyoutViewModel[] selectModelsFromSearchableFlyoutViewModels)
    {
        // At least one view model is required, because an empty array makes the [0] index throw
        // IndexOutOfRangeException. When several are passed, only the first one's ExtraCommand is
        // attached.
        return CreateTabbedFlyout(new(Key.Insert), tooltipText, selectModelsFromSearchableFlyoutViewModels,
            selectModelsFromSearchableFlyoutViewModels[0].ExtraCommand);
    }

    public static NorrorelMenuFlyoutButton CreateTabbedFlyout(KeyGesture keyGesture, NorrorelTranslateToken tooltipText,
        ISelectModelsFromSearchableFlyoutViewModel[] selectEntitiesFromFlyoutViewModels, ICommand? extraCommand = null)
    {
        return new(tooltipText, NorrorelImage.Plus)
        {
            FlyoutViewModel = new TabbedFlyoutViewModel(selectEntitiesFromFlyoutViewModels),
            KeyGesture = keyGesture,
            ExtraCommand = extraCommand
        };
    }

    /// <summary>
    /// The shortcut defaults to Insert, matching Create, and extraCommand defaults to null.
    /// </summary>
    public static NorrorelMenuFlyoutButton CreateGenericSelectFromGridFlyout(INorrorelGridContext ctx, NorrorelTranslateToken tooltipText,
        Key? shortcutKey = Key.Insert, ICommand? extraCommand = null)
    {
        // Passing null for shortcutKey builds the button without a key gesture.
        var kg = shortcutKey.HasValue ? new KeyGesture(shortcutKey.Value) : null;
        return new(tooltipText, NorrorelImage.Plus)
        {
            FlyoutViewModel = new SelectDataFromGridControlFlyoutViewModel(ctx),
            KeyGesture = kg,
            ExtraCommand = extraCommand
        };
    }
}
