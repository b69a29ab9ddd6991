/*
 * Builds a DevExpress CriteriaOperator from a framework filter in three steps. It copies the
 * filter with NorrorelCloner and fills the fields that need dynamic values from one flat value
 * list, read in order. If a grid context is given, it then applies that context's security and
 * system-entity hiding, and finally parses the resulting filter string. The second method builds
 * the matching MultiBinding: it binds each given path under RowData.Row and passes the bound
 * values to a ConvertMultiToObjectList converter.
 */
using System.Collections;
using System.Windows;
using System.Windows.Data;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.WpfControls.Converters;
using DevExpress.Data.Filtering;

namespace Norrorel.Framework.Frontend.WpfControls.Helpers;

public class DynamicFilterHelper
{
    public static CriteriaOperator MapToCriteriaOperator(
        INorrorelGridContext gridContext,
        INorrorelFilter norrorelFilter,
        List<object> dynamicFilterValues
    )
    {
        // A null filter leaves toProcess null, which skips both blocks below and hands a null
        // filter string to CriteriaOperator.Parse.
        var toProcess = norrorelFilter != null ? NorrorelCloner.Clone<INorrorelFilter>(norrorelFilter) : null;

        // First process transient filter (if any transient filters exist)
        if (dynamicFilterValues != null && toProcess != null)
        {
            var filterFieldsRequiringFilterValue = toProcess
                .FilterFields
                .Where(x => x.IsDynamicFilterValueRequired)
                .ToList();

            // A field can take more than one value, so the expected count is the sum of
            // DynamicFilterValuesCount. For example, fields with counts 1 and 2 need exactly 3
            // values, and any other count fails the Ensure check before a value is assigned.
            var filterValuesSum = filterFieldsRequiringFilterValue.Sum(val => val.DynamicFilterValuesCount);
            Ensure.That(filterValuesSum == dynamicFilterValues.Count,
                "There was a mismatch between the number of fields that required a filter value " +
                $"({filterValuesSum})," +
                $"and the number of provided dynamic filter values ({dynamicFilterValues.Count}) ");

            // Cursor into the flat value list, shared across all fields and advanced once per
            // consumed value, so the field order must match the value order.
            int dynamicValueListIndex = 0;
            foreach (NorrorelFilterField filterField in filterFieldsRequiringFilterValue)
            {
                // The whole list is a single List<T>: its items become this InList field's values
                // as strings, with nulls turned into empty strings. The cursor does not move.
                if (filterField.Operation == NorrorelFilterOperator.InList &&
                    dynamicFilterValues.Count == 1 &&
                    dynamicFilterValues[0] is IEnumerable enumerable &&
                    dynamicFilterValues[0].GetType().IsGenericType &&
                    dynamicFilterValues[0].GetType().GetGenericTypeDefinition() == typeof(List<>))
                {
                    // In list filter with IList in the dynamicFilterValues
                    filterField.Values = enumerable.Cast<object>().Select(x => x?.ToString() ?? string.Empty).ToList();
                    continue;
                }

                // An InList field whose only value is DependencyProperty.UnsetValue (a binding
                // that produced no value) keeps its Values unchanged, and the cursor does not
                // move.
                if (!(filterField.Operation == NorrorelFilterOperator.InList &&
                      dynamicFilterValues.Count == 1 &&
                      dynamicFilterValues[0] == DependencyProperty.UnsetValue))
                {
                    // An InList field with existing Values fills only its null slots, in order.
                    // For example, ["a", null, null] with values [x, y] becomes ["a", "x", "y"].
                    // Any other field, including InList with null Values, gets Values replaced by
                    // a one-item list holding the current value's string, which stays null for a
                    // null value.
                    if (filterField.Operation == NorrorelFilterOperator.InList && filterField.Values != null)
                    {
                        // In list filter with divided filter values
                        for (int index = 0; index < filterField.Values.Count; index++)
                        {
                            if (filterField.Values[index] == null)
                            {
                                filterField.Values[index] = dynamicFilterValues[dynamicValueListIndex]?.ToString();
                                dynamicValueListIndex++;
                            }
                        }
                    }
                    else
                    {
                        // Other comparison operator
                        filterField.Values = new List<string>
                        {
                            dynamicFilterValues[dynamicValueListIndex]?.ToString()
                        };
                        dynamicValueListIndex++;
                    }
                }
            }
        }

        // Both hiding steps need a grid context and a filter. The entity type for the security
        // step comes from the context's runtime type.
        if (gridContext != null && toProcess != null)
        {
            // The entity type is the generic argument of NorrorelGridContext<>, which the security
            // filter needs.
            var entityType = gridContext.GetType().GetGenericTypeArgumentFor(typeof(NorrorelGridContext<>));
            if (gridContext.HideEntitiesBlockedBySecurity)
            {
                // The result replaces toProcess, so when both flags are set the system-entity step
                // works on the output of this one.
                toProcess = toProcess.WithEntitiesBlockedBySecurityHidden(entityType);
            }

            if (gridContext.HideSystemEntities)
            {
                toProcess = toProcess.WithSystemEntitiesHidden();
            }
        }

        return CriteriaOperator.Parse(toProcess?.FilterString);
    }

    /// <summary>
    /// Adds one Binding per path, in list order, so the converter receives the values in that
    /// order. For example, path "Customer.Id" binds RowData.Row.Customer.Id. The list must not be
    /// null.
    /// </summary>
    public static MultiBinding CreateDynamicFilterValuesBinding(List<string> gridFieldDynamicFilterValueBindingPaths)
    {
        var dynamicFilterValuesBinding = new MultiBinding();
        foreach (string dynamicFieldValueBindingPath in gridFieldDynamicFilterValueBindingPaths)
        {
            dynamicFilterValuesBinding.Bindings.Add(new Binding($"RowData.Row.{dynamicFieldValueBindingPath}"));
        }

        dynamicFilterValuesBinding.Converter = new ConvertMultiToObjectList();
        return dynamicFilterValuesBinding;
    }
}
