/*
 * Bundles material, consolidated material, external material and nutrient constraints with
 * parameter values, push and pull settings, and a recipe-version flag. Together these are the
 * input for looking up ids tied to those constraints.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.PushPull;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
	public class GetFFIdsForConstraintsArg : CustomFunctionArgument
	{
		/// <summary>
		/// Every argument is stored as passed, without null checks.
		/// </summary>
		public GetFFIdsForConstraintsArg(MaterialConstraintCollection materialConstraints, ConsolidatedMaterialConstraintCollection consolidatedMaterialConstraints, ExternalMaterialConstraintCollection externalMaterialConstraints, NutrientConstraintCollection nutrientConstraints, ParameterValueCollection parameterValues, FormulaPushPullSettings settings, bool useRecipeVersions)
		{
			MaterialConstraints = materialConstraints;
			ConsolidatedMaterialConstraints = consolidatedMaterialConstraints;
			ExternalMaterialConstraints = externalMaterialConstraints;
			NutrientConstraints = nutrientConstraints;
			ParameterValues = parameterValues;
			Settings = settings;
			UseRecipeVersions = useRecipeVersions;
		}

		/// <summary>
		/// Public setters allow a caller to replace any collection after construction.
		/// </summary>
		public MaterialConstraintCollection MaterialConstraints { get; set; }
		public ConsolidatedMaterialConstraintCollection ConsolidatedMaterialConstraints { get; set; }
		public ExternalMaterialConstraintCollection ExternalMaterialConstraints { get; set; }
		public NutrientConstraintCollection NutrientConstraints { get; set; }
		public ParameterValueCollection ParameterValues { get; set; }
		public FormulaPushPullSettings Settings { get; set; }
		public bool UseRecipeVersions { get; set; }
	}
}
