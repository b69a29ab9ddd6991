/*
 * Filters on one parameter by applying an operator, given by name, to a list of field list codes.
 */
using System.Collections.Generic;

namespace Bestmix.ImportExport.Domain.Dtos.Filter.ProductFilter
{
    public class ImportExportParametersFieldListFilter
    {
        public string ParameterCode { get; set; }
        public string OperatorName { get; set; }
        public List<string> Codes { get; set; }
    }
}
