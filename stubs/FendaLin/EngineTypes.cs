// Stand-in for the small FendaLin Basic engine types 011_NorrorelFrameworkFendaLin names: the error
// record, query results, event arguments and the trace/attach constants.
using System;
using System.Collections.Generic;

namespace FendaLin.Basic
{
    /// <summary>The last script error: line, full text, description and the .NET exception behind it.</summary>
    public class BasicError
    {
        public BasicError(int line, string text, string description, Exception innerException)
        {
            Line = line;
            Text = text;
            Description = description;
            InnerException = innerException;
        }

        public int Line { get; }
        public string Text { get; }
        public string Description { get; }
        public Exception InnerException { get; }
    }

    /// <summary>Named values answered by a Query.</summary>
    public class Result : IDisposable
    {
        private readonly Dictionary<string, object> _values;

        internal Result(Dictionary<string, object> values)
        {
            _values = values;
        }

        public object this[string name] => _values.TryGetValue(name, out var value) ? value : null;

        public void Dispose()
        {
            _values.Clear();
        }
    }

    public class MacroEventArgs : EventArgs
    {
    }

    public class TextEventArgs : EventArgs
    {
        public TextEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    [Flags]
    public enum TraceConstants
    {
        None = 0,
        All = 255
    }

    public enum ManageConstants
    {
        None,
        ImportAlias
    }
}
