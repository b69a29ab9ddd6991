/*
 * Seven positional toggle views, ViewOne through ViewSeven, numbered zero to six.
 */
namespace Bestmix.Frontend.ViewModels.Enums;

public enum HasCompositionToggleView
{
    ViewOne,
    ViewTwo,
    ViewThree,
    ViewFour,
    ViewFive,
    ViewSix,
    ViewSeven
}
