// Stand-in for DevExpress.Data.Filtering (criteria text, its evaluation and its Dynamic LINQ form): criteria and report expressions are translated to System.Linq.Dynamic.Core expressions.
using System.ComponentModel;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Text;

namespace DevExpress.Data.Filtering
{
    /// <summary>A filter or calculated-field criterion such as "[Amount] > 5 And [Code] = 'A'".</summary>
    public class CriteriaOperator
    {
        private readonly string _text;

        private CriteriaOperator(string text)
        {
            _text = text;
        }

        public static CriteriaOperator Parse(string criteria)
        {
            if (string.IsNullOrWhiteSpace(criteria))
                return null;
            if (criteria.Count(c => c == '[') != criteria.Count(c => c == ']') || criteria.Count(c => c == '\'') % 2 != 0)
                throw new FormatException($"The criteria '{criteria}' is not well formed.");
            return new CriteriaOperator(criteria.Trim());
        }

        public static CriteriaOperator TryParse(string criteria)
        {
            try
            {
                return Parse(criteria);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        public override string ToString() => _text;

        /// <summary>
        /// Writes the criterion as a Dynamic LINQ expression: each [Name] becomes prefix + Name, quoted
        /// strings take double quotes and the operator words take the lower-case form.
        /// </summary>
        internal string ToDynamicLinq(string propertyPrefix) => ToDynamicLinq(name => propertyPrefix + name);

        /// <summary>Evaluates the criterion with each [Name] taking the value that <paramref name="getField"/> reads for the name (a report expression such as "[Product.Code]").</summary>
        internal object Evaluate(Func<string, object> getField)
        {
            var values = new List<object>();
            var expression = ToDynamicLinq(name =>
            {
                values.Add(getField(name));
                return "@" + (values.Count - 1);
            });
            return DynamicExpressionParser.ParseLambda(typeof(object), expression, values.ToArray()).Compile().DynamicInvoke();
        }

        private string ToDynamicLinq(Func<string, string> field)
        {
            var result = new StringBuilder();
            for (int i = 0; i < _text.Length; i++)
            {
                char c = _text[i];
                if (c == '\'')
                {
                    int end = _text.IndexOf('\'', i + 1);
                    result.Append('"').Append(_text, i + 1, end - i - 1).Append('"');
                    i = end;
                }
                else if (c == '[')
                {
                    int end = _text.IndexOf(']', i + 1);
                    result.Append(field(_text.Substring(i + 1, end - i - 1)));
                    i = end;
                }
                else if (char.IsLetter(c) && (i == 0 || !char.IsLetterOrDigit(_text[i - 1])))
                {
                    int end = i;
                    while (end < _text.Length && char.IsLetterOrDigit(_text[end]))
                        end++;
                    var word = _text.Substring(i, end - i);
                    result.Append(word.ToLowerInvariant() is "and" or "or" or "not" or "iif" or "true" or "false" or "null" ? word.ToLowerInvariant() : word);
                    i = end - 1;
                }
                else
                    result.Append(c);
            }
            return result.ToString();
        }
    }
}

namespace DevExpress.Data.Filtering.Helpers
{
    public static class CriteriaToWhereClauseHelper
    {
        /// <summary>The criterion as a Dynamic LINQ where clause over a parameter named x, written as x_Name.</summary>
        public static string GetDynamicLinqWhere(CriteriaOperator criteria) => criteria?.ToDynamicLinq("x_") ?? "true";
    }

    /// <summary>Evaluates a criterion against an object of the type the property descriptors describe.</summary>
    public class ExpressionEvaluator
    {
        private readonly PropertyDescriptorCollection _properties;
        private readonly CriteriaOperator _criteria;

        public ExpressionEvaluator(PropertyDescriptorCollection properties, CriteriaOperator criteria)
        {
            _properties = properties;
            _criteria = criteria;
        }

        public object Evaluate(object theObject)
        {
            if (_criteria == null || theObject == null)
                return null;
            var parameter = Expression.Parameter(theObject.GetType(), "x");
            var lambda = DynamicExpressionParser.ParseLambda([parameter], null, _criteria.ToDynamicLinq("x."));
            return lambda.Compile().DynamicInvoke(theObject);
        }
    }
}
