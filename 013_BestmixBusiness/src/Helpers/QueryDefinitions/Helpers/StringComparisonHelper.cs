/*
 * Compares an entity's string with a filter value by operator name, always ignoring case and using
 * ordinal rules. SQL-style IsLike patterns are turned into an anchored regular expression by Like.
 * QueryEntitiesWithoutStringValues tells callers which operators an entity lacking the value
 * should satisfy.
 */
namespace Bestmix.Business.Helpers.QueryDefinitions.Helpers;

using System;
using System.Text.RegularExpressions;

public static class StringComparisonHelper
{
  /// <summary>
  /// The ordering operators compare character codes after case folding, not culture rules;
  /// StringComparer places null before any non-null string.
  /// </summary>
  public static Boolean Compare(String entityValue, String comparisonOperatorName, String filterValue)
  {
    var stringComparer = StringComparer.OrdinalIgnoreCase;
    var stringComparisonType = StringComparison.OrdinalIgnoreCase;

    var result = comparisonOperatorName switch
    {
      "EqualsString" => stringComparer.Compare(entityValue, filterValue) == 0,
      "DoesNotEqual" => stringComparer.Compare(entityValue, filterValue) != 0,
      "IsGreaterThan" => stringComparer.Compare(entityValue, filterValue) > 0,
      "IsGreaterThanOrEqualTo" => stringComparer.Compare(entityValue, filterValue) >= 0,
      "IsLessThan" => stringComparer.Compare(entityValue, filterValue) < 0,
      "IsLessThanOrEqualTo" => stringComparer.Compare(entityValue, filterValue) <= 0,
      "Contains" => entityValue.Contains(filterValue, stringComparisonType),
      "DoesNotContain" => !entityValue.Contains(filterValue, stringComparisonType),
      "BeginsWith" => entityValue.StartsWith(filterValue, stringComparisonType),
      "EndsWith" => entityValue.EndsWith(filterValue, stringComparisonType),
      "IsLike" => Like(entityValue, filterValue),
      "IsNotLike" => !Like(entityValue, filterValue),
      _ => throw new ArgumentOutOfRangeException()
    };

    return result;
  }

  /// <summary>
  /// Escapes the pattern's metacharacters, turns _ into any single character and % into any run,
  /// then anchors both ends; Singleline lets wildcards span line breaks. E.g. "a_c" matches "ABC"
  /// but not "abbc", and "ab%" matches "ab".
  /// </summary>
  private static Boolean Like(String entityValue, String searchValue)
  {
    // Matches each regex metacharacter so it can be escaped; _ and % are not among them and stay
    // free for the wildcard step.
    var regexSearcher = new Regex("\\.|\\$|\\^|\\{|\\[|\\(|\\||\\)|\\*|\\+|\\?|\\\\");

    //https://learn.microsoft.com/en-us/previous-versions/dotnet/netframework-3.5/7140t58d(v=vs.90)#making-a-whole-expression-case-insensitive
    return new Regex(@"\A" + regexSearcher.Replace(searchValue, ch => @"\" + ch).Replace('_', '.').Replace("%", ".*") + @"\z", RegexOptions.IgnoreCase | RegexOptions.Singleline).IsMatch(entityValue);
  }

  private static Boolean Contains(this String source, String toCheck, StringComparison comp)
  {
    // A null source makes the lifted comparison null >= 0, which is false.
    return source?.IndexOf(toCheck, comp) >= 0;
  }


  /// <summary>
  /// True only for the five negated or less-than operators, under which an absent value can count
  /// as a match; any other name, known or unknown, gives false.
  /// </summary>
  public static Boolean QueryEntitiesWithoutStringValues(String filterOperatorName)
  {
    if (filterOperatorName == "DoesNotEqual" ||
        filterOperatorName == "IsLessThan" ||
        filterOperatorName == "IsLessThanOrEqualTo" ||
        filterOperatorName == "DoesNotContain" ||
        filterOperatorName == "IsNotLike")
    {
      return true;
    }

    return false;
  }
}
