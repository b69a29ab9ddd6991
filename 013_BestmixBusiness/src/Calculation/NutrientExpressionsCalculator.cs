/*
 * Evaluates nutrient formulas through the shared ExpressionsCalculator base. The base is built
 * from the nutrients that carry a user expression, keyed by Id, together with a nutrient
 * expression helper. On construction the fixed expressions of every sum and ratio nutrient are
 * collected and linked into the base's expression tree. Each public method wraps an
 * IAnalysisCalculator in a value adapter (normal analysis, end product or supply) and hands it to
 * the base calculation. The results are the ids of the nutrients that were recalculated, either as
 * a set or as a map from each fixed nutrient to the ids its expression calculated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Calculation
{
	public class NutrientExpressionsCalculator : ExpressionsCalculator
	{
		/// <summary>
		/// All nutrients keyed by id; the filters below look up each returned id here to read its
		/// subtype.
		/// </summary>
		private Dictionary<int,INutrient> _nutrientsDic;
		/// <summary>
		/// One Expression per sum or ratio nutrient, filled once by DetermineFixedExpressionTree;
		/// CalculateFixedExpressions walks it in list order.
		/// </summary>
		private List<Expression> _fixedNutrientExpressions;

		/// <summary>
		/// The fields must be assigned before DetermineFixedExpressionTree runs, because it reads
		/// _nutrientsDic and appends to _fixedNutrientExpressions.
		/// </summary>
		public NutrientExpressionsCalculator(Dictionary<int, INutrient> nutrientsDic) : base(nutrientsDic.Values.OfType<IHasUserExpression>().ToDictionary(x => x.Id), new DomainNutrientExpressionHelper())
		{
			_nutrientsDic=nutrientsDic;
			_fixedNutrientExpressions = new List<Expression>();
			DetermineFixedExpressionTree();
		}

		private void DetermineFixedExpressionTree()
		{
			// Sum nutrients are concatenated ahead of ratio nutrients, so every sum expression is
			// evaluated before any ratio expression in CalculateFixedExpressions.
			var sumRatioNutrients = _nutrientsDic.Values.Where(x => x.DomainSubTypeName == BestmixNutrientType.SumNutrient.Name).Concat(
			 _nutrientsDic.Values.Where(x => x.DomainSubTypeName == BestmixNutrientType.RatioNutrient.Name));
			foreach (var sumRatioNutrient in sumRatioNutrients)
			{
				// A nutrient without a FixedExpression still gets an entry, with a null right-hand
				// side.
				var expression = sumRatioNutrient.FixedExpression?.Expression;
				_fixedNutrientExpressions.Add(new Expression(sumRatioNutrient.Id, sumRatioNutrient.IsRatio, expression));
				// Each entity the expression refers to is tied to this nutrient's id, ratio flag
				// and expression through AddExpressionTree.
				foreach (var eq in _expressionDomainHelper.UsedEntities(expression))
					AddExpressionTree(eq, sumRatioNutrient.Id, sumRatioNutrient.IsRatio, expression);
			}
		}

		/// <summary>
		/// Recalculates the expressions triggered by a change to the given nutrient, reading values
		/// through a non-end-product analysis adapter.
		/// </summary>
		public HashSet<int> CalculateExpressions(IAnalysisCalculator analysisCalculator, INutrient nutrient,  bool overlay, bool includeSumAndRatio = false)
		{
			var analysisExpressionValue = new ExpressionsAnalysisValue(analysisCalculator, false);
			var result = CalculateExpressions(analysisExpressionValue, nutrient, overlay);
			if (!includeSumAndRatio)
				result.RemoveWhere(x => _nutrientsDic[x].DomainSubTypeName != BestmixNutrientType.QuantitativeNutrient.Name);
			return result;
		}

		/// <summary>
		/// Same flow as CalculateExpressions, but values are read through the supply analysis
		/// adapter.
		/// </summary>
		public HashSet<int> CalculateSupplyExpressions(IAnalysisCalculator analysisCalculator, INutrient nutrient, bool overlay, bool includeSumAndRatio = false)
		{
			var analysisExpressionValue = new ExpressionsSupplyAnalysisValue(analysisCalculator);
			var result = CalculateExpressions(analysisExpressionValue, nutrient, overlay);
			if (!includeSumAndRatio)
				result.RemoveWhere(x => _nutrientsDic[x].DomainSubTypeName != BestmixNutrientType.QuantitativeNutrient.Name);
			return result;
		}

		/// <summary>
		/// When doubleTypesDelegates is supplied, each fixed expression is evaluated through
		/// CalculateNutrientExpression with those delegates instead of the plain path.
		/// </summary>
		public Dictionary<int, List<int>> CalculateFixedExpressions(IAnalysisCalculator analysisCalculator, bool calculateRatios = true, Dictionary<Tuple<Type, string>, Func<double[], double>> doubleTypesDelegates = null)
		{
			var analysisExpressionValue = new ExpressionsAnalysisValue(analysisCalculator, false);
			return CalculateFixedExpressions(analysisExpressionValue, calculateRatios, doubleTypesDelegates);
		}

		/// <summary>
		/// Same as CalculateFixedExpressions, but the adapter is told to calculate values on the
		/// end product; custom delegates cannot be passed here.
		/// </summary>
		public Dictionary<int, List<int>> CalculateFixedExpressionsOnEndProduct(IAnalysisCalculator analysisCalculator, bool calculateRatios = true)
		{
			var analysisExpressionValue = new ExpressionsAnalysisValue(analysisCalculator, calculateValuesOnEndProduct: true);
			return CalculateFixedExpressions(analysisExpressionValue, calculateRatios);
		}

		public Dictionary<int, List<int>> CalculateSupplyFixedExpressions(IAnalysisCalculator analysisCalculator)
		{
			var analysisExpressionValue = new ExpressionsSupplyAnalysisValue(analysisCalculator);
			return CalculateFixedExpressions(analysisExpressionValue, true);
		}

		/// <summary>
		/// Builds a map from each sum or ratio nutrient id to the ids calculated while evaluating
		/// its fixed expression. When calculateRatios is false, ratio nutrients are skipped and
		/// have no key in the map at all.
		/// </summary>
		public Dictionary<int, List<int>> CalculateFixedExpressions(IExpressionsEntityValue expressionsAnalysisValue, bool calculateRatios, Dictionary<Tuple<Type, string>, Func<double[], double>> doubleTypesDelegates = null)
		{
			var result = new Dictionary<int,List<int>>();
			foreach (var fixedNutrientExpression in _fixedNutrientExpressions)
			{
				if (calculateRatios || !fixedNutrientExpression.IsRatio)
				{
					List<int> calculatedExpressions;
					if (doubleTypesDelegates == null)
						CalculateExpression(expressionsAnalysisValue, entity: null, fixedNutrientExpression.LhsId, fixedNutrientExpression.Rhs, setNull: false, out calculatedExpressions);
					else
						CalculateNutrientExpression(expressionsAnalysisValue, entity: null, fixedNutrientExpression.LhsId, fixedNutrientExpression.Rhs, false, out calculatedExpressions, doubleTypesDelegates);
					result.Add(fixedNutrientExpression.LhsId, calculatedExpressions);
				}
			}
			return result;
		}

		/// <summary>
		/// Validates an expression string for the nutrient against a non-end-product analysis
		/// adapter; the outcome comes from the base CheckExpressions.
		/// </summary>
		public bool CheckExpressions(Domain.DomainObjects.Nutrient nutrient, IAnalysisCalculator analysisCalculator, string expressions)
		{
			var analysisExpressionValue = new ExpressionsAnalysisValue(analysisCalculator, false);
			return CheckExpressions(nutrient, analysisExpressionValue, expressions);
		}
	}
}
