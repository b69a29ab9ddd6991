/*
 * Translates the numeric value-type and constraint codes stored with nutrients into enum members,
 * property names and scale factors. Each method keeps its own number table, so the same code can
 * mean different things: 0 is Absolute for plain values but OnProduct for ratios. Unknown codes
 * throw NorrorelException rather than falling back to a default.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Domain.DataMigration.Helpers
{
	public static class NutrientConstraintTypeHelper
	{
		public static BestmixFormulaNutrientValueType GetNutrientValueType(short valueType)
		{
			switch (valueType)
			{
				case 0:
					return BestmixFormulaNutrientValueType.Absolute;
				case 1:
					return BestmixFormulaNutrientValueType.OnDM;
				case 2:
					return BestmixFormulaNutrientValueType.OnProduct;
				case 3:
					return BestmixFormulaNutrientValueType.OnRef;
			}
			throw new NorrorelException(NorrorelExceptionCode.Enums, "Nutrient value type does not exist");
		}

		public static BestmixFormulaNutrientValueType GetNutrientRatioValueType(short valueType)
		{
			//Note: Absolute wasn't supported in Bx3, Definition defaut missing, on met OnProduct
			switch (valueType)
			{
				case 0:
					return BestmixFormulaNutrientValueType.OnProduct;
				case 1:
					return BestmixFormulaNutrientValueType.OnDM;
				case 2:
					return BestmixFormulaNutrientValueType.OnRef;
			}
			throw new NorrorelException(NorrorelExceptionCode.Enums, "Nutrient value type does not exist");
		}

		/// <summary>
		/// Code 1 has no case here and throws. Code 3 becomes OnProduct only when
		/// basisComplementTotal is exactly 2, and InConcentrate when it is null or any other value.
		/// </summary>
		public static BestmixFormulaNutrientValueType GetConcentrateNutrientValueType(short valueType, short? basisComplementTotal)
		{
			switch (valueType)
			{
				case 0:
					return BestmixFormulaNutrientValueType.Absolute;
				case 2:
					return BestmixFormulaNutrientValueType.OnDM;
				case 3:
					if (basisComplementTotal == 2)
					{
						return BestmixFormulaNutrientValueType.OnProduct;
					}
					else
					{
						return BestmixFormulaNutrientValueType.InConcentrate;
					}
				case 4:
					return BestmixFormulaNutrientValueType.OnRef;
			}
			throw new NorrorelException(NorrorelExceptionCode.Enums, "Nutrient value type does not exist");
		}

		public static BestmixNutrientConstraintProperty GetNutrientConstraintProperty(short constraintProperty)
		{
			switch (constraintProperty)
			{
				case 0:
					return BestmixNutrientConstraintProperty.Value;
				case 1:
					return BestmixNutrientConstraintProperty.Target;
				case 2:
					//constraint 2 = capacity constraint: Don't care for api
					return BestmixNutrientConstraintProperty.Value;
			}
			throw new NorrorelException(NorrorelExceptionCode.Enums, "Nutrient constraint property not valid");
		}

		/// <summary>
		/// Returns property names rather than enum members. With onlyProductOrDryMatter set, codes
		/// 0 and 3 both fold into OnProduct, while codes 1 and 2 give the same result either way.
		/// </summary>
		public static string GetNutrientValueProperty(short valueType, bool onlyProductOrDryMatter = false)
		{
			switch (valueType)
			{
				case 0:
					if (onlyProductOrDryMatter)
					{
						return nameof(BestmixFormulaNutrientValueType.OnProduct);
					}
					return nameof(BestmixFormulaNutrientValueType.Absolute);
				case 1:
					// Written as a literal because this name differs from the enum member name
					// OnDM.
					return "OnDryMatter";
				case 2:
					return nameof(BestmixFormulaNutrientValueType.OnProduct);
				case 3:
					if (onlyProductOrDryMatter)
					{
						return nameof(BestmixFormulaNutrientValueType.OnProduct);
					}
					// Written as a literal because this name differs from the enum member name
					// OnRef.
					return "OnReferenceNutrient";
			}
			throw new NorrorelException(NorrorelExceptionCode.Enums, "Nutrient value type does not exist");
		}

		/// <summary>
		/// Uses the same 0 to 3 numbering as GetNutrientValueProperty, each code mapped to its
		/// AnalysisConstraints property name.
		/// </summary>
		public static string GetNutrientConstraintValueProperty(short valueType)
		{
			switch (valueType)
			{
				case 0:
					return "AnalysisConstraintsAbsolute";
				case 1:
					return "AnalysisConstraintsOnDryMatter";
				case 2:
					return "AnalysisConstraintsOnProduct";
				case 3:
					return "AnalysisConstraintsOnReferenceNutrient";
			}
			throw new NorrorelException(NorrorelExceptionCode.Enums, "Nutrient value type does not exist");
		}

		/// <summary>
		/// Accepts the same codes as GetConcentrateNutrientValueType plus code 1. Only code 3 can
		/// scale: with applyFactor100ToComposition set it gives 0.01, so a value of 25 multiplied
		/// by it becomes 0.25, and otherwise it gives 1.
		/// </summary>
		public static double GetConcentrateNutrientValueTypeFactor(short valueType, bool applyFactor100ToComposition)
		{
			switch (valueType)
			{
				case 0:
				case 1:
				case 2:
				case 4:
					return 1d;
				case 3:
					if (!applyFactor100ToComposition)
					{
						return 1d;
					}
					return 0.01;
			}
			throw new NorrorelException(NorrorelExceptionCode.Enums, "Nutrient value type does not exist");
		}
	}
}
