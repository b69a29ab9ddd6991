/*
 * Custom function argument that pairs a boolean Get flag with a list for parameters, animal types,
 * coefficients, coefficient sets, production lines and origins. No defaults are set, so flags
 * start false and lists start null.
 */
using System.Collections.Generic;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Equations
{
    public class ProcisionEquationRelatedData : CustomFunctionArgument
    {
        public bool GetParameters { get; set; }
        public List<Parameter> Parameters { get; set; }

        public bool GetAnimalTypes { get; set; }
        public List<AnimalType> AnimalTypes { get; set; }

        public bool GetCoefficients { get; set; }
        public List<Coefficient> Coefficients { get; set; }

        public bool GetCoefficientSets { get; set; }
        public List<CoefficientSet> CoefficientSets { get; set; }

        public bool GetProductionLines { get; set; }
        public List<ProductionLine> ProductionLines { get; set; }

        public bool GetOrigins { get; set; }
        public List<Origin> Origins { get; set; }
    }
}
