namespace Bestmix.Optimization.Solvers
{
    /// <summary>
    /// Relation between a constraint's row and its target value.
    /// </summary>
    public enum Relation
    {
        EQ,
        GE,
        LE
    }
}
