/*
 * Holds parameter definitions and a collection of their values, and applies changes to a value
 * through ParameterValueHelper before rerunning the dependent parameter expressions. Almost every
 * setter here funnels into CalculateExpressions, which asks ParameterExpressionsCalculator which
 * parameters the change affects. It then refreshes the visual values of those entries and reports
 * their ids back. The two-argument constructor leaves the value collection unset, so
 * SetParameterValues must be called before any method that reads or writes values.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Parameter = Bestmix.Domain.DomainObjects.Parameter;

namespace Bestmix.Business.Calculation
{
	public class ParameterCalculator
	{
		private readonly ParameterValueHelper _parameterValueHelper;
		private readonly IEnumerable<IParameter> _parameters;
		/// <summary>
		/// Not readonly, because SetParameterValues can replace the collection after construction.
		/// </summary>
		private IOverwritableCollection<ParameterValue> _parameterValues;
		private readonly ParameterExpressionsCalculator _parameterExpressionsCalculator;

		public ParameterCalculator(ParameterValueHelper parameterValueHelper, IEnumerable<IParameter> parameters, IOverwritableCollection<ParameterValue> parameterValues)
		{
			_parameterValueHelper = parameterValueHelper;
			_parameters = parameters;
			_parameterExpressionsCalculator = new ParameterExpressionsCalculator(_parameters);
			_parameterValues = parameterValues;
		}

		public ParameterCalculator(ParameterValueHelper parameterValueHelper, IEnumerable<IParameter> parameters)
		{
			_parameterValueHelper = parameterValueHelper;
			_parameters = parameters;
			_parameterExpressionsCalculator = new ParameterExpressionsCalculator(_parameters);
		}

		public void SetParameterValues(IOverwritableCollection<ParameterValue> parameterValues)
		{
			_parameterValues = parameterValues;

		}
		/// <summary>
		/// Linear search over the definitions; returns null when no parameter has that id.
		/// </summary>
		public IParameter Parameter(int parameterId)
		{
			return _parameters.FirstOrDefault(x => x.Id == parameterId);
		}

		/// <summary>
		/// Values are looked up by the parameter id converted to a string as the domain key.
		/// </summary>
		public ParameterValue ParameterValue(int parameterId)
		{
			return _parameterValues.GetByDomainKey(parameterId.ToString());
		}

		public void CalculateAndSetVisualValue(ParameterValue parameterValue)
		{
			_parameterValueHelper.CalculateAndSetVisualValues(parameterValue);
		}

		/// <summary>
		/// Converts the value to a visual value without setting anything importend. Only needed for tableparameters right now.
		/// </summary>
		public object GetVisualValueForValue(TableParameterCellValue parameterValue)
		{
			return _parameterValueHelper.GetVisualValueForValue(parameterValue.DataTypeName, parameterValue.Value, parameterValue.Parameter);
		}


		/// <summary>
		/// This overload and the three after it all route to the private SetVisualValue. The ones
		/// without a bool always recalculate expressions; the ones without an out parameter discard
		/// the list of affected ids.
		/// </summary>
		public void SetVisualValue(ParameterValue parameterValue, object visualValue, ParameterType parameterType = ParameterType.Value)
		{
			SetVisualValue(parameterValue, visualValue, calculateExpressions: true, out _, parameterType);
		}

		public void SetVisualValue(ParameterValue parameterValue, object visualValue, ParameterType parameterType, out List<int> calculatedParametersByExpressions)
		{
			SetVisualValue(parameterValue, visualValue, calculateExpressions: true, out calculatedParametersByExpressions, parameterType);
		}

		public void SetVisualValue(ParameterValue parameterValue, object visualValue, bool calculateExpressions, ParameterType parameterType = ParameterType.Value)
		{
			SetVisualValue(parameterValue, visualValue, calculateExpressions, out _, parameterType);
		}

		public void SetVisualValue(ParameterValue parameterValue, object visualValue, bool calculateExpressions, ParameterType parameterType, out List<int> calculatedParametersByExpressions)
		{
			SetVisualValue(parameterValue, visualValue, calculateExpressions, out calculatedParametersByExpressions, parameterType);
		}

		//TaleParameter
		public void SetVisualValue(TableParameterCellValue parameterValue, object visualValue, out List<int> calculatedParametersByExpressions)
		{
			_parameterValueHelper.SetVisualValue(parameterValue, visualValue);
			CalculateExpressions(parameterValue.Parameter, out calculatedParametersByExpressions);
		}


		public void SetValue(ParameterValue parameterValue, object value)
		{
			SetValue(parameterValue, value, out _);
		}

		/// <summary>
		/// The raw Value is written first, and the visual value is derived from it before dependent
		/// expressions run, so they see a consistent pair.
		/// </summary>
		public void SetValue(ParameterValue parameterValue, object value, out List<int> calculatedParametersByExpressions)
		{
			parameterValue.Value = value;
			parameterValue.VisualValue = _parameterValueHelper.GetVisualValueForValue(parameterValue.ParameterId, parameterValue.DataType, value);
			CalculateExpressions(parameterValue.Parameter, out calculatedParametersByExpressions);
		}

		/// <summary>
		/// A missing value is created with only ParameterId set and added to the collection, so the
		/// next lookup finds it.
		/// </summary>
		public ParameterValue GetOrCreateParameterValue(int parameterId)
		{
			var parameterValue = ParameterValue(parameterId);
			if(parameterValue == null)
			{
				parameterValue = new ParameterValue { ParameterId = parameterId };
				_parameterValues.Add(parameterValue);
			}
			return parameterValue;
		}

		/// <summary>
		/// When calculateExpressions is false, the out list is empty rather than null, so callers
		/// can iterate it unconditionally.
		/// </summary>
		public void SetValueForTypeAndCalculateVisualValue(ParameterValue parameterValue, object value, ParameterType parameterType, bool calculateExpressions, out List<int> calculatedParametersByExpressions)
		{
			_parameterValueHelper.SetValueForTypeAndCalculateVisualValue(parameterValue, value, parameterType);
			if (calculateExpressions)
				CalculateExpressions(parameterValue.Parameter, out calculatedParametersByExpressions);
			else
				calculatedParametersByExpressions = new List<int>();
		}

		public void CalculateExpressions(IParameter parameter, out List<int> calculatedParametersByExpressions)
		{
			// Only entries whose ParameterId is in the affected set get their visual values
			// recalculated. For example, affected ids {3, 4} refresh the values for parameters 3
			// and 4 and return [3, 4].
			var affectedIds = _parameterExpressionsCalculator.CalculateExpressions(_parameterValues, parameter);
			if ((affectedIds.Any()))
				_parameterValues.Where(x=> affectedIds.Contains(x.ParameterId)).ForEach(_parameterValueHelper.CalculateAndSetVisualValues);
			calculatedParametersByExpressions = affectedIds.ToList();
		}

		/// <summary>
		/// Shared body of the public SetVisualValue overloads; the visual value is converted and
		/// stored by the helper for the given parameter type.
		/// </summary>
		private void SetVisualValue(ParameterValue parameterValue, object visualValue, bool calculateExpressions, out List<int> calculatedParametersByExpressions, ParameterType parameterType)
		{
			_parameterValueHelper.SetVisualValue(parameterValue, visualValue, parameterType);
			if (calculateExpressions)
				CalculateExpressions(parameterValue.Parameter, out calculatedParametersByExpressions);
			else
				calculatedParametersByExpressions = new List<int>();
		}
	}
}
