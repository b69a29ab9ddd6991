/*
 * Runs scripts on the engine object and logs begin, end and error events to the runtime's output
 * log with script name, nesting depth and stopwatch time. The runtime must be assigned first,
 * since every handler dereferences it. A name stack lets nested scripts restore the caller's name
 * when they end. EnableTracingIfRequired does nothing here, so ApplyRuntime turns on no tracing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using FendaLin.Basic;
using FendaLin.Basic.Classic;

namespace Norrorel.Framework.FendaLin;

[EditorBrowsable(EditorBrowsableState.Never)]
public partial class NorrorelScriptFendaLinWpfExecutor : BasicNoUIObj, INorrorelFendaLinExecutor
{
    public bool HasScriptError { get; set; }

    public NorrorelScriptError? ScriptError { get; set; }


    public Exception? InnerException => base.Error?.InnerException;

    public string? Name { get; set; }

    public NorrorelScriptRuntime? Runtime
    {
        get => _runtime;
        set
        {
            // Null is ignored and the earlier runtime is kept. ApplyRuntime also sets the
            // runtime's ScriptExecutor to this executor before the sandbox rules are replaced.
            if (value == null)
                return;
            _runtime = value;

            this.ApplyRuntime(_runtime);

            // Set script sandbox rules
            SandboxRules = new NorrorelScriptFendaLinWpfSandboxRules(_runtime.SandboxRules);
        }
    }

    protected override void OnErrorAlert(EventArgs e)
    {
        base.OnErrorAlert(e);

        Runtime!.AppendToOutputLog(Name, Error.Line, GetNestedLevel(), "ERROR : " + Error.Text + " ", GetElapsedTime());

        HasScriptError = true;
        // A NorrorelException supplies its code name and its message token, or its message when
        // there is no token. Other errors use the engine's description and no code.
        if (Error.InnerException is NorrorelException ae)
            ScriptError = new NorrorelScriptError(Name, Error.Line, ae.Code.Name, ae.MessageToken?.Token ?? ae.Message);
        else
            ScriptError = new NorrorelScriptError(Name, Error.Line, null, Error.Description);
    }

    protected override void OnBegin(EventArgs e)
    {
        // Start does not reset the stopwatch, so elapsed time accumulates over runs of this
        // instance.
        _sw.Start();
        base.OnBegin(e);

        Runtime!.AppendToOutputLog(Name, null, GetNestedLevel(), $"=> BeginScript '{Name}'", GetElapsedTime());
    }

    protected override void OnEnd(EventArgs e)
    {
        _sw.Stop();
        base.OnEnd(e);

        Runtime!.AppendToOutputLog(Name, null, GetNestedLevel(), $"=> EndScript '{Name}' : total elapsed time = {_sw.ElapsedMilliseconds} ms" + (_sw.ElapsedMilliseconds < 2 ? $"  (ticks:{_sw.ElapsedTicks})" : ""), GetElapsedTime());
    }

    protected override void OnPause(EventArgs e)
    {
        base.OnPause(e);
        Pause = false;
    }

    protected override void OnMacroEnd(MacroEventArgs e)
    {
        // Restores the name pushed by ExecuteNestedScript when a nested script ends, and an empty
        // stack leaves Name unchanged.
        if (_macroNameStack.TryPop(out var name))
        {
            Name = name;
        }
        base.OnMacroEnd(e);
    }

    public List<NorrorelScriptLogLine> Execute(string name, string code)
    {
        // The stack is cleared so a top-level run starts at nesting level 0, and ToList returns a
        // copy of the log.
        _macroNameStack.Clear();
        Name = name;
        this.RunThisCode(name, ref code);
        return Runtime!.OutputLog.ToList();
    }

    public void ExecuteNestedScript(string name, string code)
    {
        _macroNameStack.Push(Name!);
        Name = name;
        this.RunThisCode(name, ref code);
    }

    public int GetNestedLevel()
    {
        return _macroNameStack?.Count ?? 0;
    }

    public int GetCurrentLine()
    {
        try
        {
            string callersLines = Evaluate("CallersLine(-1)");
            if (string.IsNullOrWhiteSpace(callersLines) || callersLines == "\"\"")
                return 0;
            // For text like ...#7] this yields 7. A missing # or ] gives an empty number and so 0,
            // and unparsable text returns -1 from the catch.
            int pos = callersLines.IndexOf("#") + 1;
            string num = callersLines.Substring(pos, Math.Max(callersLines.IndexOf("]") - pos, 0));
            return string.IsNullOrWhiteSpace(num) ? 0 : Convert.ToInt32(num);
        }
        catch
        {
            return -1;
        }
    }

    public long? GetElapsedTime()
    {
        return _sw.ElapsedMilliseconds;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
#pragma warning disable CS8625 // Cannot convert null literal to non-nullable reference type.
        _runtime = null;
#pragma warning restore CS8625 // Cannot convert null literal to non-nullable reference type.
    }

    #region INorrorelScriptExecutor Members

    public void EnableTracingIfRequired() { }

    void INorrorelScriptExecutor.Initialize()
    {
        Initialize();
    }

    #endregion
}
