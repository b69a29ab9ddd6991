/*
 * Defines what the extension methods and both executors rely on: running code, evaluating
 * expressions, and resetting and adding extensions, references and imports, on top of the general
 * script executor contract and disposal.
 */
using System;
using System.Reflection;
using Norrorel.Framework.Scripting.Interfaces;

namespace Norrorel.Framework.FendaLin;

public interface INorrorelFendaLinExecutor : INorrorelScriptExecutor, IDisposable
{
    void EnableTracingIfRequired();
    void RunThis(string code);
    bool RemoveExtensions(string? fileName);
    bool AddExtension(string prefix, object? extObj);
    bool AddExtensionObject(string name, object? extObj);
    bool AddSafeReference(Assembly assembly, string? imports = null);
    bool AddScriptableObjectModel(Type type);
    bool AddScriptableReference(Assembly assembly, string? imports = null);
    bool AddImports(string imports);
    string Evaluate(string expression);
}
