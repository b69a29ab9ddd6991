namespace Bestmix.Optimization.Solvers
{
    /// <summary>
    /// Solver setting, offer access to solver settings via. a simple structure
    /// </summary>
    public class SolverSettings
    {
        /// <summary>
        /// License key to unlock SCIP solver
        /// </summary>
        public string LicenseKey { get; set; }

        /// <summary>
        /// Indicate if pre-scalling (matrix scaling) must be used when solving equation system
        /// </summary>
        public bool PreScale { get; set; }

        /// <summary>
        /// Output .lp file name ('.lp' text file which contains equation system on which to perform optimisation)
        /// </summary>
        public string LpFilename { get; set; }

        /// <summary>
        /// Output .mps file name ('.mps' text file which contains equation system on which to perform optimisation)
        /// </summary>
        public string MPSFilename { get; set; }

        /// <summary>
        /// Static and shared by every instance; it is not copied from SolverEnvironment.
        /// </summary>
        static public double Small_matrix_value = 1.0e-12;

        /// <summary>
        /// Create a new solver setting from its default value
        /// <para>(before use, SolverEnvironment static values must be initialized)</para>
        /// </summary>
        public SolverSettings()
        {
            // Copies the SolverEnvironment values at construction time, so later changes there do
            // not reach existing settings. PreScale defaults to true when it is not set.
            LicenseKey = SolverEnvironment.LicenseKey;
            PreScale = SolverEnvironment.PreScale ?? true;
            LpFilename = SolverEnvironment.LpFilename;
            MPSFilename = SolverEnvironment.MPSFilename;
        }
    }
}
