/*
 * Carries the composition row a recipe copy started from to handlers that take an
 * IAfterEntityCopiedArg.
 */
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Interfaces;

namespace Bestmix.Frontend.ViewModels.Dtos.Copy;

public class AfterRecipeCopiedArg : IAfterEntityCopiedArg
{
    public AfterRecipeCopiedArg(CompositionRow originalCompositionRow)
    {
        OriginalCompositionRow = originalCompositionRow;
    }

    public CompositionRow OriginalCompositionRow { get; set; }
}
