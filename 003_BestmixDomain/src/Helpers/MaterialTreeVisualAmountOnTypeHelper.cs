/*
 * Chooses which visual amount to show for a material constraint type, matched by string equality
 * against the Name values of BestmixFormulaMaterialConstraintType. The main-node types (Absolute,
 * AbsoluteDM, AbsoluteRef, Amount, AmountDM, AmountRef and AmountExternalSum) read from
 * visualAmountsMain. The recipe and concentrate types read from compositionValue. A null type name
 * or composition value, or an unmatched name, yields null.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend.Nodes;

namespace Bestmix.Domain.Helpers
{
	public static class MaterialTreeVisualAmountOnTypeHelper
	{
		public static double? VisualAmountOnType(string constraintTypeName, CompositionValue compositionValue, VisualAmountsMainNodeData visualAmountsMain)
		{
			// Only the type name and composition are checked. visualAmountsMain must be non-null
			// for the main-node types, or reading it throws NullReferenceException.
			if (constraintTypeName == null || compositionValue == null)
			{
				return null;
			}
			if (constraintTypeName == BestmixFormulaMaterialConstraintType.Absolute.Name)
			{
				return visualAmountsMain.VisualAmountAbsoluteMain;
			}
			if (constraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteDM.Name)
			{
				return visualAmountsMain.VisualAmountAbsoluteDMMain;
			}
			if (constraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRef.Name)
			{
				return visualAmountsMain.VisualAmountAbsoluteRefMain;
			}
			// The recipe types read the FE amounts of the composition value, absolute or
			// percentage.
			if (constraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name)
			{
				return compositionValue.VisualAmountAbsoluteFE;
			}
			if (constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRecipe.Name)
			{
				return compositionValue.VisualAmountPercentageFE;
			}
			if (constraintTypeName == BestmixFormulaMaterialConstraintType.AmountDMRecipe.Name)
			{
				return compositionValue.VisualAmountPercentageDMFE;
			}
			if (constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name)
			{
				return compositionValue.VisualAmountPercentageRefFE;
			}
			// The external-sum type has only a percentage amount, taken from the main node.
			if (constraintTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name)
			{
				return visualAmountsMain.VisualAmountPercentageExternalSum;
			}
			if (constraintTypeName == BestmixFormulaMaterialConstraintType.Amount.Name)
			{
				return visualAmountsMain.VisualAmountPercentageMain;
			}
			if (constraintTypeName == BestmixFormulaMaterialConstraintType.AmountDM.Name)
			{
				return visualAmountsMain.VisualAmountPercentageDMMain;
			}
			if (constraintTypeName == BestmixFormulaMaterialConstraintType.AmountRef.Name)
			{
				return visualAmountsMain.VisualAmountPercentageRefMain;
			}
			// The concentrate types read the composition's concentrate amounts, absolute or
			// percentage.
			if (constraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteConcentrate.Name)
			{
				return compositionValue.VisualAmountAbsoluteConcentrate;
			}
			if (constraintTypeName == BestmixFormulaMaterialConstraintType.AmountConcentrate.Name)
			{
				return compositionValue.VisualAmountPercentageConcentrate;
			}
			return null;
		}
	}
}
