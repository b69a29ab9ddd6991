/*
 * Declaration-status view of ingredient claims, created by IngredientClaims with itself as parent.
 */
using Bestmix.Domain.Scripting.Common.Blobs;
using Norrorel.Framework.Scripting.Wrappers;

namespace Bestmix.Domain.Scripting.IngredientEquation
{
	/// <summary>
	/// IngredientClaimDeclarationStatus. The Declaration Status of claims.
	/// </summary>
	public sealed class IngredientClaimDeclarationStatus : ClaimDeclarationStatusBase<ClaimStatus>
	{
		/// <summary>
		/// Only fixes the property name DeclarationStatus; all behaviour comes from the base.
		/// </summary>
		public IngredientClaimDeclarationStatus(IngredientClaims parent)
			: base(parent,"DeclarationStatus")
		{
		}
	}
}
