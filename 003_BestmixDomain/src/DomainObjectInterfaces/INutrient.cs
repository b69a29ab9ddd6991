/*
 * Nutrient contract combining id, user expression, code, unit type, nutrient sub-type and equation
 * code, plus six flags and a settable fixed NutrientExpression.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface INutrient :
        IHasId,
        IHasUserExpression,
        IHasCode,
        IHasUnitType,
        IHasDomainSubType<BestmixNutrientType>,
        IHasEquationCode
    {
        bool RecalculateDryMatter { get; }

        bool RecalculateInEndProduct { get; }

        /// <summary>
        /// IsInverse is the only settable flag; the other five flags are get-only.
        /// </summary>
        bool IsInverse { get; set; }

        bool IsRatio { get; }

        bool IsSum { get; }

        bool IsQuantitative { get; }

        NutrientExpression FixedExpression { get; set; }
    }
}
