/*
 * Contract for a calculator over one analysis. It exposes the analysis values, the dry matter and
 * reference nutrients, the analysis base and a nutrient lookup by id. It converts nutrient values
 * between stored and display form, either weight based, absolute, or chosen by a constraint type
 * name. Values are nullable throughout, so a conversion can both receive and return null.
 */
using System.Collections.Generic;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;

using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Helpers
{
	public interface IAnalysisCalculator
	{
		int? DryMatterNutrientId { get; }

		int? ReferenceNutrientId { get; }

		double? ReferenceNutrientValue { get; }

		AnalysisValueCollection Analysis { get; }

		BestmixAnalysisBase AnalysisBase { get; }

		double? AnalysisBaseValue { get; }

		Dictionary<int, INutrient> NutrientsById { get; }

		bool BaseOnDryMatter { get; }

		void CalculateAnalysisDisplayValues();

		void CalculateAnalysisOnProductValues();

		/// <summary>
		/// The two-argument overload takes no perBaseForAnalysisUnit flag; the three-argument
		/// overload lets the caller set it.
		/// </summary>
		double? ConvertValueToDisplayValueWeightBase(double? value, int nutrientId);
		double? ConvertValueToDisplayValueWeightBase(double? value, int nutrientId, bool perBaseForAnalysisUnit);

		double? ConvertValueToDisplayValueAbsolute(double? value, int nutrientId);

		double? ConvertValueToDisplayValue(double? value, int nutrientId, string constraintTypeName);

		/// <summary>
		/// These methods convert in the opposite direction to the ConvertValueToDisplayValue
		/// methods, from a display value back to a stored value.
		/// </summary>
		double? ConvertDisplayValueWeightBaseToValue(double? value, int nutrientId);
		double? ConvertDisplayValueWeightBaseToValue(double? value, int nutrientId, bool perBaseForAnalysisUnit);

		double? ConvertDisplayValueAbsoluteToValue(double? value, int nutrientId);

		double? ConvertDisplayValueToValue(double? value, int nutrientId, string constraintTypeName);

		AnalysisValue GetAnalysisValue(int nutrientId);

		double? GetValueAbsolute(AnalysisValue analysisValue, bool valueOnEndProduct = false);

		void SetBaseAnalysisForAnalysisBase(BestmixAnalysisBase analysisBase);

		void UpdateDryMatter();

		AnalysisValue AnalysisValue(int nutrientId);

		NutrientDisplayFormatter Formatter(int nutrientId);

		IUnit Unit(int nutrientId);

		/// <summary>
		/// calculatedNutrientsByExpressions is optional and defaults to null; the method returns
		/// the resulting AnalysisValue for the nutrient.
		/// </summary>
		AnalysisValue SetAnalysisValue(BestmixAnalysisBase analysisBase, int nutrientId, double? editValue, bool executeExpressions, List<int> calculatedNutrientsByExpressions = null);
	}
}
