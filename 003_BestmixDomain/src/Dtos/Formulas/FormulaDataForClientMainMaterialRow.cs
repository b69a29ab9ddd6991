/*
 * Flat row for one main-material constraint of a formula. It carries type names, a concentrate
 * flag and three pairs of nullable bounds, where null means the value is absent.
 */
namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaDataForClientMainMaterialRow
    {
        public int Id { get; set; }
        public string MaterialTypeName { get; set; }
        public bool IsConcentrate { get; set; }
        public int FormulaId { get; set; }
        public string FormulaTypeName { get; set; }
        public string ConstraintTypeName { get; set; }
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
        public double? RootMinimum { get; set; }
        public double? RootMaximum { get; set; }
        public double? LowerLimit { get; set; }
        public double? UpperLimit { get; set; }
    }
}
