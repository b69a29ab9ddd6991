/*
 * Builds linear and quadratic expressions and constraints with C# operators. A term is a singly
 * linked chain of links, each a constant times an optional resolved factor times Variable and
 * optionally Variable2; Next walks the chain. Operators build copies and leave their operands
 * unchanged, while the static Add appends in place. Comparisons attach a scalar bound as LE or GE
 * to a copy of the non-scalar side, and further +, -, * or Add on a bounded term throws.
 */
using System;
using System.Text;

namespace Bestmix.Optimization.Solvers
{
    public class SolverTerm
    {
        /// <summary>
        /// Each access returns a new zero expression already bounded by &lt;= 0 (EmptyLE) or &gt;=
        /// 0 (EmptyGE).
        /// </summary>
        public static SolverTerm EmptyLE => new(0) { LE = new(0) };
        public static SolverTerm EmptyGE => new(0) { GE = new(0) };

        private double _constant;
        private SolverTerm _GE;
        private SolverTerm _LE;

        public SolverVariable Variable { get; internal set; }

        public SolverVariable Variable2 { get; internal set; }

        internal Func<double> CoefficientResolver { get; set; }

        public double Coefficient
        {
            get
            {
                // The resolver is read on every access, so the coefficient follows its current
                // result; e.g. constant 2 with a resolver returning 3 gives 6, and without a
                // resolver it is just 2.
                double coefficient = _constant;
                if (CoefficientResolver != null)
                    coefficient *= CoefficientResolver();
                return coefficient;
            }
        }

        public SolverTerm GE
        {
            get
            {
                return _GE;
            }

            set
            {
                // A bound can be set once or cleared with null; a second non-null value throws.
                if (value != null && _GE != null)
                    throw new Exception("Term has already a GE constraint. Cannot do this operation");
                _GE = value;
            }
        }

        public SolverTerm LE
        {
            get
            {
                return _LE;
            }
            set
            {
                // Because the copy made by a comparison keeps its bounds, x <= 3 <= 4 throws here,
                // while 2 <= x <= 10 sets one GE and one LE.
                if (value != null && _LE != null)
                    throw new Exception("Term has already a LE constraint. Cannot do this operation");
                _LE = value;
            }
        }

        /// <summary>
        /// Chains to the copy constructor with null, which gives a single link with constant 1,
        /// then replaces the constant.
        /// </summary>
        public SolverTerm(double constant) : this((SolverTerm)null)
        {
            _constant = constant;
        }

        /// <summary>
        /// Deep-copies the link chain (constants, resolvers, variables) but shares the GE and LE
        /// objects with the source. Copying a SolverVariable gives a plain SolverTerm whose
        /// Variable is the original variable.
        /// </summary>
        public SolverTerm(SolverTerm term) :
            this((term != null) ? term._constant : 1.0, term?.CoefficientResolver, term?.Variable, term?.Variable2)
        {
            if (term != null)
            {
                var prev = this;
                for (var add = term._addedSolverTerm; add != null; add = add._addedSolverTerm)
                {
                    var copy = new SolverTerm(add._constant, add.CoefficientResolver, add.Variable, add.Variable2);
                    prev._addedSolverTerm = copy;
                    prev = copy;
                }
                GE = term.GE;
                LE = term.LE;
            }
        }

        public SolverTerm(SolverTerm term1, SolverTerm term2) : this(term1)
        {
            Add(term2);
        }

        public SolverTerm(Func<double> coefficientResolver, SolverVariable variable, SolverVariable variable2)
            : this(1, coefficientResolver, variable, variable2)
        {
            CoefficientResolver = coefficientResolver;
            Variable = variable;
        }

        public SolverTerm(Func<double> coefficientResolver, SolverVariable variable) : this(coefficientResolver, variable, null)
        {
        }

        public SolverTerm(double constant, SolverVariable variable, SolverVariable variable2)
            : this(constant, null, variable, variable2)
        {
        }

        public SolverTerm(double constant, SolverVariable variable) : this(constant, null, variable, null)
        {
        }

        public static implicit operator SolverTerm(double value)
        {
            return new SolverTerm(value);
        }

        /// <summary>
        /// Scalar means one link with no Variable; the resolver and Variable2 are not checked. Only
        /// scalars can scale a term or serve as a bound.
        /// </summary>
        static private bool IsScalarTerm(SolverTerm term)
        {
            return term != null && term.Variable == null && term._addedSolverTerm == null;
        }

        internal void SetConstant(double value)
        {
            _constant = value;
        }

        /// <summary>
        /// Recurses down the chain, so every link changes sign; bounds are untouched.
        /// </summary>
        private void Negate()
        {
            _constant = -_constant;
            if (_addedSolverTerm != null)
                _addedSolverTerm.Negate();
        }

        private void Multiply(double constant)
        {
            _constant *= constant;
            if (_addedSolverTerm != null)
                _addedSolverTerm.Multiply(constant);
        }

        static private void CheckNoConstraintOnTerm(SolverTerm term)
        {
            if (term != null && (term.LE != null || term.GE != null))
                throw new Exception("Term has already a LE or GE constraint. Cannot do this operation");
        }

        /// <summary>
        /// Walks to the last link and appends a copy of term, so the cost grows with chain length
        /// and later changes to term don't reach this chain; both sides must be unbounded.
        /// </summary>
        private void Add(SolverTerm term)
        {
            if (term != null)
            {
                CheckNoConstraintOnTerm(this);
                CheckNoConstraintOnTerm(term);
                var current = this;
                for (; current._addedSolverTerm != null; current = current._addedSolverTerm)
                {
                }
                current._addedSolverTerm = new SolverTerm(term);
            }
        }

        /// <summary>
        /// Accumulates in place, so every holder of a plain term1 sees the new links. A
        /// SolverVariable is copied first, since extending it would add the links to the variable
        /// itself. A null term1 becomes a copy of term2; if both are null it stays null.
        /// </summary>
        static public void Add(ref SolverTerm term1, SolverTerm term2)
        {
            if (term1 != null)
            {
                if ((SolverTerm)term1 is SolverVariable)
                    term1 = new SolverTerm(term1);

                term1.Add(term2);
            }
            else if (term2 != null)
                term1 = new SolverTerm(term2);
        }

        /// <summary>
        /// Null stays null; otherwise a negated copy, e.g. -(x - 2y) gives -x + 2y.
        /// </summary>
        static public SolverTerm operator -(SolverTerm term)
        {
            if (term == null)
                return null;

            CheckNoConstraintOnTerm(term);
            var solverTerm = new SolverTerm(term);
            solverTerm.Negate();
            return solverTerm;
        }

        static public SolverTerm operator +(SolverTerm left, SolverTerm right)
        {
            CheckNoConstraintOnTerm(left);
            CheckNoConstraintOnTerm(right);
            // A null side returns the other operand itself, not a copy.
            if (left == null)
                return right;

            if (right == null)
                return left;

            return new SolverTerm(left, right);
        }

        static public SolverTerm operator -(SolverTerm left, SolverTerm right)
        {
            CheckNoConstraintOnTerm(left);
            CheckNoConstraintOnTerm(right);
            if (left == null)
                return -right;

            if (right == null)
                return left;

            return new SolverTerm(left, -right);
        }

        /// <summary>
        /// Reads as left &lt;= right. A scalar left becomes GE on a copy of right, a scalar right
        /// becomes LE on a copy of left; e.g. 2 &lt;= x + 3y, then &lt;= 10, gives x + 3y with GE 2
        /// and LE 10. Two non-scalar sides throw.
        /// </summary>
        private static SolverTerm SetConstraint(SolverTerm left, SolverTerm right)
        {
            SolverTerm result;
            if (IsScalarTerm(left))
            {
                result = new SolverTerm(right);
                result.GE = left;
            }
            else if (IsScalarTerm(right))
            {
                result = new SolverTerm(left);
                result.LE = right;
            }
            else
            {
                if (left == null)
                    return right;

                if (right == null)
                    return left;

                throw new Exception("One of the two terms must be a constant single term");
            }

            return result;
        }

        /// <summary>
        /// scalar * term scales every link. Otherwise the side without Variable2 takes the other's
        /// constant and variable as Variable2 on every link, giving a quadratic term; e.g. 2x * 3y
        /// gives 6 x*y. The other side must be one linear term with a fixed coefficient, else it
        /// throws.
        /// </summary>
        static public SolverTerm operator *(SolverTerm left, SolverTerm right)
        {
            CheckNoConstraintOnTerm(left);
            CheckNoConstraintOnTerm(right);
            double constant = 0;
            SolverTerm constTerm = null;
            SolverTerm term = null;

            // Scalar branch: a copy of the other side has each link's constant multiplied and
            // keeps its resolvers, e.g. 3 * (x + 2y) gives 3x + 6y.
            if (IsScalarTerm(left))
            {
                constant = left._constant;
                constTerm = right;
            }
            else if (IsScalarTerm(right))
            {
                constant = right._constant;
                constTerm = left;
            }

            if (constTerm != null)
            {
                constTerm = new SolverTerm(constTerm);
                constTerm.Multiply(constant);
                return constTerm;
            }

            // The left side takes Variable2 when it has none and right is a single link; otherwise
            // right takes it if it has none, and left must then be the single link.
            if (left.Variable2 == null && right._addedSolverTerm == null)
            {
                constTerm = left;
                term = right;
            }
            else if (right.Variable2 == null)
            {
                constTerm = right;
                term = left;
            }

            if (constTerm != null)
            {
                if (term == null)
                    constTerm = term;
                else
                {
                    // The single link must be a plain constant times Variable with no resolver, so
                    // its constant can be folded in now.
                    if (term.Variable2 != null || term.CoefficientResolver != null || term._addedSolverTerm != null)
                        throw new Exception("One of the two terms must be a constant single term");
                    constTerm = new SolverTerm(constTerm);
                    constTerm.Multiply(term._constant);
                    // e.g. (x + 2y) * 3z: the copy is scaled to 3x + 6y and each link gets z,
                    // giving 3 x*z + 6 y*z; an already quadratic link throws.
                    for (var link = constTerm; link != null; link = link._addedSolverTerm)
                    {
                        if (link.Variable2 != null)
                            throw new Exception("One of the two terms must be a constant single term");
                        link.Variable2 = term.Variable;
                    }
                }
                return constTerm;
            }

            throw new Exception("One of the two terms must be a constant single term");
        }

        /// <summary>
        /// &lt; builds the same non-strict constraint as &lt;=; &gt; and &gt;= swap the operands,
        /// so x &gt;= 5 becomes 5 &lt;= x.
        /// </summary>
        static public SolverTerm operator <(SolverTerm left, SolverTerm right)
        {
            return SetConstraint(left, right);
        }

        static public SolverTerm operator <=(SolverTerm left, SolverTerm right)
        {
            return SetConstraint(left, right);
        }

        static public SolverTerm operator >(SolverTerm left, SolverTerm right)
        {
            return SetConstraint(right, left);
        }

        static public SolverTerm operator >=(SolverTerm left, SolverTerm right)
        {
            return SetConstraint(right, left);
        }

        /// <summary>
        /// Prints links in chain order with signed coefficients in the current culture, e.g. '2
        /// &lt;= +1 x +3 y &lt;= 10'; the lower bound leads only when both bounds exist, else it
        /// trails as '&gt;= value'.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            if (LE != null && GE != null)
                sb.AppendFormat("{0} <= ", GE.Coefficient);
            var coefficient = Coefficient;
            if (coefficient >= 0)
                sb.AppendFormat("+{0}", coefficient);
            else
                sb.AppendFormat("{0}", coefficient);
            if (Variable != null)
                sb.AppendFormat(" {0}", Variable.Name);
            if (Variable2 != null)
                sb.AppendFormat(" * {0}", Variable2.Name);
            if (_addedSolverTerm != null)
                sb.AppendFormat(" {0}", _addedSolverTerm.ToString());
            if (LE != null)
                sb.AppendFormat(" <= {0}", LE.Coefficient);
            else if (GE != null)
                sb.AppendFormat(" >= {0}", GE.Coefficient);
            return sb.ToString();
        }

        private SolverTerm _addedSolverTerm = null;

        public SolverTerm(double constant, Func<double> coefficientResolver, SolverVariable variable, SolverVariable variable2)
        {
            _constant = constant;
            CoefficientResolver = coefficientResolver;
            Variable = variable;
            Variable2 = variable2;
        }

        public SolverTerm(double constant, Func<double> coefficientResolver, SolverVariable variable) : this(constant, coefficientResolver, variable, null)
        {
        }


        /// <summary>
        /// Returns the following link, or null after the last, so a term reads as for (t = term; t
        /// != null; t = t.Next()).
        /// </summary>
        public SolverTerm Next()
        {
            return _addedSolverTerm;
        }
    }
}
