/*
 * Rewrites each call-like reference of the form prefix(key) in a script to prefix(value), taking
 * the value from a replacement map.
 */
using Norrorel.Framework.Extensions;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Norrorel.Framework.Scripting.Helpers
{
    public class NorrorelScriptParser
    {
        /// <summary>
        /// Group 1 is the argument with its surrounding spaces trimmed, and a quoted argument keeps
        /// its quotes, so the map key must include them.
        /// </summary>
        string _regexPattern = @"\(\s*(\"".*?\""|.*?)\s*\)";
        string _regexStr = @"({0})";

        public string Replace(string script, string refexprefix, Dictionary<string, string> replacemap)
        {
            var result = script;
            if (replacemap.IsNullOrEmpty())
            {
                return result;   
            }
            var regex = new Regex(refexprefix.Replace(".","\\.")+_regexPattern);
            var matches = regex.Matches(script);
            foreach (var match in matches) 
            {
                var index = ((Match)match).Groups[1].Value;
                // A key that is missing from the map becomes INVALID_INDEX; for example, prefix R,
                // script "R( a )" and the map a→5 give "R(5)".
                var replacement = replacemap.GetValueForKey(index) ?? "INVALID_INDEX";
                // Replaces the matched text as written, including any spaces inside
                // the parentheses.
                result = result.Replace(((Match)match).Value,string.Format(refexprefix + _regexStr, replacement));
            }

            return result;
        }
    }
}
