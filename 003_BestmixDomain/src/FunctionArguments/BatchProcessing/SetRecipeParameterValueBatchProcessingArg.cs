/*
 * Carries one field value to apply to many recipe parameters in batch processing, together with
 * the parameter type and an optional framework parameter value.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Enums;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
	public class SetRecipeParameterValueBatchProcessingArg:CustomFunctionArgument
	{
		public SetRecipeParameterValueBatchProcessingArg(List<RecipeParameterWithFrameworkValueOverwritten> recipeParametersWithFrameworkValueOverwritten, ParameterType parameterType, object fieldValue, ParameterValue frameworkParameterValue = null)
		{
			RecipeParametersWithFrameworkValueOverwritten = recipeParametersWithFrameworkValueOverwritten;
			ParameterType = parameterType;
			FieldValue = fieldValue;
			FrameworkParameterValue = frameworkParameterValue;
		}

		public List<RecipeParameterWithFrameworkValueOverwritten> RecipeParametersWithFrameworkValueOverwritten { get; set; }
		public ParameterType ParameterType { get; set; }
		/// <summary>
		/// Typed object, so this one argument can hold a value for any parameter type.
		/// </summary>
		public object FieldValue { get; set; }
		/// <summary>
		/// Null when omitted. The private setter means only the constructor can assign it.
		/// </summary>
		public ParameterValue FrameworkParameterValue { get; private set; }
	}
}
