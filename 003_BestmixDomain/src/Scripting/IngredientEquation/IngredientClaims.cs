/*
 * Ingredient version of the shared claims base: it supplies both ingredient status objects through
 * factory overrides and registers with the runtime along with completions for those two status
 * types.
 */
using System.ComponentModel;
using Bestmix.Domain.Scripting.Common.Blobs;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;

namespace Bestmix.Domain.Scripting.IngredientEquation
{
	/// <summary>
	/// IngredientClaims script class
	/// </summary>
	public sealed class IngredientClaims : ClaimsBase<ClaimStatus>
	{
		/// <summary>
		/// The base calls these factories for its status objects; each one gets this collection as
		/// its parent.
		/// </summary>
		protected override ClaimCalculatedStatusBase<ClaimStatus> CreateCalculatedStatus()
		{
			 return new IngredientClaimCalculatedStatus(this);
		}

		protected override ClaimDeclarationStatusBase<ClaimStatus> CreateDeclarationStatus()
		{
			 return new IngredientClaimDeclarationStatus(this);
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public static new void RegisterScriptObjectClass(NorrorelScriptRuntime runtime)
		{
			ClaimsBase<ClaimStatus>.RegisterScriptObjectClass<IngredientClaims>(runtime, PopulateIntellisense);
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public static new void PopulateIntellisense(NorrorelScriptRuntime runtime, INorrorelScriptEditor editor)
		{
			// The listed types match the factories above, so adding a status type means changing
			// both places.
			PopulateIntellisenseCore(runtime, editor, new[] { typeof(IngredientClaimCalculatedStatus), typeof(IngredientClaimDeclarationStatus) });
		}
	}
}
