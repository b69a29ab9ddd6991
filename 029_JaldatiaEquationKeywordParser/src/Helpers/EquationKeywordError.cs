/*
 * Holds a validation failure for one keyword call: a message template token, the occurrence it
 * concerns and, for code errors, the offending argument. Both message builders recognise exactly
 * three template strings by exact comparison. They fill in the keyword's domain type, the
 * argument, the call text as written and its line number. Any other token throws
 * ApplicationException, so a new token has to be added to both builders.
 */
using Jaldatia.EquationKeywordParser.Interfaces;
using System;

namespace Jaldatia.EquationKeywordParser.Helpers
{
    public class EquationKeywordError : IEquationKeywordError
    {
        public string Error { get; }
        public EquationKeywordOccurrence Occurrence { get; }
        public string? InvalidArgument { get; }

        public EquationKeywordError(string errorToken, EquationKeywordOccurrence occurrence, string? invalidArgument = null)
        {
            Error = errorToken;
            Occurrence = occurrence;
            InvalidArgument = invalidArgument;
        }

        public string CreateErrorMessageWithParameters(string? extraInfo = null)
        {
            if (Error == "Invalid instruction: {0}")
                return string.Format("Invalid instruction: '{0}' Line:{1} {2}", Occurrence, Occurrence.LineNumber, extraInfo);
            else if (Error == "Invalid {0} code: {1}")
                return string.Format("Invalid {0} code: '{1}' in '{2}' Line:{3} {4}", Occurrence.Keyword.DomainTypeName, InvalidArgument, Occurrence, Occurrence.LineNumber, extraInfo);
            else if (Error == "Unexisting {0} code: \"{1}\"")
                return string.Format("Unexisting {0} code: '{1}' in'{2}' Line:{3} {4}", Occurrence.Keyword.DomainTypeName, InvalidArgument, Occurrence, Occurrence.LineNumber, extraInfo);
            throw new ApplicationException(string.Format("Unknown ErrorToken '{0}' for EquationKeywordError on ocurrence '{1}' ", Error, Occurrence));
        }
        /// <summary>
        /// The occurrence is formatted through its own ToString, which rebuilds the call from
        /// keyword to closing parenthesis.
        /// </summary>
        public override string ToString()
        {
            if (Error == "Invalid instruction: {0}")
                return string.Format("Invalid instruction: '{0}' Line:{1}", Occurrence, Occurrence.LineNumber);
            else if (Error == "Invalid {0} code: {1}")
                return string.Format("Invalid {0} code: '{1}' in '{2}' Line:{3}", Occurrence.Keyword.DomainTypeName, InvalidArgument, Occurrence, Occurrence.LineNumber);
            else if (Error == "Unexisting {0} code: \"{1}\"")
                return string.Format("Unexisting {0} code: '{1}' in'{2}' Line:{3}", Occurrence.Keyword.DomainTypeName, InvalidArgument, Occurrence, Occurrence.LineNumber);
            throw new ApplicationException(string.Format("Unknown ErrorToken '{0}' for EquationKeywordError on occurrence '{1}' ", Error, Occurrence));
        }
    }
}
