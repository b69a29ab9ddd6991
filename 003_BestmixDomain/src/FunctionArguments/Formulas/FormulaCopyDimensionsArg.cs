/*
 * Describes a dimension copy: one optional source dimension, the source recipes, per-target
 * settings, a lock group id and a reason for change. Each target setting chooses which of five
 * kinds of data to copy. Each recipe and target setting has its own warning and error lists. A
 * separate result type lists the ids of recipes that hit an unexpected exception.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class FormulaCopyDimensionsArg : CustomFunctionArgument
	{
		/// <summary>
		/// Nullable, so a caller can give no source dimension.
		/// </summary>
		public int? SourceDimensionId { get; set; }
		public List<FormulaCopyDimensionsRecipeSettings> SourceRecipeSettings { get; set; }
		public List<FormulaCopyDimensionsTargetDimensionSetting> TargetDimensionSettings { get; set; }
		public int EntityLockGroupId { get; set; }

		public string ReasonForChange { get; set; }

		public FormulaCopyDimensionsArg()
		{
		}
	}

	public class FormulaCopyDimensionsTargetDimensionSetting
	{
		public int TargetDimensionId { get; set; }

		public bool CopyParameters { get; set; }
		public bool CopyCompositionConstraints { get; set; }
		public bool CopyCompositionValues { get; set; }
		public bool CopyAnalysisConstraints { get; set; }
		public bool CopyAnalysisValues { get; set; }

		/// <summary>
		/// Get-only and created empty with each instance, so callers add messages to the list
		/// rather than replace it.
		/// </summary>
		public List<string> Warnings { get; } = new List<string>();
		public List<string> Errors { get; } = new List<string>();

		/// <summary>
		/// Builds a setting for the given target dimension with all five copy flags set to true. A
		/// setting made with an object initializer instead starts with every flag false.
		/// </summary>
		public static FormulaCopyDimensionsTargetDimensionSetting CreateCopyAllSetting(int targetDimensionId)
		{
			return new FormulaCopyDimensionsTargetDimensionSetting
			{
				TargetDimensionId = targetDimensionId,
				CopyParameters = true,
				CopyCompositionConstraints = true,
				CopyCompositionValues = true,
				CopyAnalysisConstraints = true,
				CopyAnalysisValues = true
			};
		}
	}

	public class FormulaCopyDimensionsRecipeSettings
	{
		public int SourceRecipeId { get; set; }
		public List<string> Warnings { get; } = new List<string>();
		public List<string> Errors { get; } = new List<string>();
	}

	public class FormulaCopyDimensionsResult : CustomFunctionArgument
	{
		/// <summary>
		/// Starts as an empty list, so callers can add ids without a null check.
		/// </summary>
		public List<int> RecipeIdsHavingUnexpectedException { get; set; } = new List<int>();
	}
}
