/*
 * Lets scripts read parameter field lists and gives the editor completions made of parameter code
 * and field code pairs for Get.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using Norrorel.Framework.Scripting.Wrappers;

namespace Bestmix.Domain.Scripting.Common.RefLists
{
	/// <summary>
	/// ParameterFieldLists reflist script class
	/// </summary>
	public class ParameterFieldLists : NorrorelScriptRefListWithFieldListItems<Parameter>
	{
		#region INorrorelScriptObject Members

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
		{
			runtime.AddScriptObjectType(GetType(), PopulateIntellisense);
		}

		[EditorBrowsableAttribute(EditorBrowsableState.Never)]
		public static void PopulateIntellisense(NorrorelScriptRuntime runtime, INorrorelScriptEditor editor)
		{
			var list = (INorrorelScriptRefListWithFieldListItems)runtime.GetInstanceOfRefObject(typeof (Parameter));
			var result = new List<string>();
			// RefCodeToId maps each reference code to its id, and that id is the key into
			// IdAndCodeToValue, whose keys are the field codes.
			foreach (var refCode in list.RefCodeToId)
			{
				foreach (var fieldCode in list.IdAndCodeToValue[refCode.Value].Keys)
					result.Add($"\"{refCode.Key}\",\"{fieldCode}\"{editor.GetIntellisenseValueSeperator}");
			}

			// Each entry already ends with the separator, so joining with an empty string leaves
			// one after the last too; code P with fields A and B gives "P","A", separator,
			// "P","B", separator.
			editor.AddMethodIntellisense(typeof (ParameterFieldLists), "Get", string.Join(string.Empty, result));
		}
		#endregion
	}
}
