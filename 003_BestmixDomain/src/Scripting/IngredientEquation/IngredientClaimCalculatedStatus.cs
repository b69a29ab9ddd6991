/*
 * Calculated-status view of ingredient claims, created by IngredientClaims with itself as parent.
 */
using Bestmix.Domain.Scripting.Common.Blobs;
using Norrorel.Framework.Scripting.Wrappers;

namespace Bestmix.Domain.Scripting.IngredientEquation
{
	/// <summary>
	/// IngredientClaimCalculatedStatus. The Calculated Status of claims.
	/// </summary>
	public sealed class IngredientClaimCalculatedStatus : ClaimCalculatedStatusBase<ClaimStatus>
	{
		/// <summary>
		/// Only fixes the property name CalculatedStatus; all behaviour comes from the base.
		/// </summary>
		public IngredientClaimCalculatedStatus(IngredientClaims parent)
			: base(parent, "CalculatedStatus")
		{
		}
	}
}
