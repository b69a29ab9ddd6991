/*
 * Script wrapper over the IngredientPricelist reference list that registers with the runtime and
 * gives the editor the list's values as Get completions.
 */
using System.ComponentModel;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;

namespace Bestmix.Domain.Scripting.Common.RefLists
{
	/// <summary>
	/// IngredientPricelists reflist script class
	/// </summary>
	public class IngredientPricelists : NorrorelScriptRefList<IngredientPricelist>
	{
		#region INorrorelScriptObject Members

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
		{
			// Registers under the fixed type IngredientPricelists rather than GetType(), so a
			// derived instance would still be recorded under this class.
			runtime.AddScriptObjectType(typeof(IngredientPricelists), PopulateIntellisense);
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public static void PopulateIntellisense(NorrorelScriptRuntime runtime, INorrorelScriptEditor editor)
		{
			editor.AddMethodIntellisense(typeof (IngredientPricelists), "Get", runtime.GetIntellisenseValuesForRefList(typeof (IngredientPricelist)));
		}
		#endregion
	}
}
