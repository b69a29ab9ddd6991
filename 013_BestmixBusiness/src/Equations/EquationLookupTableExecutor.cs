/*
 * Finds a lookup table by id and writes one of its result rows into the shared parameter values,
 * logging each change to the script output log. When a nutrient callback is given, the row's
 * nutrient constraint values are also passed to it. A row whose inputs all match the current
 * parameter values is used first. Failing that, a table with one numeric input and numeric results
 * is interpolated linearly between the two rows that bracket the current input, or the first or
 * last row is used when the input lies outside the table. Results are set through the parameter
 * calculator, which reports which parameters its expressions recalculated so they can be logged
 * too.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Scripting.Wrappers;
using Norrorel.Framework.Core;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Business.Calculation;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Equations;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Business.Equations
{
    /// <summary>
    /// Exposed to COM; the executor writes all its messages through the inherited
    /// AppendToOutputLog.
    /// </summary>
    [ComVisible(true)]
    public class EquationLookupTableExecutor: NorrorelScriptFunctionExecutor, IEquationLookupTableExecutor
    {
        /// <summary>
        /// Called once per ExecuteLookupTable with the requested id.
        /// </summary>
        private readonly Func<int, LookupTable> _lookupTableGetter;
        private readonly ParameterCalculator _parameterCalculator;
        /// <summary>
        /// Read to match input values and changed in place: result values are set on it, and
        /// missing result parameters are added to it.
        /// </summary>
        private readonly ParameterValueCollection _parameters;
        /// <summary>
        /// Optional; when null, nutrient constraint values of the chosen row are ignored but
        /// parameter results are still applied.
        /// </summary>
        private readonly Action<int, BestmixFormulaNutrientValueType, BestmixNutrientConstraintProperty, object> _setNutrientValue;

        public EquationLookupTableExecutor(Func<int, LookupTable> lookupTableGetter, ParameterCalculator parameterCalculator, ParameterValueCollection parameters,
                                           Action<int, BestmixFormulaNutrientValueType, BestmixNutrientConstraintProperty, object> setNutrientValue)
        {
            _lookupTableGetter = lookupTableGetter;
            _parameterCalculator = parameterCalculator;
            _parameters = parameters;
            _setNutrientValue = setNutrientValue;
            ScriptPropertyName = "";
        }

        /// <summary>
        /// Returns false only when neither an exact match nor interpolation gives a row; otherwise
        /// every result parameter and constraint of that row is applied and true is returned.
        /// </summary>
        public bool ExecuteLookupTable(int id)
        {
            AppendToOutputLog($"ExecuteLookupTable({id})");

            var lookupTable = _lookupTableGetter(id);
            // An exact row match always wins; interpolation is tried only when no row matches.
            var parameterValues = FindMatchingParameterValues(lookupTable) ?? InterpolateParameterValues(lookupTable);
            if (parameterValues == null)
            {
                AppendToOutputLog("> No matching input parameters found.");
                return false;
            }

            foreach (var resultParameterValue in parameterValues.ResultParameterValues)
            {
                // A result parameter with no value in the collection yet is created and added, so
                // SetValue always has a target.
                var parameterValue = _parameters.GetByDomainKey(resultParameterValue.DomainKey);
                if (parameterValue == null)
                {
                    parameterValue = new ParameterValue(resultParameterValue.ParameterId);
                    _parameters.Add(parameterValue);
                }

                if (parameterValue.VisualValue == null)
                {
                    // Set visual value so we can use it for the log
                    _parameterCalculator.CalculateAndSetVisualValue(parameterValue);
                }

                // Captured before SetValue so the log can show old and new value side by side.
                var oldValue = parameterValue.VisualValue;
                // SetValue also returns the ids of parameters that expressions recalculated as a
                // result of this change.
                _parameterCalculator.SetValue(parameterValue, resultParameterValue.Value, out var parameterIdsCalculatedByExpressions);

                AppendToOutputLog($"> Parameter(\"{parameterValue.ParameterCode}\") was set to {parameterValue.VisualValue} (oldValue: '{oldValue}').");

                LogCalculatedParametersByExpressions(parameterIdsCalculatedByExpressions);
            }

            if (_setNutrientValue != null)
            {
                foreach (var nutrientConstraintValue in parameterValues.NutrientConstraintValues)
                {
                    var nutrientId = nutrientConstraintValue.NutrientConstraint.NutrientId;
                    var constraintType = nutrientConstraintValue.NutrientConstraint.ConstraintType;

                    _setNutrientValue(nutrientId, constraintType, nutrientConstraintValue.NutrientConstraint.ConstraintField, nutrientConstraintValue.Value);
                }
            }

            return true;
        }

        /// <summary>
        /// For each recalculated id, the visual value is refreshed before it is logged; ids for
        /// which the calculator returns no parameter or value are skipped without a message.
        /// </summary>
        private void LogCalculatedParametersByExpressions(List<int> calculatedParametersByExpressions)
        {
            if (calculatedParametersByExpressions.Any())
            {
                AppendToOutputLog(">> Expressions calculated:");
                foreach (var parameterId in calculatedParametersByExpressions)
                {
                    var equationParameter = _parameterCalculator.Parameter(parameterId);
                    var parameterValueEquationExpression = _parameterCalculator.ParameterValue(parameterId);

                    if (equationParameter != null && parameterValueEquationExpression != null)
                    {
                        _parameterCalculator.CalculateAndSetVisualValue(parameterValueEquationExpression);
                        AppendToOutputLog($">> Parameter.Value(\"{equationParameter.Code}\") was set to {parameterValueEquationExpression.VisualValue}");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first row in table order whose inputs all match, so later rows that also
        /// match are never used.
        /// </summary>
        private LookupTableParameterValues FindMatchingParameterValues(LookupTable lookupTable)
        {
            foreach (var parameterValues in lookupTable.Parameters.ParameterValues)
            {
                if (DoInputParametersMatch(parameterValues))
                {
                    return parameterValues;
                }
            }

            return null;
        }

        private LookupTableParameterValues InterpolateParameterValues(LookupTable lookupTable)
        {
            if (!IsInterpolationPossible(lookupTable))
            {
                return null;
            }

            // Single() is safe here because IsInterpolationPossible has already required exactly
            // one input parameter; a fresh ParameterValue is built only to get the domain key to
            // look up.
            var inputParameterValue = _parameters.GetByDomainKey(new ParameterValue(lookupTable.Parameters.InputParameterIds.EntityIds.Single()).DomainKey);
            // With no current input value there is nothing to interpolate from, so
            // ExecuteLookupTable ends up returning false.
            if (inputParameterValue?.Value == null)
            {
                return null;
            }

            // Rows are sorted ascending by their input value; a value that is not a double becomes
            // null, and nulls sort before every number.
            var allLookupValuesByInputParameter = lookupTable.Parameters.ParameterValues.Select(x => Tuple.Create(x.InputParameterValues.Single().Value as double?, x)).OrderBy(x => x.Item1).ToList();

            double? parameterValueAsDouble = inputParameterValue.Value as double?;
            LookupTableParameterValues lowerBound = null;
            LookupTableParameterValues upperBound = null;

            // Find lower and upper bound values
            foreach (var lookupValueByParameterValue in allLookupValuesByInputParameter)
            {
                // The comparison is strict, so a row equal to the input becomes the upper bound.
                // With rows 10, 20, 30 and input 25, the lower bound is 20 and the upper bound is
                // 30; input 10 or 5 stops at the first row with no lower bound; input 35 leaves no
                // upper bound.
                if (parameterValueAsDouble > lookupValueByParameterValue.Item1)
                {
                    lowerBound = lookupValueByParameterValue.Item2;
                }
                else
                {
                    upperBound = lookupValueByParameterValue.Item2;
                    break;
                }
            }

            if (lowerBound == null)
            {
                // lowerBound could not be determined, for example never found a greater input value. Return any ParameterValues that is available.
                return allLookupValuesByInputParameter.First().Item2;
            }

            // Rows without a numeric input are skipped when choosing the last row.
            if (upperBound == null)
            {
                // upperBound could not be determined, for example input value is greater than any input value in the lookup table. Return the last ParameterValues.
                return allLookupValuesByInputParameter.Last(x => x.Item1.HasValue).Item2;
            }

            // This new row holds only interpolated results and constraints; its input values are
            // left empty because ExecuteLookupTable never reads them.
            var intermediatValues = new LookupTableParameterValues();

            // Interpolate lookup value results
            foreach (var resultParameterId in lookupTable.Parameters.ResultParameterIds.EntityIds)
            {
                var resultParameterValue = new ParameterValue(resultParameterId);
                // A result that is not a double becomes null, and the lifted nullable arithmetic
                // in Interpolate then yields null for that parameter.
                var lowerBoundResult = lowerBound.ResultParameterValues.GetByDomainKey(resultParameterValue.DomainKey).Value as double?;
                var upperBoundResult = upperBound.ResultParameterValues.GetByDomainKey(resultParameterValue.DomainKey).Value as double?;

                // Example: between rows 20→100 and 30→140 with input 25, the result is 100 + (25 −
                // 20) × ((140 − 100) / (30 − 20)) = 120.
                resultParameterValue.Value = Interpolate(parameterValueAsDouble, lowerBound, upperBound, lowerBoundResult, upperBoundResult);

                intermediatValues.ResultParameterValues.Add(resultParameterValue);
            }

            // Interpolate nutrient constraints
            foreach (var nutrientConstraint in lookupTable.Parameters.NutrientConstraints)
            {
                // Constraints are interpolated exactly like result parameters, keyed by the
                // constraint's domain key.
                var nutrientConstraintValue = new LookupTableNutrientConstraintValue(nutrientConstraint);

                var lowerBoundResult = lowerBound.NutrientConstraintValues.GetByDomainKey(nutrientConstraintValue.DomainKey).Value as double?;
                var upperBoundResult = upperBound.NutrientConstraintValues.GetByDomainKey(nutrientConstraintValue.DomainKey).Value as double?;

                nutrientConstraintValue.Value = Interpolate(parameterValueAsDouble, lowerBound, upperBound, lowerBoundResult, upperBoundResult);

                intermediatValues.NutrientConstraintValues.Add(nutrientConstraintValue);
            }

            AppendToOutputLog("> Interpolated values calculated.");

            return intermediatValues;
        }

        /// <summary>
        /// Calculates interpolated value between the lowerBoundValue and upperBoundValue.
        /// interpolatedResult = lowerBoundResult + ((parameterValueAsDouble - lowerBoundParameterValue) * ((upperBoundResult - lowerBoundResult) / (upperBoundParameterValue - lowerBoundParameterValue)))
        /// </summary>
        private static double? Interpolate(double? parameterValueAsDouble, LookupTableParameterValues lowerBound, LookupTableParameterValues upperBound, double? lowerBoundResult, double? upperBoundResult)
        {
            // The lower bound's input is strictly below the current value and the upper bound's is
            // at or above it, so the denominator is never zero; any null operand makes the whole
            // result null.
            var lowerBoundParameterValue = lowerBound.InputParameterValues.Single().Value as double?;
            var upperBoundParameterValue = upperBound.InputParameterValues.Single().Value as double?;

            return lowerBoundResult + ((parameterValueAsDouble - lowerBoundParameterValue) * ((upperBoundResult - lowerBoundResult) / (upperBoundParameterValue - lowerBoundParameterValue)));
        }

        /// <summary>
        /// All four conditions must hold; if any fails, no interpolation is attempted and only an
        /// exact match can succeed.
        /// </summary>
        private bool IsInterpolationPossible(LookupTable lookupTable)
        {
            // Must only have one input parameter
            if (lookupTable.Parameters.InputParameterIds.EntityIds.Count == 1)
            {
                // Input parameter must have numeric datatype
                if (lookupTable.Parameters.InputParameterIds.ListObjects.All(x => ((ListParameter)x).DataTypeName == NorrorelDataType.Numeric.Name))
                {
                    // Result parameters must have numeric datatype
                    if (lookupTable.Parameters.ResultParameterIds.ListObjects.All(x => ((ListParameter)x).DataTypeName == NorrorelDataType.Numeric.Name))
                    {
                        // No constraint field can have Use
                        if (!lookupTable.Parameters.NutrientConstraints.Any(x => x.ConstraintFieldName == BestmixNutrientConstraintProperty.Use.Name))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Every input of the row must match; a row with no inputs therefore matches at once.
        /// </summary>
        private bool DoInputParametersMatch(LookupTableParameterValues parameterValues)
        {
            foreach (var inputParameterValue in parameterValues.InputParameterValues)
            {
                // An input the collection lacks is compared against a new, empty value, which
                // fails for numeric inputs and matches only a row input that also has no value.
                var parameterValueSystem = _parameters.GetByDomainKey(inputParameterValue.DomainKey) ?? new ParameterValue(inputParameterValue.ParameterId);
                if (!DoValuesMatch(inputParameterValue, parameterValueSystem))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Parameters of different data types never match, even when their values are equal.
        /// </summary>
        private bool DoValuesMatch(ParameterValue left, ParameterValue right)
        {
            // Datatypes must match
            if (left.DataTypeName != right.DataTypeName) return false;

            // If we know its a number value, we compare the values as doubles within a tolerance
            if (left.DataTypeName == NorrorelDataType.Numeric.Name ||
                left.DataTypeName == NorrorelDataType.Price.Name)
            {
                // Numeric and price values count as equal within 1e-06, so 2.0000004 matches 2.0;
                // a missing value on either side never matches.
                var leftNumber = left.Value as double?;
                var rightNumber = right.Value as double?;

                if (!leftNumber.HasValue || !rightNumber.HasValue) return false;

                if (!leftNumber.EqualsWithinTolerance(rightNumber, 1e-06)) return false;
            }
            else
            {
                // If we have one of the values but not the other we considering it not matching
                if (left.HasValue != right.HasValue) return false;

                // Boxed Equals compares type and value, so equal numbers stored as different
                // runtime types do not match.
                if (left.HasValue && !left.Value.Equals(right.Value)) return false;
            }

            return true;
        }
    }
}
