/*
 * Declares a filter built from fields. Each field is added with an And or Or operator, a property
 * name, an operator, a value and an optional parenthesis mode. The filter gives its string and
 * dynamic LINQ forms, applies itself to an IList, and tells whether dynamic filter values are
 * required.
 */
using System.Collections;

namespace Norrorel.Framework.DynamicQueries;

public interface INorrorelFilter
{
  NorrorelFilterFieldCollection FilterFields { get; }
  NorrorelFilterField AddFilterField(NorrorelBooleanOperator andOr, string filterPropertyName,
    NorrorelFilterOperator operation, object filterValue, NorrorelFilterFieldParenthesisMode parenthesisMode = NorrorelFilterFieldParenthesisMode.None);
  string FilterString { get; }
  string ToDynamicLinqString();
  T Apply<T>(T entities) where T : IList;
  bool AreDynamicFilterValuesRequired { get; }
}
