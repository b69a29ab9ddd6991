using System;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Scripting.Wrappers;

namespace Bestmix.Domain.Equations
{
	/// <summary>
	/// Registered with an empty property name, so scripts call these functions without a prefix.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class EquationFunctions : NorrorelScriptFunctionExecutor
	{
		private readonly bool _runsInEditor;

		public EquationFunctions(bool runsInEditor)
		{
			_runsInEditor = runsInEditor;
			ScriptPropertyName = string.Empty;
		}

		static bool IsNum(object a)
		{
			// Only double, float and int count as numbers; decimal, long and numeric strings do
			// not.
			return a is double || a is float || a is int;
		}

		public double Max(object a, object b)
		{
			// If one argument is not numeric, the other one is returned; if neither is, 0 is
			// returned.
			return (IsNum(a) && IsNum(b))
				? Math.Max(Convert.ToDouble(a), Convert.ToDouble(b))
				: (IsNum(a) ? Convert.ToDouble(a) : (IsNum(b) ? Convert.ToDouble(b) : 0.0));
		}

		public double Min(object a, object b)
		{
			return (IsNum(a) && IsNum(b))
				? Math.Min(Convert.ToDouble(a), Convert.ToDouble(b))
				: (IsNum(a) ? Convert.ToDouble(a) : (IsNum(b) ? Convert.ToDouble(b) : 0.0));
		}

		public bool DblEqual(object a, object b)
		{
			if (a == null && b == null)
				return true;
			// Equal within 1e-6, so 0.1+0.2 equals 0.3. Null compared with a number gives false.
			return (IsNum(a) && IsNum(b)) ? Math.Abs(Convert.ToDouble(a) - Convert.ToDouble(b)) < 0.000001 : false;
		}

		public double? Divide(object a, object b)
		{
			// A null argument gives null, while a zero divisor or a non-numeric argument gives 0.0
			// instead of infinity.
			return (a == null || b == null) ? null : (IsNum(a) && IsNum(b)) ? (DblEqual(b, 0.0) ? 0.0 : Convert.ToDouble(a) / Convert.ToDouble(b)) : 0.0;
		}

		/// <summary>
		/// The Std.Round(x,d) function is defined as follows: [To d decimal digits after the decimal point x is rounded towards the nearest multiple of 10-d.].
		/// If the fraction part of x has more than d decimal digits, it is rounded towards that multiple, which is nearest to x.
		/// When the fraction part of x exactly half-way between two multiples of 10-d, the multiple which is further from zero is chosen.
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public double StdRound(object a, int b)
		{
			if (!IsNum(a))
				return 0;
			// Halves round away from zero, so 2.5 gives 3 and -2.5 gives -3.
			return Convert.ToDouble(a).Round(b, MidpointRounding.AwayFromZero);
		}

		public double Ln(object a)
		{
			if (!IsNum(a))
				return 0;
			// Zero gives -Infinity and a negative argument gives NaN; neither throws.
			return Math.Log(Convert.ToDouble(a), Math.E);//base e
		}

		public double Log10(object a)
		{
			if (!IsNum(a))
				return 0;
			return Math.Log(Convert.ToDouble(a), 10);//base 10
		}

		public double SafeDbl(object a)
		{
			return a.ToDouble();
		}

		public void EnableLogging()
		{
			// Switches logging for the whole runtime, including every later script that shares it.
			Runtime.IsLoggingEnabled = true;
		}

		public void DisableLogging()
		{
			Runtime.IsLoggingEnabled = false;
		}

		public bool RunsInEditor => _runsInEditor;
	}
}
