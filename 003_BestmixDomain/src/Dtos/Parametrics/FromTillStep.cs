/*
 * Models a numeric range from From to Till walked in Step increments, optionally with a second
 * ingredient's own bounds. The public constructors reject a null start or end, point the step
 * toward Till and derive NumberOfSteps from the three values. The JSON constructor instead keeps
 * the stored count and turns a null start or end into 0 rather than throwing. CalculateStepValues
 * then expands the range using both Step and NumberOfSteps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Parametrics
{
    public class FromTillStep
    {
        /// <summary>
        /// The second-ingredient id and bounds are stored as given, with no null or range checks.
        /// </summary>
        public FromTillStep(double? from, double? till, double? step, int? secondIngredientId, double? secondIngredientFrom, double? secondIngredientTill) : this(from, till, step, true)
        {
            SecondIngredientId = secondIngredientId;
            SecondIngredientFrom = secondIngredientFrom;
            SecondIngredientTill = secondIngredientTill;
        }

        public FromTillStep(double? from, double? till, double? step) : this(from, till, step, true)
        {
        }

        private FromTillStep(double? from, double? till, double? step, bool calculateNumberOfSteps)
        {
            if (from == null)
            {
                throw new ArgumentNullException(nameof(from));
            }

            if (till == null)
            {
                throw new ArgumentNullException(nameof(till));
            }

            From = from.Value;
            Till = till.Value;
            // A descending range with a positive step gets the step negated, e.g. From 10, Till 0,
            // Step 2 gives Step -2; a null step stays null.
            Step = ValidateStep(step, From, Till);

            if (calculateNumberOfSteps)
            {
                NumberOfSteps = CalculateNumberOfSteps(From, Till, Step);
            }
        }

        /// <summary>
        /// Deserialization passes false, so the saved NumberOfSteps is kept instead of being
        /// recalculated.
        /// </summary>
        [JsonConstructor]
        private FromTillStep(double? from, double? till, double? step, int? numberOfSteps) : this(from ?? 0, till ?? 0, step, false)
        {
            NumberOfSteps = numberOfSteps;
        }

        public double From { get; }

        public double Till { get; }

        public double? Step { get; }

        public int? NumberOfSteps { get; }

        public int? SecondIngredientId { get; set; }

        public double? SecondIngredientFrom { get; set; }

        public double? SecondIngredientTill { get; set; }

        private static double? ValidateStep(double? step, double from, double till)
        {
            return from > till && step > 0 ? -step : step;
        }

        public static int? CalculateNumberOfSteps(double from, double till, double? step)
        {
            // A null or near-zero step yields no count, which leaves CalculateStepValues with an
            // empty list.
            if (step == null || Math.Abs(step.Value) < 1e-06)
            {
                return null;
            }

            double rawNumber = Math.Abs((till - from) / step.Value);
            double roundedNumber = rawNumber.Round(MidpointRounding.AwayFromZero);

            int numberOfSteps;
            // The tolerance check lets a quotient such as 3.9999999 count as 4; otherwise the
            // fraction is cut off, e.g. 0 to 10 by 3 gives raw 3.33 and 1 + 3 = 4 values.
            if (rawNumber.EqualsWithinTolerance(roundedNumber, 1e-06))
            {
                numberOfSteps = 1 + (int) roundedNumber;
            }
            else
            {
                numberOfSteps = 1 + (int) rawNumber;
            }

            return Math.Abs(numberOfSteps);
        }

        public List<double> CalculateStepValues()
        {
            var steps = new List<double>();

            if (Step is { } step)
            {
                // A null NumberOfSteps makes the lifted comparison false, so no values are added.
                for (int i = 0; i < NumberOfSteps; i++)
                {
                    steps.Add(From + step * i);
                }

                // When the step does not divide the range, Till is appended as a final, shorter
                // step. For example, 0, 3, 6, 9 becomes 0, 3, 6, 9, 10. An empty list is left
                // empty.
                if (steps.Count > 0 && steps.Last().IsNotEqualToWithinTolerance(Till, 1e-06))
                {
                    steps.Add(Till);
                }
            }

            return steps;
        }
    }
}
