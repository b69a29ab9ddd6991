/*
 * Describes one equation keyword that the parser can recognise: its regex, the domain type its
 * codes belong to, whether ids are written in quotes, and how many arguments it takes. Of those
 * arguments, the leading NumberOfCodeArgs are the codes that the parser validates and translates.
 */
using Jaldatia.EquationKeywordParser.Interfaces;
using System;

namespace Jaldatia.EquationKeywordParser.Helpers
{
    public class EquationKeyword : IEquationKeyword
    {
        public EquationKeyword(string keywordRegex, string domainTypeName, bool useQuotedId = false, int numberOfExpectedArgs = 1, int numberOfCodeArgs = 1)
        {
            KeywordRegex = keywordRegex;
            DomainTypeName = domainTypeName;
            UseQuotedId = useQuotedId;
            NumberOfExpectedArgs = numberOfExpectedArgs;
            NumberOfCodeArgs = numberOfCodeArgs;
            // Code arguments are a prefix of the argument list, so a keyword cannot have more of
            // them than it has arguments.
            if (NumberOfCodeArgs > NumberOfExpectedArgs)
                throw new Exception("Sanity check : Number of code arguments cannot exceed total number of expected arguments");
        }

        public string KeywordRegex { get; }
        public int NumberOfExpectedArgs { get; }
        public int NumberOfCodeArgs { get; }
        public string DomainTypeName { get; }
        public bool UseQuotedId { get; }
    }
}
