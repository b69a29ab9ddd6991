namespace Bestmix.Optimization.Solvers
{
    /// <summary>
    /// Solver option Structure
    /// </summary>
    public class SolverOptions
    {
        /// <summary>
        /// Activate/DeActivate solver solution sensitivity
        /// </summary>
        public bool GetSensitivity { get; set; }

        /// <summary>
        /// Maximum solving time (solve methode will finish with time out)
        /// No limit to <= 0
        /// </summary>
        public int TimeLimit { get; set; }

        /// <summary>
        /// If active use presolve pass
        /// </summary>
        public bool Presolve { get; set; }

        /// <summary>
        /// Create a new instance of SolverOptions setting default option values
        /// </summary>
        public SolverOptions()
        {
            GetSensitivity = false;
            // A value of -1 or any value at or below 0 means no time limit.
            TimeLimit = -1;
            Presolve = true;
        }
    }
}
