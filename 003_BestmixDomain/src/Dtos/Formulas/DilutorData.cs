/*
 * Holds a dilutor's analysis values and an optional density.
 */
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class DilutorData
    {
        public AnalysisValueCollection Analysis { get; set; }
        public double? DensityValue { get; set; }
    }
}
