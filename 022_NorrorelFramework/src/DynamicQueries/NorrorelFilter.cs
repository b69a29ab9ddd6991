/*
 * Builds a filter over the properties of T as an ordered list of fields, each joined to the field
 * before it by And or Or and able to open or close parentheses. The filter renders either as a
 * dynamic LINQ predicate or as a bracketed SQL-style condition. Constructors and AddFilterField
 * resolve a property path from a lambda or a dotted string and find its type through T and its
 * interfaces. They then append a NorrorelFilterField that holds the operator and its values as
 * strings. AddFilterOrFields and the joining constructors group fields by raising parenthesis
 * counters on the first and last field of a group. Apply runs the dynamic LINQ string through
 * System.Linq.Dynamic.Core against a list of T and returns a new list of the same type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Validation;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace Norrorel.Framework.DynamicQueries
{
    public sealed class NorrorelFilter<T> : INorrorelFilter, INotifyPropertyChanged
    {
        #region fields

        /// <summary>
        /// Starts as an empty collection, so every AddFilterField call works straight after any
        /// constructor, including the parameterless one.
        /// </summary>
        private NorrorelFilterFieldCollection _filterFields = new NorrorelFilterFieldCollection();

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region properties

        public NorrorelFilterFieldCollection FilterFields 
        { 
            get => _filterFields;
            set
            {
                // Assigning a collection that object.Equals calls the same one raises nothing. A
                // real change also raises AreDynamicFilterValuesRequired, because that property is
                // computed from the fields. Adding, removing or clearing fields inside the
                // collection raises neither event from this class.
                if (Equals(_filterFields, value))
                {
                    return;
                }
                _filterFields = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AreDynamicFilterValuesRequired)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(FilterFields)));
            }
        }
        /// <summary>
        /// Recomputed from ToString on every read and marked JsonIgnore, so Json.NET does not write
        /// it.
        /// </summary>
        [JsonIgnore]
        public string FilterString => ToString();

        #endregion

        #region ctors

        public NorrorelFilter()
        {
        }

        /// <summary>
        /// Example: filter on property Name with 'Myname'
        /// </summary>
        public NorrorelFilter(Expression<Func<T, object>> filterProperty, NorrorelFilterOperator operation, object value)
        {
            // Adds a single field. It is the first field, so its And is never rendered.
            AddFilterField(NorrorelBooleanOperator.And, filterProperty, operation, value, NorrorelFilterFieldParenthesisMode.None);
        }

        /// <summary>
        /// Example: filter on property Name if it is not empty
        /// </summary>
        public NorrorelFilter(Expression<Func<T, object>> filterProperty, NorrorelFilterOperator operation)
        {
            // The value is null, so the field is flagged as needing a dynamic value unless the
            // operation is IsNull or IsNotNull.
            AddFilterField(NorrorelBooleanOperator.And, filterProperty, operation, null, NorrorelFilterFieldParenthesisMode.None);
        }

        /// <summary>
        /// Example: there is a 'Norrorel1' and an 'Adifp2' filter, but they should be joined with an Or operator, so
        /// new NorrorelFilter(NorrorelBooleanOperator.Or, Norrorel1, Norrorel2)
        /// </summary>
        public NorrorelFilter(NorrorelBooleanOperator booleanOperator, params INorrorelFilter[] filtersToJoin)
        {
            // Each non-null, non-empty filter is appended in order as its own group. For example,
            // joining A (Name == "x") and B (Age > 3 And Age < 9) with Or renders as Name == "x"
            // || ( Age > 3 && Age < 9 ).
            foreach (var filter in filtersToJoin)
            {
                if (filter != null && !filter.FilterFields.IsNullOrEmpty())
                {
                    // The parenthesis and operator changes below are made on the result of
                    // NorrorelCloner.Clone, not on filter.FilterFields itself.
                    var clone = NorrorelCloner.Clone(filter.FilterFields, true);
                    // A one-field filter gets no parentheses. Its only field would be both opener
                    // and closer, and SetParenthesisMode keeps just one mode. If a field is
                    // already a group's opener, the extra call raises its counter to 2 and renders
                    // "((".
                    if (clone.First() != clone.Last())
                    {
                        clone.First().SetParenthesisMode(NorrorelFilterFieldParenthesisMode.OpenParenthesis);
                        clone.Last().SetParenthesisMode(NorrorelFilterFieldParenthesisMode.CloseParenthesis);
                    }
                    // The joining operator goes on the first field of each group. The very first
                    // field of the result is rendered without an operator, so only the joins
                    // between groups use it.
                    clone.First().AndOr = booleanOperator;
                    FilterFields.AddRange(clone);
                }
            }
        }

        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public NorrorelFilter(NorrorelBooleanOperator booleanOperator, IEnumerable<INorrorelFilter> filtersToJoin)
        {
            // Same joining as the params overload, for a sequence of filters.
            foreach (var filter in filtersToJoin)
            {
                if (filter != null && !filter.FilterFields.IsNullOrEmpty())
                {
                    var clone = NorrorelCloner.Clone(filter.FilterFields, true);
                    if (clone.First() != clone.Last())
                    {
                        clone.First().SetParenthesisMode(NorrorelFilterFieldParenthesisMode.OpenParenthesis);
                        clone.Last().SetParenthesisMode(NorrorelFilterFieldParenthesisMode.CloseParenthesis);
                    }
                    clone.First().AndOr = booleanOperator;
                    FilterFields.AddRange(clone);
                }
            }
        }


        /// <summary>
        /// Example: filter values of a string property to 'Apple' or 'Orange' or 'Pear'
        /// New NorrorelFilter(x => x.Name, 'Apple', 'Orange', 'Pear')
        /// </summary>
        public NorrorelFilter(Expression<Func<T, object>> filterProperty, params object[] values)
            : this(filterProperty, values?.ToList(), false)
        {
        }
        /// <summary>
        /// Example: filter values of a numeric property to 1 or 12 or 33
        /// New NorrorelFilter(x => x.DbId, 1, 12, 33)
        /// </summary>
        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public NorrorelFilter(Expression<Func<T, object>> filterProperty, params int[] values)
            : this(filterProperty, values?.ToList(), false)
        {
        }

        /// <summary>
        /// A property without values: the same filter both params forms above give for no values.
        /// </summary>
        public NorrorelFilter(Expression<Func<T, object>> filterProperty)
            : this(filterProperty, new List<object>(), false)
        {
        }

        /// <summary>
        /// Example: filter values of a string property to 'Apple' or 'Orange' or 'Pear'
        /// New NorrorelFilter(x => x.Name, 'Apple', 'Orange', 'Pear')
        /// </summary>
        public NorrorelFilter(Expression<Func<T, object>> filterProperty, IEnumerable<object> values, bool showNoneIfEmptyFilter = false)
        {
            // No parentheses are added, because this filter holds only the fields of this single
            // property.
            AddFilterOrFields(filterProperty, values, showNoneIfEmptyFilter, false);
        }
        /// <summary>
        /// Example: filter values of a numeric property to 1 or 12 or 33
        /// New NorrorelFilter(x => x.DbId, 1, 12, 333
        /// </summary>
        public NorrorelFilter(Expression<Func<T, object>> filterProperty, IEnumerable<int> values, bool showNoneIfEmptyFilter = false)
        {
            AddFilterOrFields(filterProperty, values, showNoneIfEmptyFilter, false);
        }

        /// <summary>
        /// Example: filter property 'Name' with 1 value ('Apple') and filter property 'Description' with 1 value ('Lorem')
        /// Uses Operator.Equals
        /// </summary>
        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public NorrorelFilter(Expression<Func<T, object>> filterProperty1, object value1, Expression<Func<T, object>> filterProperty2, object value2)
        {
            // Both conditions are joined with And, and both use Equals.
            AddFilterField(NorrorelBooleanOperator.And, filterProperty1, NorrorelFilterOperator.Equals, value1, NorrorelFilterFieldParenthesisMode.None);
            AddFilterField(NorrorelBooleanOperator.And, filterProperty2, NorrorelFilterOperator.Equals, value2, NorrorelFilterFieldParenthesisMode.None);
        }

        /// <summary>
        /// Example: filter property 'Name' with 1 value ('Apple'), filter property 'Description' with 1 value ('Lorem') and
        /// filter property 'DbId' with 1 value (333)
        /// Uses Operator.Equals.
        /// </summary>
        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public NorrorelFilter(Expression<Func<T, object>> filterProperty1, object value1, Expression<Func<T, object>> filterProperty2, object value2, Expression<Func<T, object>> filterProperty3, object value3)
        {
            AddFilterField(NorrorelBooleanOperator.And, filterProperty1, NorrorelFilterOperator.Equals, value1, NorrorelFilterFieldParenthesisMode.None);
            AddFilterField(NorrorelBooleanOperator.And, filterProperty2, NorrorelFilterOperator.Equals, value2, NorrorelFilterFieldParenthesisMode.None);
            AddFilterField(NorrorelBooleanOperator.And, filterProperty3, NorrorelFilterOperator.Equals, value3, NorrorelFilterFieldParenthesisMode.None);
        }

        #endregion

        /// <summary>
        /// Adds one field group that matches any of filterValues on one property, joining each
        /// added field with Or, including the first. If the collection already holds fields, the
        /// group is therefore joined to them with Or. Returns the fields it added, which are
        /// wrapped in parentheses when useParentheses is set and more than one field was added.
        /// </summary>
        public List<NorrorelFilterField> AddFilterOrFields<TVal>(Expression<Func<T, object>> filterProperty, IEnumerable<TVal> filterValues, bool showNoneIfEmptyFilter = false, bool useParentheses = true)
        {
            var addedFields = new List<NorrorelFilterField>();
            var containsNull = false;
            // A null sequence is treated the same as an empty one.
            var values = filterValues?.ToList() ?? new List<TVal>();
            if (values.IsNullOrEmpty())
            {
                // An empty list still adds exactly one field, compared against the same fixed int.
                // showNoneIfEmptyFilter selects Equals, otherwise NotEquals is used.
                addedFields.Add(showNoneIfEmptyFilter
                    ? AddFilterField(NorrorelBooleanOperator.Or, filterProperty, NorrorelFilterOperator.Equals, -2147483647) //we are sending an unknown int to the server so it will not find anything
                    : AddFilterField(NorrorelBooleanOperator.Or, filterProperty, NorrorelFilterOperator.NotEquals, -2147483647)); //we are sending an unknown int to the server so it will not find anything
            }
            else if (values.Count == 1)
            {
                // A single value keeps its own type, so a double goes through the en-US formatting
                // branch of AddFilterField. It does not become a one-item In list.
                addedFields.Add(AddFilterField(NorrorelBooleanOperator.Or, filterProperty, NorrorelFilterOperator.Equals, values[0]));
            }
            else
            {
                // Several values are turned into strings with ToString, so their formatting
                // follows the current culture.
                var stringvalues = values.Select(x => x?.ToString());

                // Nulls cannot go into an In list (NorrorelFilterField rejects them), so they
                // become a separate IsNull field.
                var existingValues = stringvalues.Where(x => x != null).ToList();
                // Being a List<string>, the list reaches the In-only constructor of
                // NorrorelFilterField. For example, values 1, null, 3 give In ("1","3") followed
                // by a separate IsNull field.
                addedFields.Add(AddFilterField(NorrorelBooleanOperator.Or, filterProperty, NorrorelFilterOperator.In, existingValues));
                containsNull = stringvalues.Contains(null);
                if (containsNull)
                {
                    addedFields.Add(AddFilterField(NorrorelBooleanOperator.Or, filterProperty, NorrorelFilterOperator.IsNull));
                }
            }
            // The first and last added fields open and close one parenthesis pair. With only one
            // field added, nothing changes.
            if (useParentheses && addedFields.Any() && addedFields.First() != addedFields.Last())
            {
                addedFields.First().SetParenthesisMode(NorrorelFilterFieldParenthesisMode.OpenParenthesis);
                addedFields.Last().SetParenthesisMode(NorrorelFilterFieldParenthesisMode.CloseParenthesis);

            }

            return addedFields;
        }

        public void Clear()
        {
            // Clears the current collection in place, so no PropertyChanged is raised from this
            // class.
            FilterFields.Clear();
        }

        /// <summary>
        /// Resolves the type of a dotted property path and appends a field for it. The value's form
        /// decides which NorrorelFilterField constructor is used.
        /// </summary>
        public NorrorelFilterField AddFilterField(NorrorelBooleanOperator andOr, string filterPropertyName, NorrorelFilterOperator operation, object filterValue = null, NorrorelFilterFieldParenthesisMode parenthesisMode = NorrorelFilterFieldParenthesisMode.None)
        {

            string[] properties = filterPropertyName.Split('.');
            Type type = typeof(T);
            foreach (var property in properties)
            {
                // Each segment is looked up on the type found for the segment before it.
                // "Customer.Name" ends with the type of Name on Customer's type. If a segment is
                // found neither on the type nor on its interfaces, null is returned and reading
                // PropertyType throws NullReferenceException.
                type = GetPropertyRegardlessOfInheritance(type, property).PropertyType;
            }
            NorrorelFilterField filterField;
            // Only double is formatted with en-US. Other types such as decimal or float reach the
            // last branch and use the current culture.
            if (filterValue is double)
            {
                var displayEnUs = ((double)filterValue).ToString(new CultureInfo("en-US"));
                filterField = new NorrorelFilterField(andOr, filterPropertyName, type, operation, displayEnUs, parenthesisMode); // csak angol ordernál szabad tizedest küldeni, mert máshol nem értelmezhető
            }
            else if (filterValue is List<string> list)
            {
                // A string list is stored as a list of values, which that constructor accepts only
                // for the In operation.
                filterField = new NorrorelFilterField(andOr, filterPropertyName, type, operation, list, parenthesisMode);
            }
            else
            {
                // Any other value is stored as its ToString text, and null stays null.
                filterField = new NorrorelFilterField(andOr, filterPropertyName, type, operation, filterValue?.ToString(), parenthesisMode);
            }

            FilterFields.Add(filterField);
            return filterField;
        }


        /// <summary>
        /// Looks first for a public property on the type itself, then searches each implemented
        /// interface depth-first. This lets a property declared only on an interface of T be found.
        /// Returns null when the name exists nowhere.
        /// </summary>
        private PropertyInfo GetPropertyRegardlessOfInheritance(Type type, string property)
        {
            var propertyInfo = type.GetProperty(property);
            if (propertyInfo != null)
            {
                return propertyInfo;
            }

            var allinterfaces = type.GetInterfaces();
            foreach (var intf in allinterfaces)
            {
                var res = GetPropertyRegardlessOfInheritance(intf, property);
                if (res != null)
                {
                    return res;
                }
            }

            return null;
        }

        public NorrorelFilterField AddFilterField(NorrorelBooleanOperator andOr, Expression<Func<T, object>> filterProperty, NorrorelFilterOperator operation, object filterValue = null, NorrorelFilterFieldParenthesisMode parenthesisMode = NorrorelFilterFieldParenthesisMode.None)
        {
            // Turns the lambda into a dotted path with PropertyPath and uses the string overload.
            return AddFilterField(andOr, filterProperty.PropertyPath(), operation, filterValue, parenthesisMode);
        }

        /// <summary>
        /// For the first field of a filter, where no boolean operator joins it to a field before.
        /// </summary>
        public NorrorelFilterField AddFilterField(Expression<Func<T, object>> filterProperty, NorrorelFilterOperator operation, object filterValue = null, NorrorelFilterFieldParenthesisMode parenthesisMode = NorrorelFilterFieldParenthesisMode.None)
        {
            // Behaves the same as passing And to the overload above; the operator only matters for
            // fields after the first.
            return AddFilterField(NorrorelBooleanOperator.And, filterProperty.PropertyPath(), operation, filterValue, parenthesisMode);
        }

        /// <summary>
        /// generates a string in dynamic-linq-format that can be used with dynamic linq and string properties on server side
        /// </summary>
        public string ToDynamicLinqString()
        {
            // Builds a dynamic LINQ predicate with the same structure as ToString but C#-like
            // syntax: &&, ||, ==, !=, .Contains(...) and "in (...)". For example, new
            // NorrorelFilter(x => x.Id, 1, 2) on an int Id gives "Id in (1,2)". No fields give an
            // empty string.
            StringBuilder sb = new StringBuilder("");
            NorrorelFilterField lastField = null;
            foreach (var field in FilterFields)
            {
                // The first field's AndOr is skipped, because no field comes before it.
                if (lastField != null)
                {
                    if (field.AndOr == NorrorelBooleanOperator.And)
                    {
                        sb.Append(" && ");
                    }

                    if (field.AndOr == NorrorelBooleanOperator.Or)
                    {
                        sb.Append(" || ");
                    }
                }


                if (field.ParenthesisMode == NorrorelFilterFieldParenthesisMode.OpenParenthesis)
                {
                    // ParenthesisCounter decides how many brackets are opened, and the same count
                    // is closed after a closing field.
                    sb.Append(new string('(', field.ParenthesisCounter));
                }


                var isStringType = field.FieldType == typeof(string);
                // Date and GUID values are quoted too; dynamic LINQ reads them from a string literal.
                var valueType = Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType;
                // Nullable types are unwrapped first, so DateTime? and Guid? are quoted like their
                // plain forms.
                var isQuotedType = valueType == typeof(DateTime) || valueType == typeof(Guid);
                var fieldName = field.FieldName;
                // In lists are quoted per item for string, date and Guid fields. A single value
                // has backslashes and double quotes escaped, for example a"b becomes a\"b.
                var value = field.Operation == NorrorelFilterOperator.In ? ListToDynamicLinqSyntax(field.Values, isStringType || isQuotedType ? "\"" : "") : $"{field.Values?.SingleOrDefault()?.Replace("\\", @"\\").Replace("\"", "\\\"")}"; // for some reason dynamic linq doesnt understand single backslashes
                // Strings are always quoted, even when the value is null or empty. For other
                // types, an empty or null value becomes the literal null, for example " Age ==
                // null ". Dates and Guids are quoted, and anything else is written bare.
                string val = field.Operation == NorrorelFilterOperator.In ? value : isStringType ? $"\"{value}\"" : (string.IsNullOrEmpty(value) ? "null" : isQuotedType ? $"\"{value}\"" : value);


                if (field.Operation == NorrorelFilterOperator.IsNull)
                {
                    sb.Append($" {fieldName} == null ");
                }
                else if (field.Operation == NorrorelFilterOperator.IsNotNull)
                {
                    sb.Append($" {fieldName} != null ");
                }
                else if (field.Operation == NorrorelFilterOperator.Equals)
                {
                    sb.Append($" {fieldName} == {val} ");
                }
                else if (field.Operation == NorrorelFilterOperator.NotEquals)
                {
                    sb.Append($" {fieldName} != {val} ");
                }
                else if (field.Operation == NorrorelFilterOperator.GreaterThan)
                {
                    sb.Append($" {fieldName} > {val} ");
                }
                else if (field.Operation == NorrorelFilterOperator.GreaterThanOrEquals)
                {
                    sb.Append($" {fieldName} >= {val} ");
                }
                else if (field.Operation == NorrorelFilterOperator.LessThan)
                {
                    sb.Append($" {fieldName} < {val} ");
                }
                else if (field.Operation == NorrorelFilterOperator.LessThanOrEquals)
                {
                    sb.Append($" {fieldName} <= {val} ");
                }
                else if (field.Operation == NorrorelFilterOperator.Contains)
                {
                    sb.Append($" {fieldName}.Contains({val}) ");
                }
                else if (field.Operation == NorrorelFilterOperator.In)
                {
                    // An In value is already a comma-joined list, so it is only wrapped in the
                    // parentheses here.
                    sb.Append($" {fieldName} in ({val})");
                }

                if (field.ParenthesisMode == NorrorelFilterFieldParenthesisMode.CloseParenthesis)
                {
                    sb.Append(new string(')', field.ParenthesisCounter));
                }
                lastField = field;
            }
            // The Trim removes the spaces that each clause adds at its start and end.
            return sb.ToString().Trim();
        }
        /// <summary>
        /// generates a string that can be used with linq-to-sql if the database-column-name is exactly the same as the object property name (WHEN ALL OPERATORS ARE 'AND', for multiple 'or' default (non-generic) method should be used!)
        /// </summary>
        public override string ToString()
        {
            // Renders a SQL-style condition with bracketed column names, And/Or, =, <>, Is Null,
            // Contains(col,value) and In (...). Parentheses come from the same counters as in
            // ToDynamicLinqString.
            var sb = new StringBuilder("");
            NorrorelFilterField lastField = null;
            foreach (var field in FilterFields)
            {
                if (lastField != null)
                {
                    if (field.AndOr == NorrorelBooleanOperator.And)
                    {
                        sb.Append(" And ");
                    }

                    if (field.AndOr == NorrorelBooleanOperator.Or)
                    {
                        sb.Append(" Or ");
                    }
                }


                if (field.ParenthesisMode == NorrorelFilterFieldParenthesisMode.OpenParenthesis)
                {
                    sb.Append(new string('(', field.ParenthesisCounter));
                }


                // Plain DateTime is quoted like a string, but DateTime? is not, because FieldType
                // is compared without unwrapping Nullable.
                var isStringType = field.FieldType == typeof(string) || field.FieldType == typeof(DateTime);
                var fieldName = $"[{field.FieldName}]";
                // Quoted values have single quotes doubled, so O'Neil becomes 'O''Neil'. A null
                // value for a non-string field becomes an empty text.
                var value = field.Operation == NorrorelFilterOperator.In ? ListToDynamicLinqSyntax(field.Values, isStringType ? "'" : "") : isStringType ? "'" + (field.Values?.SingleOrDefault()?.Replace("'", "''")) + "'" : $"{field.Values?.SingleOrDefault() ?? ""}";

                // IsAssignableFrom(typeof(double)) also holds for object and double?-compatible
                // targets. The value is parsed invariant first, then with the current culture, and
                // rewritten invariant; for example "1,5" under a comma-decimal culture becomes "1.5".
                if (field.FieldType.IsAssignableFrom(typeof(double)) && (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dval) || double.TryParse(value, out dval)))
                {
                    value = dval.ToString(CultureInfo.InvariantCulture);
                }
                // The same parse-and-rewrite as above, for decimal-compatible fields.
                if (field.FieldType.IsAssignableFrom(typeof(decimal)) && (decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var dececimal) || decimal.TryParse(value, out dececimal)))
                {
                    value = dececimal.ToString(CultureInfo.InvariantCulture);
                }


                if (field.Operation == NorrorelFilterOperator.IsNull)
                {
                    sb.Append($" {fieldName} Is Null ");
                }
                else if (field.Operation == NorrorelFilterOperator.IsNotNull)
                {
                    sb.Append($" {fieldName} Is Not Null ");
                }
                else if (field.Operation == NorrorelFilterOperator.Equals)
                {
                    sb.Append($" {fieldName} = {value} ");
                }
                else if (field.Operation == NorrorelFilterOperator.NotEquals)
                {
                    sb.Append($" {fieldName} <> {value} ");
                }
                else if (field.Operation == NorrorelFilterOperator.GreaterThan)
                {
                    sb.Append($" {fieldName} > {value} ");
                }
                else if (field.Operation == NorrorelFilterOperator.GreaterThanOrEquals)
                {
                    sb.Append($" {fieldName} >= {value} ");
                }
                else if (field.Operation == NorrorelFilterOperator.LessThan)
                {
                    sb.Append($" {fieldName} < {value} ");
                }
                else if (field.Operation == NorrorelFilterOperator.LessThanOrEquals)
                {
                    sb.Append($" {fieldName} <= {value} ");
                }
                else if (field.Operation == NorrorelFilterOperator.Contains)
                {
                    // Contains is written in function form, with the column first and then the
                    // value.
                    sb.Append($" Contains({fieldName},{value}) ");
                }
                else if (field.Operation == NorrorelFilterOperator.In)
                {
                    sb.Append($" {fieldName} In ({value})");
                }

                if (field.ParenthesisMode == NorrorelFilterFieldParenthesisMode.CloseParenthesis)
                {
                    sb.Append(new string(')', field.ParenthesisCounter));
                }
                lastField = field;
            }

            // All runs of whitespace collapse to single spaces. " [Name] = 'x' " becomes "[Name] =
            // 'x'".
            return Regex.Replace(sb.ToString().Trim(), @"\s+", " ");
        }

        /// <summary>
        /// Joins the items with commas and no spaces. Null items become the word null, and with no
        /// wrapChar the items go in unquoted. For example, ["a'b","c"] with "'" gives 'a''b','c'.
        /// </summary>
        private string ListToDynamicLinqSyntax(List<string> input, string wrapChar = "")
        {
            return string.Join(",", input.Select(s => s == null ? "null" : wrapChar == string.Empty ? s : wrapChar + EscapeLiteral(s, wrapChar) + wrapChar));
        }

        private static string EscapeLiteral(string value, string wrapChar)
        {
            // Single-quoted items double their quotes, SQL style. Any other wrapper gets backslash
            // escaping for backslashes and double quotes.
            return wrapChar == "'" ? value.Replace("'", "''") : value.Replace("\\", @"\\").Replace("\"", "\\\"");
        }

        /// <summary>
        /// Filters a list whose item type implements IList&lt;&gt; with an item type compatible
        /// with T. It returns a new list of the same runtime type holding the matching items in
        /// their original order, and does not change entities. A null list gives back default.
        /// </summary>
        public TList Apply<TList>(TList entities) where TList : IList
        {
            if (entities == null)
            {
                return default;
            }
            var listType = entities.GetType();
            var listItemType = entities.GetType().GetGenericTypeArgumentFor(typeof(IList<>));
            // Ensure.That checks that the list's item type is compatible with T, which the string
            // predicate's property names depend on.
            Ensure.That(listItemType.Is<T>(), $"The list of entities should be of type '{typeof(T).NameWithGeneric()}' to be able to use this filter (but instead were of type '{listItemType.Name}') ");

            var queryable = entities.AsQueryable();
            // Queryable.Cast is called through reflection with the runtime item type, so the items
            // are queried as that type, not as T.
            var asobjectlist = (IEnumerable<object>)typeof(Queryable).GetMethod("Cast").MakeGenericMethod(listItemType).Invoke(null, new object[] { queryable });


            var filterstr = ToDynamicLinqString();
            // An empty predicate, as from a filter with no fields, keeps every item without
            // calling dynamic LINQ.
            var resultAsObjectList = string.IsNullOrEmpty(filterstr) ? asobjectlist.ToList() : asobjectlist.AsQueryable().Where(filterstr).ToList();

            // Activator.CreateInstance needs a public parameterless constructor on the list type.
            // Items are then added one by one through IList.Add.
            var resultList = (TList)Activator.CreateInstance(listType);
            resultAsObjectList.ForEach(x => resultList.Add(x));
            return resultList;
        }

        public bool AreDynamicFilterValuesRequired
        {
            // True when any field lacks a value its operator needs, for example Equals built with
            // a null value.
            get { return FilterFields.Any(x => x.IsDynamicFilterValueRequired); }
        }

        private void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
