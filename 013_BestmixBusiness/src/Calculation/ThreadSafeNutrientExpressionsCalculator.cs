/*
 * Specializes the expression calculator for nutrients. Besides user expressions, it registers each
 * sum and ratio nutrient's fixed expression under every nutrient its formula uses, so a change to
 * an input reaches that sum or ratio. The public methods wrap an IAnalysisCalculator in an
 * ExpressionsAnalysisValue and delegate to the base evaluation.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Calculation
{
    public class ThreadSafeNutrientExpressionsCalculator : ThreadSafeExpressionsCalculator
    {
        readonly Dictionary<int, INutrient> _nutrientsDic;
        private readonly List<Expression> _fixedNutrientExpressions;

        /// <summary>
        /// Only nutrients implementing IHasUserExpression enter the base dictionary. Keying by Id
        /// makes duplicate ids throw.
        /// </summary>
        public ThreadSafeNutrientExpressionsCalculator(Dictionary<int, INutrient> nutrientsDic) : base(nutrientsDic.Values.OfType<IHasUserExpression>().ToDictionary(x => x.Id), new DomainNutrientExpressionHelper())
        {
            _nutrientsDic = nutrientsDic;
            _fixedNutrientExpressions = new List<Expression>();
            DetermineFixedExpressionTree();
        }

        private void DetermineFixedExpressionTree()
        {
            // Sum nutrients are listed before ratio nutrients, so CalculateFixedExpressions
            // evaluates all sums first. These registrations add to the user expressions that the
            // base constructor already registered.
            foreach (INutrient item in _nutrientsDic.Values.Where(x=>x.DomainSubTypeName == BestmixNutrientType.SumNutrient.Name).Concat(_nutrientsDic.Values.Where(x=>x.DomainSubTypeName == BestmixNutrientType.RatioNutrient.Name)))
            {
                string rhs = item.FixedExpression?.Expression;
                _fixedNutrientExpressions.Add(new Expression(item.Id, item.IsRatio, rhs));
                foreach (int usedEntityId in ExpressionDomainHelper.UsedEntities(rhs))
                {
                    AddExpressionTree(usedEntityId, item.Id, item.IsRatio, rhs);
                }
            }
        }

        public HashSet<int> CalculateExpressions(IAnalysisCalculator analysisCalculator, INutrient nutrient, bool overlay)
        {
            ExpressionsAnalysisValue analysisValues = new ExpressionsAnalysisValue(analysisCalculator, false);
            var hashSet = base.CalculateExpressions(analysisValues, nutrient, overlay);
            // Only quantitative nutrients are kept from the base result.
            hashSet.RemoveWhere(x => _nutrientsDic[x].DomainSubTypeName != BestmixNutrientType.QuantitativeNutrient.Name);
            return hashSet;
        }

        public void CalculateFixedExpressions(IAnalysisCalculator analysisCalculator, bool calculateRatios = true)
        {
            ExpressionsAnalysisValue analysisValues = new ExpressionsAnalysisValue(analysisCalculator, false);
            CalculateFixedExpressions(analysisValues, calculateRatios);
        }

        /// <summary>
        /// Same as CalculateFixedExpressions, except that true is passed to
        /// ExpressionsAnalysisValue.
        /// </summary>
        public void CalculateFixedExpressionsOnEndProduct(IAnalysisCalculator analysisCalculator, bool calculateRatios = true)
        {
            ExpressionsAnalysisValue analysisValues = new ExpressionsAnalysisValue(analysisCalculator, true);
            CalculateFixedExpressions(analysisValues, calculateRatios);
        }

        public void CalculateFixedExpressions(IExpressionsEntityValue expressionsAnalysisValue, bool calculateRatios)
        {
            foreach (Expression expression in _fixedNutrientExpressions)
            {
                // With calculateRatios false, ratio nutrients are not written. A null entity gives
                // entity id 0 in CalculateExpression, so each formula is evaluated rather than
                // nulled, and a failed evaluation is ignored.
                if (calculateRatios || !expression.IsRatio)
                {
                    CalculateExpression(expressionsAnalysisValue, null, expression.LhsId, expression.Rhs, false);
                }
            }
        }

        public bool CheckExpressions(Nutrient nutrient, IAnalysisCalculator analysisCalculator, string expressions)
        {
            ExpressionsAnalysisValue analysisValues = new ExpressionsAnalysisValue(analysisCalculator, false);
            return base.CheckExpressions(nutrient, analysisValues, expressions);
        }
    }
}
