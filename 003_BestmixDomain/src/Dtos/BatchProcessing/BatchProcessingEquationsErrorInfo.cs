/*
 * Carries the identifying texts of one formula together with an equation code and its error text,
 * as plain settable strings.
 */
namespace Bestmix.Domain.Dtos.BatchProcessing
{
    public class BatchProcessingEquationsErrorInfo
    {
        public string FormulaCode { get; set; }
        public string FormulaDescription { get; set; }
        public string FormulaVersion { get; set; }
        public string FormulaSiteDescription { get; set; }
        public string FormulaCustomerDescription { get; set; }
        public string EquationCode { get; set; }
        public string EquationError { get; set; }
    }
}
