/*
 * Holds one output log line: the script name, line, nesting level, text and an optional elapsed
 * time, plus indented forms of the text and the script name.
 */
using Norrorel.Framework.Scripting.Interfaces;

namespace Norrorel.Framework.Scripting.Helpers
{
    public class NorrorelScriptLogLine 
    {
        private readonly int _numberOfSpacesToIndentPerSubLevel = 3;

        public string ScriptName { get; set; }

        public int? ScriptLine { get; set; }

        public int? ScriptNestedLevel { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// The indent is three spaces per nesting level, and a null or negative level gives no
        /// indent; for example, level 2 puts six spaces before the text.
        /// </summary>
        public string IndentedText => new string(' ', int.Max(ScriptNestedLevel ?? 0, 0) * _numberOfSpacesToIndentPerSubLevel) + Text;

        public string IndentedScriptName => new string(' ', int.Max(ScriptNestedLevel ?? 0, 0) * _numberOfSpacesToIndentPerSubLevel) + ScriptName;

        public long? ElapsedTime { get; set; }

        public NorrorelScriptLogLine(string scriptName, int? scriptLine, int? scriptNestedLevel, string text, long? elapsedTime = null)
        {
            ScriptLine = scriptLine;
            ScriptName = scriptName;
            ScriptNestedLevel = scriptNestedLevel;
            Text = text;
            ElapsedTime = elapsedTime;
        }
    }
}
