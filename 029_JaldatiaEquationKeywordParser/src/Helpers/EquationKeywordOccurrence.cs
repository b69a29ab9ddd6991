/*
 * Represents one keyword call found in an equation: its start offset, the matched keyword text up
 * to and including "(", the raw argument list, its line and the split, trimmed arguments. Only the
 * first NumberOfCodeArgs arguments are treated as codes. Validate checks them against a code-to-id
 * map, and CreateCodeMappedKeyword rewrites them through a lookup delegate; the remaining
 * arguments are left untouched.
 */
using Jaldatia.EquationKeywordParser.Enums;
using Jaldatia.EquationKeywordParser.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Jaldatia.EquationKeywordParser.Helpers
{
    public class EquationKeywordOccurrence
    {
        public EquationKeywordOccurrence(int originalKeywordPosition, string originalKeywordMatch, string originalArgList, IEquationKeyword keyword, int lineNumber, params string[] args)
        {
            OriginalKeywordPosition = originalKeywordPosition;
            OriginalKeywordMatch = originalKeywordMatch;
            OriginalArgList = originalArgList;
            Keyword = keyword;
            LineNumber = lineNumber;
            Args = args;
        }
        public int OriginalKeywordPosition { get; set; }
        public string OriginalKeywordMatch { get; set; }
        public string OriginalArgList { get; }
        public int LineNumber { get; set; }
        public IEquationKeyword Keyword { get; set; }
        internal string[] Args { get; set; }

        /// <summary>
        /// Strips double quotes at both ends, so quoted and unquoted forms of a code or id compare
        /// equal.
        /// </summary>
        public string GetArgument(int index)
        {
            var argument = Args[index];
            argument = argument.Trim('"');
            return argument;
        }

        public bool IsArgumentBetweenQuotes(int index)
        {
            var argument = Args[index];
            return argument.StartsWith("\"");
        }
        /// <summary>
        /// Quotes are stripped only for quoted-id keywords, so an argument of "42" counts as
        /// numeric only there, while a bare 42 counts everywhere.
        /// </summary>
        internal bool IsArgumentNumericValue(int index)
        {
            var argument = Args[index];
            if (Keyword.UseQuotedId)
                argument = argument.Trim('"');
            return int.TryParse(argument, out _);
        }

        /// <summary>
        /// Returns the error for the first code argument that is not quoted, or whose code is not a
        /// key in the map. Returns null when every code argument passes, or when the keyword has no
        /// code arguments.
        /// </summary>
        internal IEquationKeywordError? Validate(Dictionary<string, string> codeToIdMap)
        {
            for (int i = 0; i < Keyword.NumberOfCodeArgs; i++)
            {
                if (!IsArgumentBetweenQuotes(i))
                    return new EquationKeywordError("Invalid instruction: {0}", this);
                if (!codeToIdMap.TryGetValue(GetArgument(i).Trim('"'), out _))
                    return new EquationKeywordError("Invalid {0} code: {1}", this, GetArgument(i));
            }
            return null;
        }

        /// <summary>
        /// An unmapped code argument keeps its original text. A mapped value is wrapped in quotes
        /// when translating to codes, or always for quoted-id keywords. Arguments are rejoined with
        /// "," and no spaces. For example, Ing( "CORN" ) with CORN mapped to 42 becomes Ing(42)
        /// when going from code to id.
        /// </summary>
        public async Task<string> CreateCodeMappedKeyword(CodeMappingDirection direction, Func<string, string, Task<string>> getMappedValue)
        {
            var translatedArgs = Args.ToList();
            for (int i = 0; i < Keyword.NumberOfCodeArgs; i++)
            {
                var mapped = await getMappedValue(Keyword.DomainTypeName, Args[i].Trim('"'));
                if (mapped == null)
                    mapped = Args[i];
                else if (direction == CodeMappingDirection.FromIdToCode || Keyword.UseQuotedId)
                    mapped = "\"" + mapped + "\"";
                translatedArgs[i] = mapped;
            }
            return OriginalKeywordMatch + string.Join(",", translatedArgs) + ")";
        }
        /// <summary>
        /// Reproduces the call as written, from the keyword to its closing parenthesis; error
        /// messages quote this text.
        /// </summary>
        public override string ToString()
        {
            return OriginalKeywordMatch + OriginalArgList + ")";
        }
    }
}
