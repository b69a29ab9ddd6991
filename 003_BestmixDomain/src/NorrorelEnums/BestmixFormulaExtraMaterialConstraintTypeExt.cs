/*
 * Extension predicates sort extra-material constraint types into groups by comparing a value with
 * == against the type's static members, so callers can branch on a constraint type without listing
 * its members themselves.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.Helpers;

namespace Bestmix.Domain.NorrorelEnums
{
	public static class BestmixFormulaExtraMaterialConstraintTypeExt
	{
		public static bool IsAbsoluteConstraint(this BestmixFormulaExtraMaterialConstraintType constraintType)
		{
			return constraintType == BestmixFormulaExtraMaterialConstraintType.Absolute ||
			       constraintType == BestmixFormulaExtraMaterialConstraintType.AbsoluteDM ||
			       constraintType == BestmixFormulaExtraMaterialConstraintType.AbsoluteRef;
		}

		/// <summary>
		/// Like IsAbsoluteConstraint but leaves out AbsoluteRef, so a weight constraint on the
		/// reference value returns false here.
		/// </summary>
		public static bool IsAbsOrDmConstraint(this BestmixFormulaExtraMaterialConstraintType constraintType)
		{
			return constraintType == BestmixFormulaExtraMaterialConstraintType.Absolute ||
			       constraintType == BestmixFormulaExtraMaterialConstraintType.AbsoluteDM;
		}

		/// <summary>
		/// Gives the same answer as IsAbsoluteConstraint, so Absolute, AbsoluteDM and AbsoluteRef
		/// all count as main constraints.
		/// </summary>
		public static bool IsMainConstraint(this BestmixFormulaExtraMaterialConstraintType constraintType)
		{
			return constraintType.IsAbsoluteConstraint();
		}
	}
}
