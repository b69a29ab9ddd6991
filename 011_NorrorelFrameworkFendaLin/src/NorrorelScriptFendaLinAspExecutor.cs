/*
 * Runs scripts on the engine object and turns its events into entries in the runtime's output log,
 * tagged with script name, nesting depth and stopwatch time. Runtime must be assigned before any
 * script runs, because the event handlers dereference it. Nested scripts push the caller's name on
 * a stack that OnMacroEnd pops. Static tracing settings, shared by all instances, send engine
 * trace text to a file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Helpers;
using Norrorel.Framework.Scripting.Interfaces;
using FendaLin.Basic;
using FendaLin.Basic.Classic;

namespace Norrorel.Framework.FendaLin;

[EditorBrowsable(EditorBrowsableState.Never)]
public partial class NorrorelScriptFendaLinAspExecutor : BasicNoUIObj, INorrorelFendaLinExecutor
{
    [DefaultValue(false)]
    public bool HasScriptError { get; set; }

    [DefaultValue(null)]
    public NorrorelScriptError? ScriptError { get; set; }

    public Exception? InnerException => base.Error?.InnerException;

    [DefaultValue(null)]
    public string? Name { get; set; }

    public static bool EnableTracing { get; set; }
    public static string? TraceFilePath { get; set; }

    /// <summary>
    /// The trace file is opened and closed for every line, so nothing holds it open between writes.
    /// </summary>
    protected override void OnDebugTrace(TextEventArgs e)
    {
        if (!string.IsNullOrWhiteSpace(TraceFilePath))
        {
            using var file = File.AppendText(TraceFilePath);
            file.WriteLine(e.Text);
        }
    }

    [DefaultValue(null)]
    public NorrorelScriptRuntime? Runtime
    {
        get => _runtime;
        set
        {
            // A null assignment is ignored and keeps the earlier runtime.
            if (value == null)
                return;
            _runtime = value;

            // ApplyRuntime also sets the runtime's ScriptExecutor to this executor.
            this.ApplyRuntime(_runtime);

            // Set script sandbox rules
            SandboxRules = new NorrorelScriptFendaLinAspSandboxRules(_runtime.SandboxRules);

            if (EnableTracing)
            {
                string code = "";
                // When tracing is on, the Text field of the engine's Browse query result is
                // appended to the trace file once the runtime is applied.
                using (Result r = Query("Browse"))
                {
                    code = r["Text"].ToString();
                }

                if (!string.IsNullOrWhiteSpace(TraceFilePath))
                {
                    using var file = File.AppendText(TraceFilePath);
                    file.WriteLine(code);
                }
            }
        }
    }

    protected override void OnErrorAlert(EventArgs e)
    {
        base.OnErrorAlert(e);
        Runtime!.AppendToOutputLog(Name, Error.Line, GetNestedLevel(), "ERROR : " + Error.Text + " ", _sw.ElapsedMilliseconds);
        HasScriptError = true;
        // A NorrorelException passes on its code and message token; other errors fall back to the
        // engine's description with no code.
        if (Error.InnerException is NorrorelException ae)
            ScriptError = new NorrorelScriptError(Name, Error.Line, ae.Code.Name, ae.MessageToken?.Token ?? ae.Message);
        else
            ScriptError = new NorrorelScriptError(Name, Error.Line, null, Error.Description);
    }

    protected override void OnBegin(EventArgs e)
    {
        // Start resumes the stopwatch without resetting it, so elapsed times keep growing across
        // runs on the same instance.
        _sw.Start();
        base.OnBegin(e);
        Runtime!.AppendToOutputLog(Name, null, GetNestedLevel(), $"=> BeginScript '{Name}'", _sw.ElapsedMilliseconds);
    }

    protected override void OnEnd(EventArgs e)
    {
        _sw.Stop();
        base.OnEnd(e);
        // Runs under 2 ms also log the raw tick count, since the millisecond figure is then only 0
        // or 1.
        Runtime!.AppendToOutputLog(Name, null, GetNestedLevel(), $"=> EndScript '{Name}' : total elapsed time = {_sw.ElapsedMilliseconds} ms" + (_sw.ElapsedMilliseconds < 2 ? $"  (ticks:{_sw.ElapsedTicks})" : ""), _sw.ElapsedMilliseconds);
    }

    protected override void OnPause(EventArgs e)
    {
        base.OnPause(e);
        Pause = false;
    }

    protected override void OnMacroEnd(MacroEventArgs e)
    {
        // Pops the name pushed by ExecuteNestedScript: after Execute(A) starts a nested B, Name is
        // B until B ends and then A again. An empty stack leaves Name unchanged.
        if (_macroNameStack.TryPop(out var name))
        {
            Name = name;
        }
        base.OnMacroEnd(e);
    }

    public List<NorrorelScriptLogLine> Execute(string name, string code)
    {
        // Clearing the stack puts the top-level script at nesting level 0, and the returned list
        // is a copy of the output log.
        _macroNameStack.Clear();
        Name = name;
        this.RunThisCode(name, ref code);
        return Runtime!.OutputLog.ToList();
    }

    public void ExecuteNestedScript(string name, string code)
    {
        // Name must already be set, normally by Execute, before a nested script starts.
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
            // Takes the text between the first # and the first ], so ...#42] gives 42. With no #
            // the start is 0, and with no ] the length is clamped to 0; both give 0. Non-numeric
            // text throws, and the catch returns -1.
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

    public void EnableTracingIfRequired()
    {
        // Tracing is switched on only when the static EnableTracing flag is set.
        if (EnableTracing)
            Trace((TraceConstants)255);
    }

    void INorrorelScriptExecutor.Initialize()
    {
        Initialize();
    }

    #endregion
}
