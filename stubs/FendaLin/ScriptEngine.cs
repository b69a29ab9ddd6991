// Stand-in for the FendaLin Basic engine's script runner. It is not a Basic interpreter: it accepts a
// script, raises the engine's events, and runs the statements that call into the objects the host
// exposed (Obj.Member(args), Obj.Member args, Obj.Member = value, Obj.Member(key) = value, Call ...), with literal or
// object-member arguments. Anything else, a blocked keyword or a member the sandbox refuses is
// reported as a script error with its line, the way the engine reports errors to its host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace FendaLin.Basic
{
    /// <summary>What the runner needs from the object that hosts it (BasicNoUIObj, BasicIdeCtl).</summary>
    internal interface IScriptHost
    {
        bool Paused { get; set; }
        void RaiseBegin();
        void RaiseEnd();
        void RaiseErrorAlert();
        void RaisePause();
        void RaiseMacroEnd();
        void RaiseDebugTrace(string text);
    }

    internal sealed class ScriptEngine
    {
        private static readonly Regex PathStart = new(@"^[A-Za-z_]\w*(\s*\.\s*[A-Za-z_]\w*)*", RegexOptions.CultureInvariant);
        private static readonly Regex Word = new(@"[A-Za-z_]\w*(\.[A-Za-z_]\w*)*", RegexOptions.CultureInvariant);
        private static readonly Regex StringLiteral = new("\"([^\"]|\"\")*\"", RegexOptions.CultureInvariant);

        private readonly IScriptHost _host;
        private readonly Dictionary<string, object> _objects = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, bool> _features = new(StringComparer.OrdinalIgnoreCase);
        private readonly List<Assembly> _references = new();
        private readonly List<string> _imports = new();
        private readonly List<Type> _objectModels = new();
        private readonly Dictionary<string, string> _autoInfo = new(StringComparer.OrdinalIgnoreCase);
        private readonly Stack<int[]> _lines = new();
        private bool _stopped;

        public ScriptEngine(IScriptHost host)
        {
            _host = host;
        }

        public BasicError Error { get; private set; }
        public bool Sandboxed { get; set; }
        public SandboxRules SandboxRules { get; set; }
        public string BlockedKeywords { get; set; }
        public bool Tracing { get; set; }

        public void Reset()
        {
            _objects.Clear();
            _features.Clear();
            _references.Clear();
            _imports.Clear();
            _objectModels.Clear();
            Error = null;
        }

        #region Set-up

        public bool AddExtension(string prefix, object extObj)
        {
            if (string.IsNullOrWhiteSpace(prefix))
                return false;
            if (prefix.StartsWith("$Feature ", StringComparison.OrdinalIgnoreCase))
            {
                // "$Feature Name On|Off"
                var toks = prefix.Substring(9).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (toks.Length != 2 || !(toks[1].Equals("On", StringComparison.OrdinalIgnoreCase) || toks[1].Equals("Off", StringComparison.OrdinalIgnoreCase)))
                    return false;
                _features[toks[0]] = toks[1].Equals("On", StringComparison.OrdinalIgnoreCase);
                return true;
            }
            return AddExtensionObject(prefix, extObj);
        }

        public bool RemoveExtensions(string fileName)
        {
            if (fileName == null)
            {
                _objects.Clear();
                _features.Clear();
                return true;
            }
            return _objects.Remove(fileName);
        }

        public bool AddExtensionObject(string name, object extObj)
        {
            if (string.IsNullOrWhiteSpace(name) || extObj == null)
                return false;
            _objects[name] = extObj;
            return true;
        }

        public bool AddReference(Assembly assembly, string imports)
        {
            if (assembly == null)
                return false;
            if (!_references.Contains(assembly))
                _references.Add(assembly);
            return imports == null || AddImports(imports);
        }

        public bool AddScriptableObjectModel(Type type)
        {
            if (type == null)
                return false;
            if (!_objectModels.Contains(type))
                _objectModels.Add(type);
            return true;
        }

        public bool AddImports(string imports)
        {
            if (string.IsNullOrWhiteSpace(imports))
                return false;
            foreach (var ns in imports.Split(new[] { ' ', ',', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!_imports.Contains(ns))
                    _imports.Add(ns);
            }
            return true;
        }

        public Result Query(string name, object[] args)
        {
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            switch (name)
            {
                case "Browse":
                    var text = new StringBuilder();
                    foreach (var feature in _features)
                        text.AppendLine("$Feature " + feature.Key + (feature.Value ? " On" : " Off"));
                    foreach (var reference in _references)
                        text.AppendLine("'#Reference " + reference.FullName);
                    foreach (var ns in _imports)
                        text.AppendLine("Imports " + ns);
                    foreach (var type in _objectModels)
                        text.AppendLine("' object model " + type.FullName);
                    foreach (var obj in _objects)
                        text.AppendLine("' extension " + obj.Key + " As " + obj.Value.GetType().FullName);
                    values["Text"] = text.ToString();
                    break;
                case "CustomAutoInfo":
                    if (args.Length != 2 || args[0] == null)
                        throw new ArgumentException("CustomAutoInfo takes a key and a value list.");
                    _autoInfo[args[0].ToString()] = args[1]?.ToString();
                    values["Key"] = args[0].ToString();
                    values["Text"] = args[1]?.ToString();
                    break;
                default:
                    throw new NotSupportedException("Query '" + name + "' is not known to the engine.");
            }
            return new Result(values);
        }

        #endregion

        #region Running

        public void RunThis(string code)
        {
            bool outer = _lines.Count == 0;
            if (outer)
            {
                Error = null;
                _stopped = false;
                _host.RaiseBegin();
            }

            var line = new int[1];
            _lines.Push(line);
            try
            {
                var lines = (code ?? "").Replace("\r\n", "\n").Split('\n');
                for (int i = 0; i < lines.Length && !_stopped; i++)
                {
                    line[0] = i + 1;
                    var statement = StripComment(lines[i]).Trim();
                    if (statement.Length == 0)
                        continue;
                    if (Tracing)
                        _host.RaiseDebugTrace(CallersLine(0) + " " + statement);
                    Execute(statement);
                }
            }
            catch (ScriptFault fault)
            {
                Fail(line[0], fault.Message, fault.InnerException);
            }
            finally
            {
                _lines.Pop();
            }

            if (!_stopped)
                _host.RaiseMacroEnd();
            if (outer)
                _host.RaiseEnd();
        }

        /// <summary>Checks every statement's form and the blocked keywords without running anything.</summary>
        public bool SyntaxCheck(string code)
        {
            Error = null;
            var lines = (code ?? "").Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                var statement = StripComment(lines[i]).Trim();
                if (statement.Length == 0)
                    continue;
                try
                {
                    CheckBlocked(statement);
                    if (!IsFrame(statement) && !IsWord(statement, "Stop"))
                        ParseStatement(statement);
                }
                catch (ScriptFault fault)
                {
                    Error = new BasicError(i + 1, "#" + (i + 1) + " " + fault.Message, fault.Message, fault.InnerException);
                    return false;
                }
            }
            return true;
        }

        public string Evaluate(string expression)
        {
            object value;
            try
            {
                value = Eval(expression);
            }
            catch (ScriptFault fault)
            {
                throw new InvalidOperationException(fault.Message, fault.InnerException);
            }
            return Format(value);
        }

        private void Fail(int line, string description, Exception inner)
        {
            Error = new BasicError(line, CallersLine(0) + " " + description, description, inner);
            _stopped = true;
            _host.RaiseErrorAlert();
        }

        private void Execute(string statement)
        {
            CheckBlocked(statement);
            if (IsFrame(statement))
                return;
            if (IsWord(statement, "Stop"))
            {
                _host.Paused = true;
                _host.RaisePause();
                // The host may clear Pause in its handler to keep the script running.
                if (_host.Paused)
                    _stopped = true;
                return;
            }

            var (target, value) = ParseStatement(statement);
            if (value == null)
            {
                Eval(target);
                return;
            }

            // Obj.Member = value
            var path = SplitPath(target);
            object obj = EvalPath(path.Take(path.Count - 1).ToList());
            var member = path[^1];
            if (member.Args != null)
            {
                // Obj.Member("key") = value: an item of the member's default indexer.
                try
                {
                    Index(Invoke(obj, member.Name, Array.Empty<object>()), member.Args.Select(Eval).ToArray(), Eval(value), true);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    throw new ScriptFault(e.InnerException.Message, e.InnerException);
                }
                return;
            }
            var type = obj.GetType();
            var property = type.GetProperty(member.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            MemberInfo info = (MemberInfo)property ?? type.GetField(member.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (info == null || property is { CanWrite: false })
                throw new ScriptFault("'" + member.Name + "' cannot be assigned on " + type.Name + ".");
            CheckSandbox(type, info);
            var memberType = property?.PropertyType ?? ((FieldInfo)info).FieldType;
            if (!TryConvert(Eval(value), memberType, out var converted))
                throw new ScriptFault("Type mismatch assigning '" + member.Name + "'.");
            try
            {
                if (property != null)
                    property.SetValue(obj, converted);
                else
                    ((FieldInfo)info).SetValue(obj, converted);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw new ScriptFault(e.InnerException.Message, e.InnerException);
            }
        }

        /// <summary>
        /// Splits a statement into the member path it calls and, for an assignment, the value
        /// expression. "Obj.Member a, b" is read as "Obj.Member(a, b)".
        /// </summary>
        private static (string Target, string Value) ParseStatement(string statement)
        {
            if (statement.StartsWith("Call ", StringComparison.OrdinalIgnoreCase))
                statement = statement.Substring(5).Trim();

            var start = PathStart.Match(statement);
            if (!start.Success || !start.Value.Contains('.'))
                throw new ScriptFault("Statement is not supported by this engine: " + statement);

            var rest = statement.Substring(start.Length);
            var eq = IndexOfTopLevel(rest, '=');
            if (eq >= 0)
            {
                var target = statement.Substring(0, start.Length + eq).Trim();
                SplitPath(target);
                return (target, rest.Substring(eq + 1).Trim());
            }
            if (rest.Length > 0 && char.IsWhiteSpace(rest[0]) && !rest.TrimStart().StartsWith("("))
                statement = start.Value + "(" + rest.Trim() + ")";
            SplitPath(statement);
            return (statement, null);
        }

        private object Eval(string expression)
        {
            var text = expression?.Trim() ?? "";
            if (text.Length == 0)
                throw new ScriptFault("Expression expected.");
            if (text[0] == '"')
            {
                var literal = StringLiteral.Match(text);
                if (literal.Success && literal.Length == text.Length)
                    return text.Substring(1, text.Length - 2).Replace("\"\"", "\"");
                throw new ScriptFault("Unterminated string: " + text);
            }
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i))
                return i;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
                return d;
            if (text.Equals("True", StringComparison.OrdinalIgnoreCase))
                return true;
            if (text.Equals("False", StringComparison.OrdinalIgnoreCase))
                return false;
            if (text.Equals("Nothing", StringComparison.OrdinalIgnoreCase))
                return null;

            var path = SplitPath(text);
            if (path.Count == 1 && path[0].Name.Equals("CallersLine", StringComparison.OrdinalIgnoreCase) && path[0].Args != null)
            {
                var depth = path[0].Args.Count == 1 ? Convert.ToInt32(Eval(path[0].Args[0]), CultureInfo.InvariantCulture) : -1;
                return CallersLine(depth);
            }
            return EvalPath(path);
        }

        private object EvalPath(List<Segment> path)
        {
            if (!_objects.TryGetValue(path[0].Name, out var obj))
                throw new ScriptFault("'" + path[0].Name + "' is not defined.");
            if (path[0].Args != null)
                throw new ScriptFault("'" + path[0].Name + "' is not a function.");
            for (int i = 1; i < path.Count; i++)
            {
                if (obj == null)
                    throw new ScriptFault("Object variable not set ('" + path[i - 1].Name + "').");
                var args = (path[i].Args ?? new List<string>()).Select(Eval).ToArray();
                obj = Invoke(obj, path[i].Name, args);
            }
            return obj;
        }

        private object Invoke(object obj, string name, object[] args)
        {
            var type = obj.GetType();
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
            try
            {
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                             .Where(m => m.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && !m.IsGenericMethodDefinition))
                {
                    var parameters = method.GetParameters();
                    if (parameters.Length != args.Length)
                        continue;
                    var converted = new object[args.Length];
                    bool fits = true;
                    for (int i = 0; i < args.Length && fits; i++)
                        fits = TryConvert(args[i], parameters[i].ParameterType, out converted[i]);
                    if (!fits)
                        continue;
                    CheckSandbox(type, method);
                    return method.Invoke(obj, converted);
                }

                if (args.Length == 0)
                {
                    var property = type.GetProperty(name, flags);
                    if (property != null && property.GetIndexParameters().Length == 0 && property.CanRead)
                    {
                        CheckSandbox(type, property);
                        return property.GetValue(obj);
                    }
                    var field = type.GetField(name, flags);
                    if (field != null)
                    {
                        CheckSandbox(type, field);
                        return field.GetValue(obj);
                    }
                }
                else if (type.GetProperty(name, flags) != null || type.GetField(name, flags) != null)
                {
                    // Obj.Member("key"): an item of the member's default indexer.
                    return Index(Invoke(obj, name, Array.Empty<object>()), args, null, false);
                }
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw new ScriptFault(e.InnerException.Message, e.InnerException);
            }
            throw new ScriptFault("'" + name + "' is not a member of " + type.Name + " taking " + args.Length + " argument(s).");
        }

        /// <summary>Reads, or with assign writes, the item of obj's default indexer at args.</summary>
        private object Index(object obj, object[] args, object value, bool assign)
        {
            if (obj == null)
                throw new ScriptFault("Object variable not set.");
            var type = obj.GetType();
            foreach (var indexer in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                         .Where(p => p.GetIndexParameters().Length == args.Length && (assign ? p.CanWrite : p.CanRead)))
            {
                var parameters = indexer.GetIndexParameters();
                var converted = new object[args.Length];
                bool fits = true;
                for (int i = 0; i < args.Length && fits; i++)
                    fits = TryConvert(args[i], parameters[i].ParameterType, out converted[i]);
                if (!fits)
                    continue;
                CheckSandbox(type, indexer);
                if (!assign)
                    return indexer.GetValue(obj, converted);
                if (!TryConvert(value, indexer.PropertyType, out var item))
                    throw new ScriptFault("Type mismatch assigning an item of " + type.Name + ".");
                indexer.SetValue(obj, item, converted);
                return null;
            }
            throw new ScriptFault(type.Name + " has no default member taking " + args.Length + " argument(s).");
        }

        private void CheckSandbox(Type type, MemberInfo member)
        {
            if (!Sandboxed)
                return;
            var rules = SandboxRules ?? new SandboxRules();
            if (!rules.AllowType(type))
                throw new ScriptFault("Type '" + type.FullName + "' is not allowed in the sandbox.");
            if (!rules.AllowMember(type, member))
                throw new ScriptFault("'" + type.Name + "." + member.Name + "' is not allowed in the sandbox.");
        }

        private void CheckBlocked(string statement)
        {
            if (string.IsNullOrWhiteSpace(BlockedKeywords))
                return;
            var blocked = new HashSet<string>(BlockedKeywords.Split(' ', StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);
            // Only the first name of a dotted word is a keyword; member names after a dot are not.
            foreach (Match word in Word.Matches(StringLiteral.Replace(statement, "\"\"")))
            {
                var first = word.Value.Split('.')[0];
                if (blocked.Contains(word.Value) || blocked.Contains(first))
                    throw new ScriptFault("'" + (blocked.Contains(word.Value) ? word.Value : first) + "' is not allowed.");
            }
        }

        private string CallersLine(int depth)
        {
            if (_lines.Count == 0)
                return "";
            // -1 or 0 is the running script; 1 its caller, and so on.
            var index = Math.Min(Math.Max(depth, 0), _lines.Count - 1);
            var level = _lines.Count - index;
            return "[Macro" + level + "#" + _lines.ElementAt(index)[0] + "]";
        }

        #endregion

        #region Text helpers

        private sealed record Segment(string Name, List<string> Args);

        private static bool IsFrame(string statement)
        {
            return Regex.IsMatch(statement, @"^(Sub\s+Main\s*(\(\s*\))?|End\s+Sub|Option\s+\w+(\s+\w+)?)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        private static bool IsWord(string statement, string word)
        {
            return statement.Equals(word, StringComparison.OrdinalIgnoreCase);
        }

        private static string StripComment(string line)
        {
            bool inString = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '"')
                    inString = !inString;
                else if (line[i] == '\'' && !inString)
                    return line.Substring(0, i);
            }
            return line;
        }

        /// <summary>Index of the first c outside strings and parentheses, or -1.</summary>
        private static int IndexOfTopLevel(string text, char c)
        {
            int depth = 0;
            bool inString = false;
            for (int i = 0; i < text.Length; i++)
            {
                var ch = text[i];
                if (ch == '"')
                    inString = !inString;
                else if (inString)
                    continue;
                else if (ch == c && depth == 0)
                    return i;
                else if (ch == '(')
                    depth++;
                else if (ch == ')')
                    depth--;
            }
            return -1;
        }

        private static List<string> SplitArgs(string text)
        {
            var args = new List<string>();
            if (text.Trim().Length == 0)
                return args;
            while (true)
            {
                var comma = IndexOfTopLevel(text, ',');
                if (comma < 0)
                {
                    args.Add(text.Trim());
                    return args;
                }
                args.Add(text.Substring(0, comma).Trim());
                text = text.Substring(comma + 1);
            }
        }

        /// <summary>Reads "a.b(x, y).c" into its names and argument texts.</summary>
        private static List<Segment> SplitPath(string text)
        {
            var segments = new List<Segment>();
            int pos = 0;
            while (true)
            {
                while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
                int start = pos;
                while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_')) pos++;
                if (pos == start || char.IsDigit(text[start]))
                    throw new ScriptFault("Name expected: " + text);
                var name = text.Substring(start, pos - start);
                List<string> args = null;
                while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
                if (pos < text.Length && text[pos] == '(')
                {
                    var close = IndexOfTopLevel(text.Substring(pos + 1), ')');
                    if (close < 0)
                        throw new ScriptFault("')' expected: " + text);
                    args = SplitArgs(text.Substring(pos + 1, close));
                    pos += close + 2;
                    while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
                }
                segments.Add(new Segment(name, args));
                if (pos == text.Length)
                    return segments;
                if (text[pos] != '.')
                    throw new ScriptFault("Statement is not supported by this engine: " + text);
                pos++;
            }
        }

        private static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null)
                return !type.IsValueType || target != type;
            if (type.IsInstanceOfType(value))
            {
                result = value;
                return true;
            }
            try
            {
                if (target.IsEnum)
                {
                    result = value is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, value);
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                {
                    result = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException or ArgumentException)
            {
            }
            return false;
        }

        private static string Format(object value)
        {
            return value switch
            {
                null => "Nothing",
                string s => "\"" + s.Replace("\"", "\"\"") + "\"",
                bool b => b ? "True" : "False",
                IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
                _ => value.ToString()
            };
        }

        #endregion

        private sealed class ScriptFault : Exception
        {
            public ScriptFault(string message, Exception inner = null) : base(message, inner)
            {
            }
        }
    }
}
