/*
 * Gives equation scripts date helpers built on DateTime: making today's or a given date, reading
 * its parts, shifting it by days, months or years, and counting whole days between two dates.
 */
using System;
using Norrorel.Framework.Scripting.Wrappers;

namespace Bestmix.Domain.Equations
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public class EquationDateFunctions : NorrorelScriptFunctionExecutor
	{
		public EquationDateFunctions()
		{
			ScriptPropertyName = "DateFunctions";
		}

		public DateTime Today()
		{
			return DateTime.Today;
		}

		public DateTime Date(int year, int month, int day)
		{
			// An impossible combination, such as month 13 or 30 February, throws from the DateTime
			// constructor.
			return new DateTime(year, month, day);
		}

		public int Day(DateTime date)
		{
			return date.Day;
		}

		public int Month(DateTime date)
		{
			return date.Month;
		}

		public int Year(DateTime date)
		{
			return date.Year;
		}

		public int DayOfYear(DateTime date)
		{
			return date.DayOfYear;
		}

		/// <summary>
		/// Casts the DayOfWeek enum, so Sunday is 0 and Saturday is 6.
		/// </summary>
		public int DayOfWeek(DateTime date)
		{
			return (int)date.DayOfWeek;
		}

		public DateTime AddDays(DateTime date, int days)
		{
			return date.AddDays(days);
		}

		public DateTime AddMonths(DateTime date, int months)
		{
			return date.AddMonths(months);
		}

		public DateTime AddYears(DateTime date, int years)
		{
			return date.AddYears(years);
		}

		public int Subtract(DateTime date1, DateTime date2)
		{
			// Both dates are cut to midnight first, so 10 March 23:00 minus 9 March 01:00 gives 1;
			// the result is negative when date1 is earlier.
			return date1.Date.Subtract(date2.Date).Days;
		}
	}
}
