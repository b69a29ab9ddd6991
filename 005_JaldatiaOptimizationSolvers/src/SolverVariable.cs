/*
 * Decision variable that is also a one-link SolverTerm with coefficient 1 pointing at itself, so
 * it can be used directly in term arithmetic; it carries a name, optional bounds and integer or
 * semi-continuous flags.
 */
using System.Text;

namespace Bestmix.Optimization.Solvers
{
    public class SolverVariable : SolverTerm
    {
        public string Name { get; set; }

        public double? Minimum { get; private set; }

        public double? Maximum { get; private set; }

        public bool Integer { get; private set; }

        public bool SemiContinuous { get; private set; }

        public SolverVariable(string name) : this(name, null, null)
        {
        }

        /// <summary>
        /// base(1, null) builds the coefficient-1 link; Variable is then set to this, which keeps
        /// IsScalarTerm false for a variable.
        /// </summary>
        public SolverVariable(string name, double? minimum, double? maximum) : base(1, null)
        {
            Variable = this;
            Name = name;
            Minimum = minimum;
            Maximum = maximum;
        }

        public void SetBound(double? minimum, double? maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        /// <summary>
        /// Integer and SemiContinuous are independent flags, so both can be set; SetReal clears
        /// both.
        /// </summary>
        public void SetInteger()
        {
            Integer = true;
        }

        public void SetSemiContinuous()
        {
            SemiContinuous = true;
        }

        public void SetReal()
        {
            Integer = SemiContinuous = false;
        }

        /// <summary>
        /// e.g. an integer x with bounds 0 and 5 prints as '0 &lt;= |x| &lt;= 5'; with only a
        /// minimum of 0, as 'x &gt;= 0'.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            if (Minimum.HasValue && Maximum.HasValue)
                sb.AppendFormat("{0} <= ", Minimum);
            if (Integer)
                sb.AppendFormat("|");
            sb.AppendFormat("{0}", Name);
            if (Integer)
                sb.AppendFormat("|");
            if (Maximum.HasValue)
                sb.AppendFormat(" <= {0}", Maximum);
            else if (Minimum.HasValue)
                sb.AppendFormat(" >= {0}", Minimum);
            return sb.ToString();
        }
    }
}
