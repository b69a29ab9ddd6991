/*
 * Declares a row callback returning an int and writing its result through dReturnValue.
 */
namespace Bestmix.Optimization.Solvers
{
    public delegate int TypeRowFunction(int nRow, int nColumns, int nJDiff, double[] x, ref double dReturnValue);
}
