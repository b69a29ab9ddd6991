/*
 * Base class for finding numbered entity references in expression text. A subclass supplies an
 * entity code, and the constructor builds a pattern for that code followed by digits in
 * parentheses, such as (N12).
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Bestmix.Domain.Helpers
{
    public abstract class DomainExpressionHelper
    {
        public readonly string EntityCode;
        public readonly Regex RegEx;
        public readonly string RegexId;

        public static string ExpressionWithCode(string code) => "[\"" + code + "\"]";

        public DomainExpressionHelper(string entityCode)
        {
            EntityCode = entityCode;
            RegexId = "\\(" + EntityCode + "([0-9]+)\\)";
            RegEx = new Regex(RegexId);
        }

        /// <summary>
        /// Each id is kept once, so "(N12)+(N3)*(N12)" gives 12 and 3. int.Parse throws
        /// OverflowException for digit runs beyond the int range.
        /// </summary>
        public List<int> UsedEntities(string expression)
        {
            var result = new HashSet<int>();

            foreach (var match in RegEx.Matches(expression))
            {
                var id = int.Parse(((Match)match).Groups[1].Value);
                result.Add(id);
            }

            return result.ToList();
        }
    }
}
