/*
 * Read-only description of an equation keyword: a regular-expression string, argument counts, a
 * domain type name and a quoting flag.
 */
namespace Jaldatia.EquationKeywordParser.Interfaces
{
    public interface IEquationKeyword
    {
        string KeywordRegex { get; }
        int NumberOfExpectedArgs { get; }
        int NumberOfCodeArgs { get; }
        string DomainTypeName { get; }
        bool UseQuotedId { get; }
    }
}
