using Bestmix.Domain.Blobs;
using Norrorel.Framework.NorrorelEnums;
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Domain.Scripting.RationEquation.CNCPS.AMTS
{
	/// <summary>
	/// CNCPS feedLib.dll AMTS value parameter that associates an AMTSCode
	/// identifier with a parameter value so that the value can be supplied
	/// to the CNCPS feedLib.dll AMTS analysis engine.
	/// </summary>
	public class AMTSParameterValue
	{
		/// <summary>
		/// The AMTS codes whose values are converted to another data type.
		/// </summary>
		protected static FrozenDictionary<string, Type> _mismatchingDataTypeByAMTSCode
			= new Dictionary<string, Type> {
				{"DaysPreg", typeof(int)},
				{"DaysSinceCalving", typeof(int)},
				{"DaysToReachTargetBCS", typeof(int)},
				{"DaysInPeriod", typeof(int)},
				{"NumPositionChanges", typeof(int)},
				{"Rainfall", typeof(int)},
				{"CleanWool", typeof(int)}
			}.ToFrozenDictionary();

		/// <summary>
		/// Gets the parameter value represented by this instance.
		/// </summary>
		protected ParameterValue ParameterValue { get; }

		/// <summary>
		/// Gets the CNCPS AMTS code for the AMTS feedLib value or
		/// parameter name supplied for the this instance.
		/// </summary>
		public string AMTSCode { get; }

		/// <summary>
		/// Primary constructor for all instances.
		/// </summary>
		/// <param name="code">The AMTSCode for this instance.</param>
		/// <param name="parameterValue">The
		/// Parameter value from the Animal instance.</param>
		public AMTSParameterValue(string code, ParameterValue parameterValue)
		{
			AMTSCode = code;
			ParameterValue = parameterValue;
		}

		/// <summary>
		/// Does nothing in the base class; the wrapped parameter is not
		/// written back.
		/// </summary>
		/// <param name="value">The value to use.</param>
		/// <param name="parameterConverter">The parameter converter.</param>
		/// <param name="isLoggingEnabled">if<c>true</c> [is logging enabled].</param>
		/// <param name="logger">The logger.</param>
		public virtual void Update(object value, IParameterValueScriptConverter parameterConverter, bool isLoggingEnabled, Action<string> logger) {
		}

		/// <summary>
		/// Returns the value to send to the model: a field list goes through
		/// fieldListParameterConverter by its code, any other value through parameterConverter.
		/// Codes listed in _mismatchingDataTypeByAMTSCode are then converted to int.
		/// </summary>
		public virtual object GetValue(IParameterValueScriptConverter parameterConverter, Action<string> logger, Func<string, string, string> fieldListParameterConverter) {
			object value;
			if (this.ParameterValue.HasValue) {
				// Assumes a field list value is a ParameterListValue; any other type would make
				// the cast yield null and the Code read fail.
				if (this.ParameterValue.IsFieldList) {
					//PI208035: Handling field list
					string fieldListValue = (this.ParameterValue.Value as ParameterListValue).Code;
					value = fieldListParameterConverter(this.AMTSCode, fieldListValue);
				}
				else {
					value = parameterConverter.ConvertGet(this.ParameterValue, "Value", this.ParameterValue.Value, logger);
				}

				// Convert.ChangeType to int rounds half to even, so 2.5 becomes 2 and 3.5 becomes
				// 4, and it throws when the converted value is null or not convertible.
				if (_mismatchingDataTypeByAMTSCode.TryGetValue(AMTSCode, out Type newDataType))
					value = Convert.ChangeType(value, newDataType);
			} else {
				//PI95050: A parameter without a value is false when boolean, null otherwise
				value = this.ParameterValue.DataType == NorrorelDataType.Bool ? false : null;
			}

			return value;
		}
	}
}
