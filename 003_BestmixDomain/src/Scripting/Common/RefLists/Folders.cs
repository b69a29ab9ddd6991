/*
 * Folder reference list as seen by scripts: it registers its type with the runtime and supplies
 * completion values for calls to Get.
 */
using System.ComponentModel;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;

namespace Bestmix.Domain.Scripting.Common.RefLists
{
	/// <summary>
	/// Folders reflist script class
	/// </summary>
	public class Folders : NorrorelScriptRefList<Folder>
	{
		#region INorrorelScriptObject Members

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
		{
			// Registration pairs this type with the static PopulateIntellisense callback, which
			// needs only the runtime and the editor, not this instance.
			runtime.AddScriptObjectType(GetType(), PopulateIntellisense);
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public static void PopulateIntellisense(NorrorelScriptRuntime runtime, INorrorelScriptEditor editor)
		{
			editor.AddMethodIntellisense(typeof (Folders), "Get", runtime.GetIntellisenseValuesForRefList(typeof (Folder)));
		}
		#endregion
	}
}
