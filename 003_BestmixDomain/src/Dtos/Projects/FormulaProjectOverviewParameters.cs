/*
 * Bundles the parameter rows of an overview together with the list of parameter Ids it covers.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Projects
{
    public class FormulaProjectOverviewParameters
    {
        public FormulaProjectParametersRowCollection FormulaProjectParametersRowCollection { get; set; }
        public List<int> ParameterIds { get; set; }
    }
}
