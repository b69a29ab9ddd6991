/*
 * Describes one formula parameter: its name, whether it is required or quoted, and which methods
 * and life-cycle stages it applies to. Every constructor forwards to the five-argument one and
 * fills omitted stages with an empty array and omitted flags with false. An empty array acts as a
 * wildcard.
 */
using System;

namespace Bestmix.Business.Equations
{
	internal class FormulaParam
	{
		public string Parameter { get; set; }
		public string[] LifeCycleStages { get; set; }
		public bool Required { get; set; }
		public bool Quoted { get; set; }
		public string[] Methods { get; set; }

		/// <summary>
		/// True when the method is listed or no methods are listed, so a parameter built with no
		/// methods accepts any method.
		/// </summary>
		public bool EligibleForMethod(string method)
		{
			return Methods.Contains(method) || Methods.Length == 0;
		}

		public bool EligibleForLifeCycleStage(string stage)
		{
			return LifeCycleStages.Contains(stage) || LifeCycleStages.Length == 0;
		}

		public FormulaParam(string parameter, string[] lifeCycleStages, bool required, bool quoted, params string[] methods)
		{
			Parameter = parameter;
			LifeCycleStages = lifeCycleStages;
			Required = required;
			Quoted = quoted;
			Methods = methods;
		}

		public FormulaParam(string parameter, bool required, bool isQuoted, params string[] methods)
			: this(parameter, [], required, isQuoted, methods)
		{

		}

		/// <summary>
		/// No methods are passed, so Methods becomes an empty array and this parameter is eligible
		/// for every method.
		/// </summary>
		public FormulaParam(string parameter, string[] lifeCycleStages, bool required)
			: this(parameter, lifeCycleStages, required, false)
		{

		}

		public FormulaParam(string parameter, params string[] methods)
			: this(parameter, [], false, false, methods)
		{

		}

		public FormulaParam(string parameter, bool required, params string[] methods)
			: this(parameter, [], required, false, methods)
		{

		}

		public FormulaParam(string parameter, string[] lifeCycleStages, bool required, params string[] methods)
			: this(parameter, lifeCycleStages, required, false, methods)
		{

		}
	}
}
