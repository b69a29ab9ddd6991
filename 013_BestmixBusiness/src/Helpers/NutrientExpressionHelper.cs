/*
 * Converts between a nutrient's structured ratio or sum definition and its text FixedExpression,
 * and validates user-written nutrient expressions through the ExpressionHelper base. The generate
 * methods write FixedExpression from Ratio or Sums. The parse methods rebuild Ratio or Sums from
 * FixedExpression with regexes built from a floating point pattern and the base class's _regexId.
 * Numbers are written and read with the invariant culture so the decimal point does not depend on
 * the user's locale.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Nutrients;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers
{
    public class NutrientExpressionHelper : ExpressionHelper<Domain.ListObjects.ListNutrient>
    {
        private readonly IBestmixSharedBusinessServices _businessServices;
        /// <summary>
        /// Matches an optional sign, digits, an optional decimal point and an exponent; every part
        /// is optional, so it can also match an empty string. In the patterns below it forms
        /// capture group 1, with its exponent as group 2.
        /// </summary>
        private const string RegexFloatingPoint = @"([-+]?[0-9]*\.?[0-9]*([eE][-+]?[0-9]+)?)";

        public NutrientExpressionHelper(IBestmixSharedBusinessServices businessServices) : base(new DomainNutrientExpressionHelper())
        {
            _businessServices = businessServices;
        }

        /// <summary>
        /// The two flags are checked separately: if both are set, both run and the sum expression,
        /// written last, replaces the ratio one.
        /// </summary>
        public void GenerateFixedExpression(Nutrient entity)
        {
            if (entity.IsRatio)
            {
                GenerateFixedRatioExpression(entity);
            }

            if (entity.IsSum)
            {
                GenerateFixedSumExpression(entity);
            }
        }

        private void GenerateFixedRatioExpression(Nutrient entity)
        {
            // Nothing is written unless numerator, denominator and factor are all set, so an
            // incomplete ratio keeps the previous FixedExpression. Example: factor 100, numerator
            // 3 and denominator 4 give "100 * (N3) / (N4)".
            if (entity?.Ratio?.NumeratorNutrientId != null && entity?.Ratio?.DenominatorNutrientId != null && entity?.Ratio?.MultiplicationFactor != null)
            {
                entity.FixedExpression = new NutrientExpression { Expression = $"{entity.Ratio.MultiplicationFactor.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)} * (N{entity.Ratio.NumeratorNutrientId}) / (N{entity.Ratio.DenominatorNutrientId})" };
            }
        }

        private void GenerateFixedSumExpression(Nutrient entity)
        {
            if (entity.Sums != null)
            {
                var expression = new StringBuilder();
                foreach (var nutrientSum in entity.Sums)
                {
                    if (nutrientSum.Factor.HasValue)
                    {
                        var factor = nutrientSum.Factor.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        // Positive factors get an explicit plus so the terms read as a signed sum;
                        // only the first term drops it.
                        var factorDescriptor = (factor.StartsWith("-") || factor.StartsWith("+")) ? "" : "+";
                        var factorString = factorDescriptor + factor;
                        if (expression.Length == 0 && factorString.StartsWith("+"))
                        {
                            factorString = factorString.Substring(1);
                        }

                        // Example: factors 2, -0.5 and 1 for nutrients 5, 7 and 3 give "2 * (N5)
                        // -0.5 * (N7) +1 * (N3)" once the leading space is trimmed. Terms without
                        // a factor are left out, and if none has one the expression is empty.
                        expression.Append($" {factorString} * (N{nutrientSum.NutrientId})");
                    }
                }

                entity.FixedExpression = new NutrientExpression { Expression = expression.ToString().TrimStart() };
            }
        }

        /// <summary>
        /// Both parsers replace Ratio or Sums with a fresh object before reading, so an expression
        /// that does not match leaves an empty ratio or sum list rather than the old values.
        /// </summary>
        public void ParseFixedExpression(Nutrient entity)
        {
            if (entity.IsRatio)
            {
                ParseFixedRatioExpression(entity);
            }

            if (entity.IsSum)
            {
                ParseFixedSumExpression(entity);
            }
        }

        private void ParseFixedRatioExpression(Nutrient entity)
        {
            entity.Ratio = new NutrientRatio();
            if (entity != null)
            {
                if(entity.FixedExpression?.Expression != null)
                {
                    var expression = entity?.FixedExpression?.Expression;
                    // Groups 3 and 4 are read as the numerator and denominator ids, which counts
                    // on the factor pattern taking groups 1 and 2 and each _regexId contributing
                    // one capturing group. Only the first match is used.
                    var matchObject = new Regex($" *{RegexFloatingPoint}? *\\*? *{_regexId} */ *{_regexId}").Match(expression);
                    if (matchObject.Success)
                    {
                        var factorText = matchObject.Groups[1].Value;
                        // A missing factor or a bare "+" means 1 and a bare "-" means -1, so an
                        // expression without a leading number keeps factor 1.
                        entity.Ratio.MultiplicationFactor = factorText == "" || factorText == "+"
                            ? 1d
                            : factorText == "-"
                                ? -1d
                                : double.Parse(factorText, System.Globalization.CultureInfo.InvariantCulture);
                        entity.Ratio.NumeratorNutrientId = int.Parse(matchObject.Groups[3].Value);
                        entity.Ratio.DenominatorNutrientId = int.Parse(matchObject.Groups[4].Value);
                    }
                }
            }
        }

        private void ParseFixedSumExpression(Nutrient entity)
        {
            entity.Sums = new OverwritableCollection<NutrientSum>();
            if (entity != null)
            {
                if(entity.FixedExpression?.Expression != null)
                {
                    var expression = entity?.FixedExpression?.Expression;
                    // Matches yields one match per term, each an optional factor, an optional "*"
                    // and a nutrient id in group 3. Every match adds a NutrientSum in expression
                    // order, with the same default factors as the ratio parser.
                    var matchobject = new Regex($" *([-+]?[0-9]*\\.?[0-9]*([eE][-+]?[0-9]+)?)? *\\*? *{_regexId}").Matches(expression);
                    foreach (Match match in matchobject)
                    {
                        double factor = match.Groups[1].Value == "" || match.Groups[1].Value == "+" 
                            ? 1d 
                            : match.Groups[1].Value == "-" 
                                ? -1d 
                                : double.Parse(match.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
                        var nutrientSum = new NutrientSum { Factor = factor, NutrientId = int.Parse(match.Groups[3].Value) };
                        entity.Sums.Add(nutrientSum);
                    }
                }
            }
        }

        /// <summary>
        /// Overrides GetEntities to return the list nutrients held in the list object cache.
        /// </summary>
        public override IEnumerable<Domain.ListObjects.ListNutrient> GetEntities()
        {
            return _businessServices.ListObjectCache.Get<Domain.ListObjects.ListNutrient>();
        }

        public enum ValidateExpressionNutrient
        {
            Ok,
            UnknownNutrient,
            NoAssignment,
            TooManyAssignment,
            LeftNutrientIsOwn,
            WrongLeftAssignment,
            LeftNutrientIsSum
        }

        /// <summary>
        /// Maps the base result onto the nutrient-specific enum. The extra check rejects a
        /// referenced nutrient whose subtype is a sum nutrient and records LeftNutrientIsSum in the
        /// captured local.
        /// </summary>
        public ValidateExpressionNutrient ValidateUserExpressionNutrient(Nutrient entity)
        {
            var validateResult = ValidateExpressionNutrient.Ok;

            var functionExtraAssertEntityDref = (Domain.ListObjects.ListNutrient domainObject) =>
                                                {
                                                    var validateExpressionNutrientLocal = domainObject.DomainSubTypeName != BestmixNutrientType.SumNutrient.Name;
                                                    if (!validateExpressionNutrientLocal)
                                                    {
                                                        validateResult = ValidateExpressionNutrient.LeftNutrientIsSum;
                                                    }

                                                    return validateExpressionNutrientLocal;
                                                };

            var isValidExpression = this.ValidateUserExpression(entity, functionExtraAssertEntityDref);

            // Every listed case except InvalidLHS overwrites the result, so a LeftNutrientIsSum
            // set by the check is returned only when the base reports InvalidLHS. If InvalidLHS
            // comes without the check failing, Ok is returned, and any unlisted value throws.
            switch (isValidExpression)
            {
                case ValidateExpression.Ok:
                    validateResult = ValidateExpressionNutrient.Ok;
                    break;
                case ValidateExpression.UnknownEntity:
                    validateResult = ValidateExpressionNutrient.UnknownNutrient;
                    break;
                case ValidateExpression.NoAssignment:
                    validateResult = ValidateExpressionNutrient.NoAssignment;
                    break;
                case ValidateExpression.TooManyAssignment:
                    validateResult = ValidateExpressionNutrient.TooManyAssignment;
                    break;
                case ValidateExpression.LeftEntityIsOwn:
                    validateResult = ValidateExpressionNutrient.LeftNutrientIsOwn;
                    break;
                case ValidateExpression.WrongLeftAssignment:
                    validateResult = ValidateExpressionNutrient.WrongLeftAssignment;
                    break;
                case ValidateExpression.InvalidLHS:
                    break;
                default:
                    throw new System.Exception("Unknown ValidateExpression result");
            }

            return validateResult;
        }
    }
}
