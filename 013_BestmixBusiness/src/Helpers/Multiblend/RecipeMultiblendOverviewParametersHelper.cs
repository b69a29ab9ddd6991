/*
 * Reads and writes recipe parameter values in a multiblend dimension's formulas. The read builds
 * one overview row per distinct recipe model, with one value per requested parameter. The write
 * stores values back onto those models.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Projects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Multiblend;

public class RecipeMultiblendOverviewParametersHelper(RecipeMultiblendDimensionData dimensionData, ParameterValueHelper parameterValueHelper)
{
	private readonly RecipeMultiblendDimensionData _dimensionData = dimensionData;
	private readonly ParameterValueHelper _parameterValueHelper = parameterValueHelper;

	public FormulaProjectOverviewParameters GetOverviewParameters(List<int> parameterIds, List<int> recipeIds)
	{
		var formulaProjectOverviewParameters = new FormulaProjectOverviewParameters
		{
			ParameterIds = parameterIds,
			FormulaProjectParametersRowCollection = []
		};
		
		var formulaProjectParametersRowCollection = new FormulaProjectParametersRowCollection();

		// Ids that are not recipes in this dimension are ignored, and a model shared by several
		// formulas yields a single row.
		var formulaModels = _dimensionData.Formulas
											.Values
											.Where(x => x.IsRecipe && recipeIds.Contains(x.Id))
											.Select(x => x.Model)
											.Distinct()
											.ToList();

		foreach (var recipeModel in formulaModels)
		{
			var formulaProjectParameterRow = new FormulaProjectParametersRow(recipeModel.TypedId);
			
			// This is a left join. It yields values in the order of parameterIds, and a missing
			// value becomes a new ParameterValue that carries only the id and is never added to
			// the model. If a model has duplicate values for one id, all of them appear.
			var allParameterValues = parameterIds
									.GroupJoin(recipeModel.ParameterValues,
										parameterId => parameterId,
										parameterValue => parameterValue.ParameterId,
										(parameterId, leftJoined) => new { parameterId, leftJoined })
									.SelectMany(a => a.leftJoined.DefaultIfEmpty(), (a, parameterValue) => parameterValue ?? new ParameterValue(a.parameterId));
			
			// The visual value is derived from the parameter id, the data type and the raw value.
			allParameterValues.ForEach(x => x.VisualValue = _parameterValueHelper.GetVisualValueForValue(x.ParameterId, x.DataType, x.Value));
			
			formulaProjectParameterRow.ParameterValues.AddRange(allParameterValues);

			formulaProjectParametersRowCollection.Add(formulaProjectParameterRow);
		}

		formulaProjectOverviewParameters.FormulaProjectParametersRowCollection = formulaProjectParametersRowCollection;
		
		return formulaProjectOverviewParameters;
	}

	public void SetOverviewParameter(List<(int recipeId, ParameterValue parameterValue)> recipeIdsAndParameterValues)
	{
		foreach (var recipeIdAndParameterValue in recipeIdsAndParameterValues)
		{
			// Matches recipe entries on Id and takes the first match. Ids not found are skipped without
			// notice.
			var recipeModel = _dimensionData.Formulas.Values.Where(x => x.IsRecipe && x.Id == recipeIdAndParameterValue.recipeId).FirstOrDefault();;
			
			if (recipeModel != null)
			{
				var parameter = recipeModel.Model.ParameterValues
							.Where(x => x.ParameterId == recipeIdAndParameterValue.parameterValue.ParameterId)
							.FirstOrDefault();

				// When the parameter has no value yet, a new entry is attached, so the model
				// itself holds the result.
				if (parameter == null)
				{
					parameter = new ParameterValue(recipeIdAndParameterValue.parameterValue.ParameterId);
					recipeModel.Model.ParameterValues.Add(parameter);
				}
				
				// Only the incoming Value is used; the other fields of the given ParameterValue
				// are not read.
				_parameterValueHelper.SetVisualValue(parameter, recipeIdAndParameterValue.parameterValue.Value, ParameterType.SetValue);
			}
		}
	}
}
