using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Optimization.Solvers
{
    /// <summary>
    /// The variables of a constraint row with their coefficients; a variable may appear more than
    /// once, its coefficients then add up.
    /// </summary>
    public class VariablesWithCoefficients : List<(SolverVariable Variable, double Coefficient)>
    {
        public void Add(SolverVariable variable, double coefficient)
        {
            Add((variable, coefficient));
        }

        public SolverVariable GetByName(string name)
        {
            return this.FirstOrDefault(x => x.Variable.Name == name).Variable;
        }
    }
}
