namespace Bestmix.Optimization.Solvers
{
    /// <summary>
    /// Define solver general parameters
    /// </summary>
    public static class SolverEnvironment
    {
        /// <summary>
        /// License key to unlock SCIP solver
        /// </summary>
        public static string LicenseKey { get; set; }
        /// <summary>
        /// Indicate if pre-scalling (matrix scaling) must be used when solving equation system
        /// </summary>
        public static bool? PreScale { get; set; }
        /// <summary>
        /// Output .lp file name ('.lp' text file which contains equation system on which to perform optimisation)
        /// </summary>
        public static string LpFilename { get; set; }
        /// <summary>
        /// Output .mps file name ('.mps' text file which contains equation system on which to perform optimisation)
        /// </summary>
        public static string MPSFilename { get; set; }
    }
}
