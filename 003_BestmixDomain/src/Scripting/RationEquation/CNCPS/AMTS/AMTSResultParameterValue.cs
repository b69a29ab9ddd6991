using Bestmix.Domain.Blobs;
using System;
using Bestmix.Domain.Equations.Converters;

namespace Bestmix.Domain.Scripting.RationEquation.CNCPS.AMTS
{
	/// <summary>
	/// An outgoing result value for an AMTS call against a CNCPS feedLib.dll AMTS analysis engine.
	/// </summary>
	public class AMTSResultParameterValue : AMTSParameterValue
	{
		/// <summary>
		/// Primary constructor for all instances.
		/// </summary>
		/// <param name="code">The AMTSCode for this instance.</param>
		/// <param name="parameterValue">The Parameter value from the Animal instance.</param>
		public AMTSResultParameterValue(string code, ParameterValue parameterValue) 
			: base(code, parameterValue) {
		}

		/// <summary>
		/// Updates the wrapped ParameterValue, logging the old and new value
		/// when logging is enabled.
		/// </summary>
		/// <param name="value">The value.</param>
		public override void Update(object value, IParameterValueScriptConverter parameterConverter, bool isLoggingEnabled, Action<string> logger) {
			// The old value is read before the write, so the log shows the value being replaced.
			if (isLoggingEnabled) {
				object oldValue = parameterConverter.ConvertGet(ParameterValue, "Value", ParameterValue, logger);
				logger($">Set 'Parameters.Value(\"{ParameterValue.ParameterCode}\") : '{value}' (oldValue: '{oldValue}')");
			}

			// The write happens whether or not logging is on; logging only adds the message above.
			parameterConverter.ConvertSet(ParameterValue, "Value", value, null);
		}
	}
}
