// Stand-in for the FendaLin Basic engine's BasicIdeCtl, the WPF script editor control. It is a plain
// text box holding the code (no IDE, toolbar or debugger); scripts run through the same stand-in
// runner as BasicNoUIObj. Windows build only.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FendaLin.Basic.Classic
{
    public class BasicIdeCtl : TextBox, IDisposable, IScriptHost
    {
        private readonly ScriptEngine _engine;
        private bool _attached;

        public BasicIdeCtl()
        {
            _engine = new ScriptEngine(this);
            AcceptsReturn = true;
            AcceptsTab = true;
            FontFamily = new FontFamily("Consolas");
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            TextChanged += (_, _) => OnCaptionChange(EventArgs.Empty);
        }

        public string Code
        {
            get => Text;
            set => Text = value;
        }

        public int SelStart
        {
            get => SelectionStart;
            set => SelectionStart = value;
        }

        public bool EditOnly { get; set; }
        public bool ToolbarVisible { get; set; }
        public bool FileMenuVisible { get; set; }
        public bool DesignModeVisible { get; set; }
        public bool MultiSheet { get; set; }
        public bool FileTools { get; set; }
        public bool StatusVisible { get; set; }

        /// <summary>The certificate secret the host presents to the engine.</summary>
        public Guid Secret { get; set; }

        /// <summary>Space-separated words a script may not use.</summary>
        public string BlockedKeywords
        {
            get => _engine.BlockedKeywords;
            set => _engine.BlockedKeywords = value;
        }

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

        private ManageConstants _manageConstant;

        /// <summary>Connects the control to the engine; later calls only change how constants are managed.</summary>
        public void AttachToWindow(ManageConstants manageConstant = ManageConstants.None)
        {
            _attached = true;
            _manageConstant = manageConstant;
        }

        /// <summary>Releases the engine connection; true when one was held.</summary>
        public bool Disconnect()
        {
            var wasAttached = _attached;
            _attached = false;
            return wasAttached;
        }

        /// <summary>Stops the editor's engine session; 0 when it closed normally.</summary>
        public int Shutdown()
        {
            _engine.Reset();
            Disconnect();
            return 0;
        }

        /// <summary>Checks the code in the editor; on failure Error holds the line and description.</summary>
        public bool SyntaxCheck() => _engine.SyntaxCheck(Code);

        public void RunThis(string code) => _engine.RunThis(code);

        public string Evaluate(string expression) => _engine.Evaluate(expression);

        public Result Query(string name, params object[] args) => _engine.Query(name, args);

        public bool AddExtension(string prefix, object extObj) => _engine.AddExtension(prefix, extObj);

        public bool RemoveExtensions(string fileName) => _engine.RemoveExtensions(fileName);

        public bool AddExtensionObject(string name, object extObj) => _engine.AddExtensionObject(name, extObj);

        public bool AddSafeReference(Assembly assembly, string imports = null) => _engine.AddReference(assembly, imports);

        public bool AddScriptableReference(Assembly assembly, string imports = null) => _engine.AddReference(assembly, imports);

        public bool AddScriptableObjectModel(Type type) => _engine.AddScriptableObjectModel(type);

        public bool AddImports(string imports) => _engine.AddImports(imports);

        protected virtual void OnCaptionChange(EventArgs e) { }
        protected virtual void OnBegin(EventArgs e) { }
        protected virtual void OnEnd(EventArgs e) { }
        protected virtual void OnPause(EventArgs e) { }
        protected virtual void OnErrorAlert(EventArgs e) { }
        protected virtual void OnMacroEnd(MacroEventArgs e) { }

        bool IScriptHost.Paused { get => Pause; set => Pause = value; }
        void IScriptHost.RaiseBegin() => OnBegin(EventArgs.Empty);
        void IScriptHost.RaiseEnd() => OnEnd(EventArgs.Empty);
        void IScriptHost.RaiseErrorAlert() => OnErrorAlert(EventArgs.Empty);
        void IScriptHost.RaisePause() => OnPause(EventArgs.Empty);
        void IScriptHost.RaiseMacroEnd() => OnMacroEnd(new MacroEventArgs());
        void IScriptHost.RaiseDebugTrace(string text) { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                Shutdown();
        }
    }
}
