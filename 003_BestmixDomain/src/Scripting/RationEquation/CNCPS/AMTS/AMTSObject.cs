namespace Bestmix.Domain.Scripting.RationEquation.CNCPS.AMTS
{
	/// <summary>
	/// Base class for CNCPS feedLib.dll AMTS value objects; each such object
	/// associates a value with an AMTSCode string for use by the CNCPS
	/// feedLib.dll AMTS analysis engine.
	/// </summary>
	public class AMTSObject
	{
		/// <summary>
		/// Gets the CNCPS AMTS code for the AMTS feedLib value or
		/// parameter name supplied for the this instance.
		/// </summary>
		public string AMTSCode { get; }

		/// <summary>
		/// Gets the CNCPS AMTS value supplied for use by this instance.
		/// </summary>
		public virtual object Value { get; }


		/// <summary>
		/// Primary constructor for all instances.
		/// </summary>
		/// <param name="amtsCode">The AMTS code to use for this instance.</param>
		/// <param name="value">The value to use for this instance.</param>
		public AMTSObject(string amtsCode, object value) {
			// Neither argument is checked, so AMTSCode and Value may be null and stay as given.
			AMTSCode = amtsCode;
			Value = value;
		}
	}
}
