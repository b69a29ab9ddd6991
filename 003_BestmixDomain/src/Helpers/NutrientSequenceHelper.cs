/*
 * Gives each pair of nutrient id and value type its own integer, computed as nutrientId * 6 plus
 * an offset for the type. GetAllSequencedNutrientSequenceIds expands a list of nutrient ids into
 * all six ids for each. The array order matches the offsets, so the expanded ids for one nutrient
 * are consecutive.
 */
using Bestmix.Domain.NorrorelEnums;

using System.Collections.Generic;
namespace Bestmix.Domain.Helpers
{
	public static class NutrientSequenceHelper
	{
		private static BestmixFormulaNutrientValueType[] _bestmixFormulaNutrientValueTypes = new BestmixFormulaNutrientValueType[6]
		{
			BestmixFormulaNutrientValueType.Absolute,
			BestmixFormulaNutrientValueType.OnProduct,
			BestmixFormulaNutrientValueType.OnDM,
			BestmixFormulaNutrientValueType.OnRef,
			BestmixFormulaNutrientValueType.OnVolume,
			BestmixFormulaNutrientValueType.InConcentrate
		};

		/// <summary>
		/// The multiplier is 6, which leaves each nutrient a block of six ids that never overlaps
		/// the next.
		/// </summary>
		private static int _bestmixFormulaNutrientValueTypesCount = _bestmixFormulaNutrientValueTypes.Length;

		public static List<int> GetAllSequencedNutrientSequenceIds(List<int> nutrientIds)
		{
			List<int> list = new List<int>();
			// Each id yields six entries in array order, so [7] gives 42, 43, 44, 45, 46 and 47.
			// Duplicate ids yield duplicate entries.
			foreach (int item in nutrientIds)
			{
				BestmixFormulaNutrientValueType[] bestmixFormulaNutrientValueTypes = _bestmixFormulaNutrientValueTypes;
				foreach (BestmixFormulaNutrientValueType constraintType in bestmixFormulaNutrientValueTypes)
				{
					list.Add(CalculateSequenceId(item, constraintType));
				}
			}
			return list;
		}

		public static int CalculateSequenceId(int nutrientId, BestmixFormulaNutrientValueType constraintType)
		{
			// The offsets are Absolute 0, OnDM 2, OnRef 3, OnVolume 4, InConcentrate 5, and 1 for
			// OnProduct or any other type. Types are compared by reference. For example, nutrient
			// 7 with OnRef gives 7 * 6 + 3 = 45.
			return nutrientId * _bestmixFormulaNutrientValueTypesCount + ((object)constraintType == BestmixFormulaNutrientValueType.Absolute ? 0 : ((object)constraintType == BestmixFormulaNutrientValueType.OnDM ? 2 : ((object)constraintType == BestmixFormulaNutrientValueType.OnRef ? 3 : ((object)constraintType == BestmixFormulaNutrientValueType.OnVolume ? 4 : ((object)constraintType == BestmixFormulaNutrientValueType.InConcentrate ? 5 : 1)))));
		}
	}
}
