// Stand-in for the FendaLin Basic engine's BasicNoUIObj: a script host without a user interface. It
// hands scripts to the stand-in runner (ScriptEngine) and raises the engine's events through the
// virtual On* methods its subclasses override.
using System;
using System.Reflection;

namespace FendaLin.Basic.Classic
{
    public class BasicNoUIObj : IDisposable, IScriptHost
    {
        private readonly ScriptEngine _engine;

        public BasicNoUIObj()
        {
            _engine = new ScriptEngine(this);
        }

        /// <summary>The last script error, or null when the last run had none.</summary>
        public BasicError Error => _engine.Error;

        public bool Pause { get; set; }

        public bool Sandboxed
        {
            get => _engine.Sandboxed;
            set => _engine.Sandboxed = value;
        }

        public SandboxRules SandboxRules
        {
            get => _engine.SandboxRules;
            set => _engine.SandboxRules = value;
        }

        /// <summary>Drops the extensions, references, imports and the last error.</summary>
        public void Initialize() => _engine.Reset();

        public void RunThis(string code) => _engine.RunThis(code);

        public string Evaluate(string expression) => _engine.Evaluate(expression);

        public Result Query(string name, params object[] args) => _engine.Query(name, args);

        public void Trace(TraceConstants trace) => _engine.Tracing = trace != TraceConstants.None;

        public bool AddExtension(string prefix, object extObj) => _engine.AddExtension(prefix, extObj);

        public bool RemoveExtensions(string fileName) => _engine.RemoveExtensions(fileName);

        public bool AddExtensionObject(string name, object extObj) => _engine.AddExtensionObject(name, extObj);

        public bool AddSafeReference(Assembly assembly, string imports = null) => _engine.AddReference(assembly, imports);

        public bool AddScriptableReference(Assembly assembly, string imports = null) => _engine.AddReference(assembly, imports);

        public bool AddScriptableObjectModel(Type type) => _engine.AddScriptableObjectModel(type);

        public bool AddImports(string imports) => _engine.AddImports(imports);

        protected virtual void OnBegin(EventArgs e) { }
        protected virtual void OnEnd(EventArgs e) { }
        protected virtual void OnPause(EventArgs e) { }
        protected virtual void OnErrorAlert(EventArgs e) { }
        protected virtual void OnMacroEnd(MacroEventArgs e) { }
        protected virtual void OnDebugTrace(TextEventArgs e) { }

        bool IScriptHost.Paused { get => Pause; set => Pause = value; }
        void IScriptHost.RaiseBegin() => OnBegin(EventArgs.Empty);
        void IScriptHost.RaiseEnd() => OnEnd(EventArgs.Empty);
        void IScriptHost.RaiseErrorAlert() => OnErrorAlert(EventArgs.Empty);
        void IScriptHost.RaisePause() => OnPause(EventArgs.Empty);
        void IScriptHost.RaiseMacroEnd() => OnMacroEnd(new MacroEventArgs());
        void IScriptHost.RaiseDebugTrace(string text) => OnDebugTrace(new TextEventArgs(text));

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                _engine.Reset();
        }
    }
}
