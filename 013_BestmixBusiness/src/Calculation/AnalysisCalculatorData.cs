/*
 * Bundles the reference data an analysis calculation works from: the nutrients, lookups of
 * nutrients and units by Id, two unit converters, the application settings and a lazily created
 * nutrient expression calculator. One constructor builds the Id lookups from plain sequences. The
 * other reuses dictionaries that are already keyed by Id.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Calculation
{
	public class AnalysisCalculatorData
	{
		public IEnumerable<INutrient> Nutrients { get; }

		public Dictionary<int, INutrient> NutrientsById { get; }

		public Dictionary<int, IUnit> UnitsById { get; }

		public UnitConverterNutrient UnitConverterNutrient { get; }

		public UnitConverter UnitConverter { get; }

		public ApplicationSettings ApplicationSettings { get; }

		public Lazy<NutrientExpressionsCalculator> LazyNutrientExpressionsCalculator { get; }

		public AnalysisCalculatorData(
				IEnumerable<INutrient> nutrients,
				IEnumerable<IUnit> units,
				UnitConverterNutrient unitConverterNutrient,
				ApplicationSettings applicationSettings,
				UnitConverter unitConverter)
		{
			Nutrients = nutrients;
			// ToDictionary throws if two nutrients share an Id, so the input must have unique Ids;
			// the same holds for the units on the next line.
			NutrientsById = Nutrients.ToDictionary(x => x.Id);
			UnitsById = units.ToDictionary(x => x.Id);
			UnitConverterNutrient = unitConverterNutrient;
			UnitConverter = unitConverter;
			ApplicationSettings = applicationSettings;
			// The expression calculator is built only on the first read of Value, from
			// NutrientsById, so instances that never evaluate expressions skip that cost.
			LazyNutrientExpressionsCalculator = new Lazy<NutrientExpressionsCalculator>(() => new NutrientExpressionsCalculator(NutrientsById));
		}

		public AnalysisCalculatorData(
				Dictionary<int, INutrient> nutrientsById,
				Dictionary<int, IUnit> unitsById,
				UnitConverterNutrient unitConverterNutrient,
				ApplicationSettings applicationSettings,
				UnitConverter unitConverter)
		{
			// Nutrients here is the dictionary's value collection, so it reflects later changes
			// made to nutrientsById.
			Nutrients = nutrientsById.Values;
			NutrientsById = nutrientsById;
			UnitsById = unitsById;
			UnitConverterNutrient = unitConverterNutrient;
			UnitConverter = unitConverter;
			ApplicationSettings = applicationSettings;
			LazyNutrientExpressionsCalculator = new Lazy<NutrientExpressionsCalculator>(() => new NutrientExpressionsCalculator(NutrientsById));
		}
	}
}
