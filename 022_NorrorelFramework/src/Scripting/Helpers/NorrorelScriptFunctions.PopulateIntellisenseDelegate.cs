/*
 * Callback that is given a script runtime and an editor, and fills in intellisense entries.
 */
namespace Norrorel.Framework.Scripting.Helpers;
public delegate void PopulateIntellisenseDelegate(NorrorelScriptRuntime runtime, Interfaces.INorrorelScriptEditor editor);
