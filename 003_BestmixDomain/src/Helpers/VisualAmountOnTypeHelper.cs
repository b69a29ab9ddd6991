/*
 * Picks which displayed amount of a composition value goes with a material constraint type, chosen
 * by matching the constraint type's name against the names of the formula constraint type entries.
 * The single static method compares the name against each entry in turn and returns the matching
 * property of the supplied value. A null result can mean null input, a name with no match, or a
 * property that itself holds null.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Helpers;

public static class VisualAmountOnTypeHelper
{
    public static double? VisualAmountOnType(string constraintTypeName, CompositionValue compositionValue)
    {
        // Either argument being null yields null rather than an exception.
        if (compositionValue == null || constraintTypeName == null) return null;

        // String == compares ordinally and case-sensitively, so a name differing only in case
        // matches nothing; checks run top to bottom and the first match wins.
        if (constraintTypeName == NorrorelEnums.BestmixFormulaMaterialConstraintType.Absolute.Name) return compositionValue.VisualAmountAbsoluteMain;
        if (constraintTypeName == NorrorelEnums.BestmixFormulaMaterialConstraintType.AbsoluteDM.Name) return compositionValue.VisualAmountAbsoluteDMMain;
        if (constraintTypeName == NorrorelEnums.BestmixFormulaMaterialConstraintType.AbsoluteRef.Name) return compositionValue.VisualAmountAbsoluteRefMain;
        if (constraintTypeName == NorrorelEnums.BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name) return compositionValue.VisualAmountAbsoluteFE;
        // The Recipe entries read the FE properties without Main, while the plain Amount entries
        // below read the MainFE ones.
        if (constraintTypeName == NorrorelEnums.BestmixFormulaMaterialConstraintType.AmountRecipe.Name) return compositionValue.VisualAmountPercentageFE;
        if (constraintTypeName == NorrorelEnums.BestmixFormulaMaterialConstraintType.AmountDMRecipe.Name) return compositionValue.VisualAmountPercentageDMFE;
        if (constraintTypeName == NorrorelEnums.BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name) return compositionValue.VisualAmountPercentageRefFE;
        if (constraintTypeName == NorrorelEnums.BestmixFormulaMaterialConstraintType.AmountExternalSum.Name) return compositionValue.VisualAmountPercentageExternalSumFE;
        if (constraintTypeName == NorrorelEnums.BestmixFormulaMaterialConstraintType.Amount.Name) return compositionValue.VisualAmountPercentageMainFE;
        if (constraintTypeName == NorrorelEnums.BestmixFormulaMaterialConstraintType.AmountDM.Name) return compositionValue.VisualAmountPercentageDMMainFE;
        if (constraintTypeName == NorrorelEnums.BestmixFormulaMaterialConstraintType.AmountRef.Name) return compositionValue.VisualAmountPercentageRefMainFE;
        if (constraintTypeName == NorrorelEnums.BestmixFormulaMaterialConstraintType.AbsoluteConcentrate.Name) return compositionValue.VisualAmountAbsoluteConcentrate;
        if (constraintTypeName == NorrorelEnums.BestmixFormulaMaterialConstraintType.AmountConcentrate.Name) return compositionValue.VisualAmountPercentageConcentrate;

        // Any name not listed above falls through to null.
        return null;
    }
}
