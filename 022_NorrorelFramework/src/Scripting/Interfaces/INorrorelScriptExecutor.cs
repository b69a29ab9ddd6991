/*
 * Runs named scripts and returns log lines; it also supports nested scripts, reports the current
 * line, nesting level and elapsed time, and holds a pause flag and error state. It is IDisposable,
 * so its owner disposes it.
 */
using Norrorel.Framework.Scripting.Helpers;
using System;
using System.Collections.Generic;

namespace Norrorel.Framework.Scripting.Interfaces
{
    public interface INorrorelScriptExecutor: IDisposable
    {
        void Initialize();
        NorrorelScriptRuntime Runtime { get; set; }
        List<NorrorelScriptLogLine> Execute(string scriptname, string code);
        void ExecuteNestedScript(string scriptname, string code);
        int GetNestedLevel();
        int GetCurrentLine();
        bool HasScriptError { get; set; }
        NorrorelScriptError ScriptError { get; set; }
        Exception InnerException { get; }

        bool Pause { get; set; }

        /// <summary>
        /// The elapsed time is nullable, so callers must handle the case of no value.
        /// </summary>
        long? GetElapsedTime();
        string Name { get; }
    }
}
