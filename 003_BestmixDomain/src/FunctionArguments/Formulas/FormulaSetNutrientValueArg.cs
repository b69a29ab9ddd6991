/*
 * Carries a request to change one or more nutrient constraint values within a named analysis set.
 * Callers either pass one nutrient through the first constructor, which wraps it in a one-element
 * ValueArgs list, or pass a prepared list through the second. Each ValueArg pairs a nutrient id
 * and constraint type name with an untyped new value and optional framework constraint data.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaSetNutrientValueArg : CustomFunctionArgument
	{
		/// <summary>
		/// Leaves every property at its default, so ValueArgs is null until assigned.
		/// </summary>
		public FormulaSetNutrientValueArg() { }

		/// <summary>
		/// UpdateClones and DisableCalculateAnalysis stay false here; only the list constructor
		/// sets UpdateClones.
		/// </summary>
		public FormulaSetNutrientValueArg(string bestmixAnalysisSetName, int nutrientId, string fieldName, string constraintTypeName, object newValue, NutrientConstraint frameworkNutrientConstraint = null, bool isFrameworkValueOverwritten = false)
		{
			FieldName = fieldName;
			ValueArgs = new List<ValueArg>() { new ValueArg() { NutrientId = nutrientId, ConstraintTypeName = constraintTypeName, NewValue = newValue, FrameworkNutrientConstraint = frameworkNutrientConstraint, IsFrameworkValueOverwritten = isFrameworkValueOverwritten } };
			BestmixAnalysisSetName = bestmixAnalysisSetName;
		}

		/// <summary>
		/// The list is stored by reference, so later changes by the caller show through ValueArgs.
		/// </summary>
		public FormulaSetNutrientValueArg(string bestmixAnalysisSetName, string fieldName, List<ValueArg> valueArgs, bool updateClones)
		{
			BestmixAnalysisSetName = bestmixAnalysisSetName;
			FieldName = fieldName;
			ValueArgs = valueArgs;
			UpdateClones = updateClones;
		}

		public string BestmixAnalysisSetName { get; set; }
		public string FieldName { get; set; }
		public List<ValueArg> ValueArgs { get; set; }
		/// <summary>
		/// No constructor sets this, so it stays false unless assigned afterwards.
		/// </summary>
		public bool DisableCalculateAnalysis { get; set; }
		public bool UpdateClones { get; set; }

		public class ValueArg
		{
			public int NutrientId { get; set; }
			public string ConstraintTypeName { get; set; }
			public object NewValue { get; set; }
			public NutrientConstraint FrameworkNutrientConstraint { get; set; }
			public bool IsFrameworkValueOverwritten { get; set; }
		}
	}
}
