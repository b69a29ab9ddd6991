namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    /// <summary>
    /// Input masks of grid text columns.
    /// </summary>
    public static class RegexMasks
    {
        /// <summary>
        /// Rounding factors: an optional sign or a digit first, then digits with a point or comma,
        /// the same mask the other rounding factor columns use.
        /// </summary>
        public const string CALC_MASK = @"[\+\-0-9][\.\,0-9]*";
    }
}
