/*
 * Internal visibility switches for four info messages, plus a read-only MessagePanelIsVisible flag
 * for the enclosing panel.
 */
namespace Bestmix.Frontend.ViewModels.Interfaces;

internal interface IHasInfoMessage
{
    bool InfoMessageCompositionConstraintsIsVisible { get; set; }

    bool InfoMessageNutrientConstraintsIsVisible { get; set; }

    bool InfoMessageDeclarationSettingsIsVisible { get; set; }

    bool InfoMessageListOfIngredientSettingsIsVisible { get; set; }

    bool MessagePanelIsVisible { get; }
}
